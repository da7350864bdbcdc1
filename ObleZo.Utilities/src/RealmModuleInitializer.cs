/*
 * Adds RealmInstalledReport to Realm's default schema types. A second class holds only two string
 * constants naming tool versions.
 */
using ObleZo.Utilities.RealmModels;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Serializers;
using MongoDB.Bson.Serialization.Options;
using Realms;
using Realms.Schema;
using Realms.Serialization;


internal class RealmModuleInitializer
{
    [Realms.Preserve]
    public static void Initialize()
    {
        Realms.Schema.RealmSchema.AddDefaultTypes(new[] { typeof(RealmInstalledReport) });       
    }
}

internal class ObleZoUtilities_ProcessedByFody
{
    internal const string FodyVersion = "6.8.1.0";
    internal const string Realm = "12.2.0.0";
}

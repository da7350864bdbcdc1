/*
 * Stores installed component versions in a Realm database, converting between InstalledReport and
 * RealmInstalledReport at the boundary. Each method opens its own Realm from the shared
 * configuration and disposes it before returning, so reads are turned into InstalledReport values
 * while the Realm is still open. Insert and Upsert each write all their records inside a single
 * write transaction per call.
 */
using System.Linq;
using Quanero.Sharable.ApplicationComponentProvider;
using ObleZo.Utilities.Model;
using Realms;
using System;
using System.Collections.Generic;
using ObleZo.Utilities.RealmModels;

namespace ObleZo.Utilities.Repository
{
    public class InstalledVersionRepository : IRepository<InstalledReport>
    {
        private readonly RealmConfiguration dbConfig;

        public InstalledVersionRepository(RealmConfiguration configuration)
        {
            dbConfig = configuration;
        }

        public InstalledReport Find(string id)
        {
            using (var dbInstance = GetInstance())
            {
                // Find looks the record up by primary key, and a missing record gives null.
                var entity = dbInstance.Find<RealmInstalledReport>(id);
                return entity is null ? null : GetBinding(entity);
            }
        }

        public void Delete(InstalledReport entity)
        {
            RealmInstalledReport updatedEntity;
            using (var dbInstance = GetInstance())
            {
                // Only a managed object can be removed, so the stored record is looked up in this
                // Realm by the report's key.
                updatedEntity = dbInstance.Find<RealmInstalledReport>(GetBindingToRealmObject(entity).AppName);
                dbInstance.Write(() =>
                {
                    dbInstance.Remove(updatedEntity);
                });
            }
        }

        public InstalledReport[] FindAll()
        {
            using (var dbInstance = GetInstance())
            {
                // Records whose name does not parse into an ApplicationComponent come back null
                // from GetBinding and are left out, so the result can be shorter than the stored
                // count.
                var entities = dbInstance.All<RealmInstalledReport>().ToArray();
                IList<InstalledReport> list = new List<InstalledReport>();
                foreach (var entity in entities)
                {
                    var report = GetBinding(entity);
                    if (report != null)
                    {
                        list.Add(report);
                    }
                }

                return list.ToArray();
            }
        }

        public void Insert(InstalledReport[] entities)
        {
            using (var dbInstance = GetInstance())
            {
                dbInstance.Write(() =>
                {
                    foreach (var entity in entities)
                    {
                        var updatedEntity = GetBindingToRealmObject(entity);
                        // With update set to false, adding a record whose primary key already
                        // exists throws, whereas Upsert replaces the stored record.
                        dbInstance.Add(updatedEntity, false);
                    }
                });
            }
        }

        public void Upsert(InstalledReport[] entities)
        {
            using (var dbInstance = GetInstance())
            {
                dbInstance.Write(() =>
                {
                    foreach (var entity in entities)
                    {
                        var updatedEntity = GetBindingToRealmObject(entity);
                        dbInstance.Add(updatedEntity, true);
                    }
                });
            }
        }

        /// <summary>
        /// Opens a new instance on each call; every caller disposes it with using.
        /// </summary>
        private Realm GetInstance()
        {
            return Realm.GetInstance(dbConfig);
        }

        private InstalledReport GetBinding(RealmInstalledReport report)
        {
            try
            {
                // The stored name is upper-cased before parsing, so "abc" is parsed as "ABC"; any
                // failure, including a null name or no matching member, yields null.
                var appName = (ApplicationComponent)Enum.Parse(typeof(ApplicationComponent), report.AppName.ToUpper());
                return new InstalledReport(appName, report.Version);
            }
            catch
            {
                return null;
            }
        }

        private static RealmInstalledReport GetBindingToRealmObject(InstalledReport report)
        {
            return new RealmInstalledReport(report);
        }
    }
}

/*
 * Stores InstalledReport data as a Realm object under the schema name InstalledReport, with a
 * string primary key AppName and a string Version. All property reads and writes go through an
 * accessor. An in-memory unmanaged accessor is created lazily and used until Realm supplies a
 * managed one through SetManagedAccessor, which copies the pending values across. The static
 * constructor builds the schema and registers a BSON serializer that writes and reads the same two
 * fields. Change notifications are linked to the current accessor only while at least one
 * PropertyChanged handler is attached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ObleZo.Utilities.Model;
using PropertyChanged;
using Realms;
using Realms.Schema;

namespace ObleZo.Utilities.RealmModels
{
	/// <summary>
	/// The MapTo name, the name given to the schema builder, and the serializer's SchemaName are
	/// all "InstalledReport". A rename must change all three together.
	/// </summary>
	[MapTo("InstalledReport")]
	[Realms.GeneratedAttribute]
	[Realms.WovenAttribute(typeof(RealmInstalledReport.RealmInstalledReportObjectHelper))]
	[Realms.PreserveAttribute(AllMembers=true)]
	public class RealmInstalledReport : IRealmObject, IRealmObjectBase, ISettableManagedAccessor, System.ComponentModel.INotifyPropertyChanged, System.Reflection.IReflectableType
	{
		/// <summary>
		/// Built once in the static constructor. The unmanaged accessor returns this same schema as
		/// its ObjectSchema.
		/// </summary>
		[System.Reflection.Obfuscation]
		public static Realms.Schema.ObjectSchema RealmSchema;
		/// <summary>
		/// Stays null until first use. After that it holds either the in-memory accessor or the
		/// managed one set by SetManagedAccessor.
		/// </summary>
		private RealmInstalledReport.IRealmInstalledReportAccessor _accessor;

                /// <summary>
                /// This is the primary key. On a managed object the setter goes through
                /// SetValueUnique, not SetValue.
                /// </summary>
                [PrimaryKey]
                [DoNotNotify]
                public string? AppName { get => Accessor.AppName; set => Accessor.AppName = value; }

                [DoNotNotify]
                public string? Version { get => Accessor.Version; set => Accessor.Version = value; }



                /// <summary>
                /// Writes through the lazily created unmanaged accessor, so the values live only in
                /// memory until the object is added to a realm. The enum is stored by its name, so
                /// ApplicationComponent.UPDATE_INSTALLER becomes the text "UPDATE_INSTALLER".
                /// </summary>
                public RealmInstalledReport(InstalledReport installedReport)
                {
                    AppName = installedReport.AppName.ToString();
                    Version = installedReport.Version;
                }
                [Realms.PreserveAttribute]
		static RealmInstalledReport()
		{
			// Both properties are declared as non-nullable strings with no index, and AppName is
			// flagged as the primary key. The C# properties are typed string? but the schema
			// declares them non-nullable.
			var schemaBuilder = new Realms.Schema.ObjectSchema.Builder("InstalledReport", Realms.Schema.ObjectSchema.ObjectType.RealmObject);
			schemaBuilder.Add(Realms.Schema.Property.Primitive("AppName", Realms.RealmValueType.String, isPrimaryKey: true, indexType: Realms.IndexType.None, isNullable: false, managedName: "AppName"));
			schemaBuilder.Add(Realms.Schema.Property.Primitive("Version", Realms.RealmValueType.String, isPrimaryKey: false, indexType: Realms.IndexType.None, isNullable: false, managedName: "Version"));
			RealmSchema = schemaBuilder.Build();
			// Registering here means the serializer is available once the type has been
			// initialized.
			Realms.Serialization.RealmObjectSerializer.Register(new RealmInstalledReport.RealmInstalledReportSerializer());
		}
		
		/// <summary>
		/// A parameterless constructor kept private. It is used only by the object helper and the
		/// serializer to create empty instances.
		/// </summary>
		private  RealmInstalledReport()
		{
		}
		
		#region IRealmObject implementation
		
		Realms.IRealmAccessor Realms.IRealmObjectBase.Accessor => Accessor;
		
		
		/// <summary>
		/// The first access to any property creates the unmanaged accessor, so an object built with
		/// new always has somewhere to store values.
		/// </summary>
		private RealmInstalledReport.IRealmInstalledReportAccessor Accessor => _accessor ?? (_accessor = new RealmInstalledReport.RealmInstalledReportUnmanagedAccessor(typeof(ObleZo.Utilities.RealmModels.RealmInstalledReport)));
		
		[IgnoreDataMember, XmlIgnore]
		public bool IsManaged => Accessor.IsManaged;
		
		[IgnoreDataMember, XmlIgnore]
		public bool IsValid => Accessor.IsValid;
		
		[IgnoreDataMember, XmlIgnore]
		public bool IsFrozen => Accessor.IsFrozen;
		
		[IgnoreDataMember, XmlIgnore]
		public Realms.Realm? Realm => Accessor.Realm;
		
		[IgnoreDataMember, XmlIgnore]
		public Realms.Schema.ObjectSchema ObjectSchema => Accessor.ObjectSchema!;
		
		[IgnoreDataMember, XmlIgnore]
		public Realms.DynamicObjectApi DynamicApi => Accessor.DynamicApi;
		
		[IgnoreDataMember, XmlIgnore]
		public int BacklinksCount => Accessor.BacklinksCount;
		
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		[Realms.PreserveAttribute(AllMembers=true)]
		private class RealmInstalledReportObjectHelper : Realms.Weaving.IRealmObjectHelper
		{
			/// <summary>
			/// Always throws. Values are moved into a managed accessor in SetManagedAccessor
			/// instead.
			/// </summary>
			public void CopyToRealm(Realms.IRealmObjectBase instance, bool update, bool skipDefaults)
			{
				throw new InvalidOperationException("This method should not be called for source generated classes.");
			}
			
			public Realms.ManagedAccessor CreateAccessor()
			{
				return new RealmInstalledReport.RealmInstalledReportManagedAccessor();
			}
			
			public Realms.IRealmObjectBase CreateInstance()
			{
				return new ObleZo.Utilities.RealmModels.RealmInstalledReport();
			}
			
			/// <summary>
			/// Reads the key straight from the accessor's AppName and always reports success, since
			/// every instance has that property.
			/// </summary>
			public bool TryGetPrimaryKeyValue(Realms.IRealmObjectBase instance, out Realms.RealmValue value)
			{
				value = (Realms.RealmValue)((RealmInstalledReport.IRealmInstalledReportAccessor)instance.Accessor).AppName;
				return true;
			}
		}
		
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		[Realms.PreserveAttribute(AllMembers=true)]
		private class RealmInstalledReportManagedAccessor : Realms.ManagedAccessor, RealmInstalledReport.IRealmInstalledReportAccessor, Realms.IRealmAccessor
		{
			/// <summary>
			/// Reads and writes stored values by property name. AppName must use SetValueUnique
			/// because it is the primary key.
			/// </summary>
			public string? AppName
			{
				get
				{
					return (string?)GetValue("AppName");
				}
				set
				{
					SetValueUnique("AppName", value);
				}
			}

			public string? Version
			{
				get
				{
					return (string?)GetValue("Version");
				}
				set
				{
					SetValue("Version", value);
				}
			}
		}
		
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		[Realms.PreserveAttribute(AllMembers=true)]
		private class RealmInstalledReportUnmanagedAccessor : Realms.UnmanagedAccessor, RealmInstalledReport.IRealmInstalledReportAccessor, Realms.IRealmAccessor
		{
			/// <summary>
			/// Both values start as null until they are set, either by the constructor or by the
			/// serializer.
			/// </summary>
			private string _appName = null;

			private string _version = null;
			
			public override Realms.Schema.ObjectSchema ObjectSchema => ObleZo.Utilities.RealmModels.RealmInstalledReport.RealmSchema;
			
			/// <summary>
			/// Each setter stores the value and then raises a change with that property's name, so
			/// edits to an unmanaged object can still be reported.
			/// </summary>
			public string? AppName
			{
				get
				{
					return _appName;
				}
				set
				{
					_appName = value;
					RaisePropertyChanged("AppName");
				}
			}

			public string? Version
			{
				get
				{
					return _version;
				}
				set
				{
					_version = value;
					RaisePropertyChanged("Version");
				}
			}
			
			public RealmInstalledReportUnmanagedAccessor(Type objectType) : base(objectType)
			{
			}
			
			/// <summary>
			/// Maps a property name to its field. For example, "Version" returns _version wrapped
			/// as a RealmValue. Any other name throws MissingMemberException.
			/// </summary>
			public override Realms.RealmValue GetValue(string propertyName)
			{
				return propertyName switch
				{
					"AppName" => (Realms.RealmValue)_appName,
					"Version" => (Realms.RealmValue)_version,
					_ => throw new MissingMemberException("The object does not have a gettable Realm property with name " + propertyName)
				};
			}
			
			/// <summary>
			/// AppName is refused here because a primary key may only change through
			/// SetValueUnique. Version is cast to string and goes through its setter, which raises
			/// the change event.
			/// </summary>
			public override void SetValue(string propertyName, Realms.RealmValue val)
			{
				switch (propertyName)
				{
					case "AppName":
						{
							throw new InvalidOperationException("Cannot set the value of a primary key property with SetValue. You need to use SetValueUnique");
						}
					case "Version":
						{
							this.Version = (string)val;
							break;
						}
					default:
						{
							throw new MissingMemberException("The object does not have a settable Realm property with name " + propertyName);
						}
				}
			}
			
			/// <summary>
			/// The mirror of SetValue: only the primary key name is accepted, and any other name
			/// throws InvalidOperationException.
			/// </summary>
			public override void SetValueUnique(string propertyName, Realms.RealmValue val)
			{
				if (propertyName != "AppName")
				{
					throw new InvalidOperationException("Cannot set the value of non primary key property (" + propertyName + ") with SetValueUnique");
				}
				else
				{
					this.AppName = (string)val;
				}
			}
			
			/// <summary>
			/// The schema has no list, set or dictionary properties, so these three methods always
			/// throw.
			/// </summary>
			public override IList<T> GetListValue<T>(string propertyName)
			{
				throw new MissingMemberException("The object does not have a Realm list property with name " + propertyName);
			}
			
			public override ISet<T> GetSetValue<T>(string propertyName)
			{
				throw new MissingMemberException("The object does not have a Realm set property with name " + propertyName);
			}
			
			public override IDictionary<string, TValue> GetDictionaryValue<TValue>(string propertyName)
			{
				throw new MissingMemberException("The object does not have a Realm dictionary property with name " + propertyName);
			}
		}
		
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		[Realms.PreserveAttribute(AllMembers=true)]
		private class RealmInstalledReportSerializer : Realms.Serialization.RealmObjectSerializerBase<ObleZo.Utilities.RealmModels.RealmInstalledReport>
		{
			public override string SchemaName => "InstalledReport";
			
			/// <summary>
			/// Writes one document with the AppName and Version fields, in that order.
			/// </summary>
			protected override void SerializeValue(MongoDB.Bson.Serialization.BsonSerializationContext context, MongoDB.Bson.Serialization.BsonSerializationArgs args, ObleZo.Utilities.RealmModels.RealmInstalledReport value)
			{
				context.Writer.WriteStartDocument();
				WriteValue(context, args, "AppName", value.AppName);
				WriteValue(context, args, "Version", value.Version);
				context.Writer.WriteEndDocument();
			}
			
			protected override ObleZo.Utilities.RealmModels.RealmInstalledReport CreateInstance() => new ObleZo.Utilities.RealmModels.RealmInstalledReport();

			/// <summary>
			/// Unknown field names are skipped instead of causing an error, so extra fields in the
			/// input are ignored.
			/// </summary>
			protected override void ReadValue(ObleZo.Utilities.RealmModels.RealmInstalledReport instance, string name, MongoDB.Bson.Serialization.BsonDeserializationContext context)
			{
				switch (name)
				{
					case "AppName":
						instance.AppName = MongoDB.Bson.Serialization.IBsonSerializerExtensions.Deserialize<string>(MongoDB.Bson.Serialization.BsonSerializer.LookupSerializer<string>(), context);
						break;
					case "Version":
						instance.Version = MongoDB.Bson.Serialization.IBsonSerializerExtensions.Deserialize<string>(MongoDB.Bson.Serialization.BsonSerializer.LookupSerializer<string>(), context);
						break;
					default:
						context.Reader.SkipValue();
						break;
				}
			}
			
			/// <summary>
			/// Left empty because neither property is an array or an embedded document.
			/// </summary>
			protected override void ReadArrayElement(ObleZo.Utilities.RealmModels.RealmInstalledReport instance, string name, MongoDB.Bson.Serialization.BsonDeserializationContext context)
			{
			}
			
			protected override void ReadDocumentField(ObleZo.Utilities.RealmModels.RealmInstalledReport instance, string name, string fieldName, MongoDB.Bson.Serialization.BsonDeserializationContext context)
			{
			}
		}
		
		/// <summary>
		/// The shared shape of the managed and unmanaged accessors. The class properties and the
		/// primary key lookup depend only on this interface.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		[Realms.PreserveAttribute(AllMembers=true)]
		internal interface IRealmInstalledReportAccessor : IRealmAccessor
		{

            string? AppName { get; set; }

            string? Version { get; set; }

		}
		#endregion
		#region INPC
		
		/// <summary>
		/// Swaps in the managed accessor. When a helper is given and an earlier accessor existed,
		/// the unmanaged values are copied across, AppName first and then Version. If handlers are
		/// attached, the subscription is made again because the old one belonged to the replaced
		/// accessor.
		/// </summary>
		void Realms.ISettableManagedAccessor.SetManagedAccessor(Realms.IRealmAccessor managedAccessor, Realms.Weaving.IRealmObjectHelper helper, bool update, bool skipDefaults)
		{
			var newAccessor = (RealmInstalledReport.IRealmInstalledReportAccessor)managedAccessor;
			var oldAccessor = this._accessor;
			_accessor = newAccessor;
		
			if (helper is not null && oldAccessor is not null)
			{
					newAccessor.AppName = oldAccessor.AppName;
					newAccessor.Version = oldAccessor.Version;
			
			}

			if (_propertyChanged != null)
			{
				SubscribeForNotifications();
			}
		}
		
		private event System.ComponentModel.PropertyChangedEventHandler _propertyChanged;
		
		/// <summary>
		/// Subscribes to the accessor only when the first handler is added, and unsubscribes when
		/// the last one is removed. For example, adding two handlers makes one subscription, and
		/// removing one of them keeps it active.
		/// </summary>
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				if (_propertyChanged == null)
				{
					SubscribeForNotifications();
				}
		
				_propertyChanged += value;
			}
			remove
			{
				_propertyChanged -= value;
				if (_propertyChanged == null)
				{
					UnsubscribeFromNotifications();
				}
			}
		}
		
		/// <summary>
		/// The property name defaults to the caller's member name. Nothing happens when no handler
		/// is attached.
		/// </summary>
		private void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
		{
			_propertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}
		
		private void SubscribeForNotifications()
		{
			Accessor.SubscribeForNotifications(RaisePropertyChanged);
		}
		
		private void UnsubscribeFromNotifications()
		{
			Accessor.UnsubscribeFromNotifications();
		}
		#endregion
		#region IQueryable extensions
		
		/// <summary>
		/// A Null RealmValue converts to a null object, and a null object converts to
		/// RealmValue.Null. This lets instances be used as query arguments.
		/// </summary>
		public static explicit operator ObleZo.Utilities.RealmModels.RealmInstalledReport?(Realms.RealmValue val) => val.Type == Realms.RealmValueType.Null ? null : val.AsRealmObject<ObleZo.Utilities.RealmModels.RealmInstalledReport>();
		
		public static implicit operator Realms.RealmValue(ObleZo.Utilities.RealmModels.RealmInstalledReport? val) => val == null ? Realms.RealmValue.Null : Realms.RealmValue.Object(val);
		
		public static implicit operator Realms.QueryArgument(ObleZo.Utilities.RealmModels.RealmInstalledReport? val) => (Realms.RealmValue)val;
		
		#endregion
		
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public System.Reflection.TypeInfo GetTypeInfo() => Accessor.GetTypeInfo(this);
		
		/// <summary>
		/// The checks run in order. Null gives false and the same reference gives true. An
		/// InvalidObject is equal only when this object is no longer valid, and any non-Realm
		/// object gives false. Otherwise the two accessors are compared.
		/// </summary>
		public override bool Equals(object? obj)
		{
			if (obj is null)
			{
				return false;
			}
		
			if (ReferenceEquals(this, obj))
			{
				return true;
			}
		
			if (obj is Realms.InvalidObject)
			{
				return !IsValid;
			}
		
			if (obj is not Realms.IRealmObjectBase iro)
			{
				return false;
			}
		
			return Accessor.Equals(iro.Accessor);
		}
		
		/// <summary>
		/// Managed objects hash through the accessor and unmanaged ones by reference. The hash can
		/// therefore change when an object is added to a realm, so it should not be kept in a hash
		/// set across that step.
		/// </summary>
		public override int GetHashCode() => IsManaged ? Accessor.GetHashCode() : base.GetHashCode();
		
		public override string? ToString() => Accessor.ToString();

	}
	
}

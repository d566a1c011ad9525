/*
 * Holds the synchronizer's configuration as properties grouped and described for a property grid,
 * and moves it to and from an INI file through IniFile. Load fills the properties from the
 * ExportDB, VaultInfo, ImportDB, Config and Meridian Cloud sections, and Save writes them back
 * under the same keys. Connection strings and the cloud subscription key go through the secured
 * read and write calls. Numbered FieldN and PropertyN key pairs become PropertyMap entries. The
 * PropertyMappings getter copies Vault's property-name list into the map, so Vault must be set
 * before the mappings are read.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms.Design;
using Editors = BlueCieloECM.TagLinkSynchronizer.Editors;


namespace BlueCieloECM.TagSynchronizer
{

	/// <summary>
	/// Makes a property grid select PropertyMappings first when this object is shown.
	/// </summary>
	[DefaultProperty("PropertyMappings")]
	public class Settings
	{
		/// <summary>
		/// Backing field for PropertyMappings; the getter refreshes its AllProperties from Vault on
		/// every read.
		/// </summary>
		private PropertyMap _propertyMappings;

		[Browsable(false)]
		public string FileName { get; set; }

		/// <summary>
		/// Hidden from the grid and cleared by Load; when set, SourceData puts it in place of
		/// DatabasePath for the %1 marker in the import connection string.
		/// </summary>
		[Browsable(false)]
		public string DatabaseFilePathOverride { get; set; }

		[Editor(typeof(Editors.ConnectionStringUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[Category("Source Data")]
		public string ExportDBConnectionString { get; set; }

		[Category("Source Data")]
		public string ExportDBCommand { get; set; }

		[Category("Vault")]
		public VaultSettings Vault { get; set; }

		[Category("Vault")]
		public string TagDoctype { get; set; }

		[Category("Vault")]
		public string Rootfolder { get; set; }

		[Category("Vault")]
		public string TagIDProperty { get; set; }

		[Category("Vault")]
		public string TagDocExt { get; set; }

		[Editor(typeof(Editors.ConnectionStringUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[Description("Connection String for source data")]
		[Category("Source Data")]
		public string ImportDBConnectionString { get; set; }

		[Category("Source Data")]
		public string ImportDBSelectionCommand { get; set; }

		[Category("Source Data")]
		[Description("Number of rows to optionally skip at the start of the import data")]
		public int SkipHeaderRecords { get; set; }

		[Category("Source Data")]
		[Description("Append the last run date to the end of the SQL selection command?")]
		public bool SkipModifiedArgument { get; set; }

		[Category("Property Mapping")]
		[Description("Mappings between source data fields and Meridian properties")]
		public PropertyMap PropertyMappings
		{
			// Assigns the vault's list on each read, so a mapping editor sees the current property
			// names; a null Vault makes this read throw a NullReferenceException.
			get
			{
				_propertyMappings.AllProperties = Vault.AllProperties;
				return _propertyMappings;

			}
			set { _propertyMappings = value; }
		}

		[Category("Logging")]
		[Editor(typeof(System.Windows.Forms.Design.FolderNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public string LogDirectory { get; set; }

		[Category("Logging")]
		[Editor(typeof(System.Windows.Forms.Design.FolderNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public string LogErrorDirectory { get; set; }

		[Category("Logging")]
		public string LogErrorEmail { get; set; }

		[Category("Logging")]
		public string SMTPServerAddress { get; set; }

		[Browsable(false)]
		[Category("Source Data")]
		public string DatabasePath { get; set; }

		[ReadOnly(false)]
		[Category("Source Data")]
		public string ImportDBNameField { get; set; }

		[Category("Actions")]
		[Description("Optional field to identify what action to take with each record")]
		public string ActionField { get; set; }

		[Category("Actions")]
		[Description("List of values which identify records to add or update")]
		public string[] ActionAdd { get; set; }

		[Category("Actions")]
		[Description("List of values which identify records to retire")]
		public string[] ActionRetire { get; set; }

		[Category("Actions")]
		[Description("Optional field to update with the result for each record")]
		public string ResultField { get; set; }

		[Category("Actions")]
		[Description("Value to insert into ResultField when imported successfully")]
		public string ResultOk { get; set; }

		[Category("Actions")]
		[Description("Value to insert into ResultField when import fails")]
		public string ResultFail { get; set; }

		[Category("Actions")]
		[Description("Optional. If true (default = False) then only non-existing objects will be processed")]
		public bool SkipExisting { get; set; }

		[Category("Actions")]
		[Description("Optional. If true (default = False) then only existing objects will be updated")]
		public bool SkipNonExisting { get; set; }

		[Category("Actions")]
		[Description("Optional. True (default) if SubFolderField configured contains the actual sub folder name. False if the object full path is specified")]
		public bool SubFolderFieldIsParent { get; set; }

		[Category("Actions")]
		[Description("Optional field to specify a sub-folder path for uploading the tag")]
		public string SubFolderField { get; set; }

		[Category("Actions")]
		[Description("Optional field to specify a sub-folder path for uploading the tag")]
		public string VersionField { get; set; }

		[Category("Actions")]
		[Description("Optional field to specify a path to a contents file")]
		public string ImportPathField { get; set; }

		[Category("Meridian Cloud")]
		public bool IsCloudImport
		{
			// Derived only from whether a subscription key is present; it has no setter, so the
			// grid shows it read-only and Save never writes it.
			get { return !string.IsNullOrEmpty(MeridianCloudApiSubscriptionKey); }
		}

		[Category("Meridian Cloud")]
		public string MeridianCloudApiUrl { get; set; }

		[Category("Meridian Cloud")]
		[Browsable(false)]
		public string MeridianCloudApiSubscriptionKey { get; set; }

		[Category("Meridian Cloud")]
		[Description("Mappings between source data fields and Meridian properties")]
		public PropertyMap MeridianCloudPropertyMappings { get; set; }

		// -- FUNCTIONS
		public void Load()
		{
			//Read INI File Settings
			var config = new IniFile(FileName);

			//Export DB
			ExportDBConnectionString = config.ReadSecuredValue("ExportDB", "ConnectionString", true);
			ExportDBCommand = config.ReadValue("ExportDB", "Command");

			//Vault
			Vault = new VaultSettings
			{
				DatastoreName = config.ReadValue("VaultInfo", "DatastoreName"),
				MachineName = config.ReadValue("VaultInfo", "MachineName"),
				VaultName = config.ReadValue("VaultInfo", "VaultName")
			};
			// Missing keys fall back to these defaults: a GenericDocument type, the root folder
			// "\\" and empty tag settings.
			TagDoctype = config.ReadValue("VaultInfo", "TagDocType", "GenericDocument");
			Rootfolder = config.ReadValue("VaultInfo", "RootFolder", "\\");
			TagIDProperty = config.ReadValue("VaultInfo", "TagIDProperty", "");
			TagDocExt = config.ReadValue("VaultInfo", "TagDocExt", "");

			//Import DB
			ImportDBConnectionString = config.ReadSecuredValue("ImportDB", "ConnectionString", true);
			ImportDBSelectionCommand = config.ReadValue("ImportDB", "SelectionCommand");
			ImportDBNameField = config.ReadValue("ImportDB", "NameField");
			// Only a value that upper-cases to "TRUE" sets the flag. Save writes bool.ToString(),
			// which is "True" or "False", and the ToUpper makes that round-trip.
			SkipModifiedArgument = config.ReadValue("ImportDB", "SkipModifiedArgument", "TRUE").ToUpper() == "TRUE";
			// Convert.ToInt32 throws a FormatException for a non-numeric value, which stops the
			// rest of the load.
			SkipHeaderRecords = System.Convert.ToInt32(config.ReadValue("ImportDB", "SkipHeaderRecords", "0"));

			//Field Mappings
			var num = System.Convert.ToInt32(config.ReadValue("ImportDB", "NumFields", "0"));
			// Vault is already assigned above, so the getter that Add goes through below can copy
			// its property list.
			PropertyMappings = new PropertyMap();
			if (num > 0)
			{
				// Keys are 1-based: NumFields 3 reads Field1/Property1 through Field3/Property3,
				// and a NumFields of 0 or less leaves the map empty.
				for (var i = 0; i <= num - 1; i++)
				{
					var source = config.ReadValue("ImportDB", "Field" + (i + 1));
					var dest = config.ReadValue("ImportDB", "Property" + (i + 1));
					PropertyMappings.Add(new MappedProperty(source, dest));
				}
			}

			// Config
			LogDirectory = config.ReadValue("Config", "LogDirectory");
			LogErrorDirectory = config.ReadValue("Config", "LogErrorDirectory");
			LogErrorEmail = config.ReadValue("Config", "LogErrorEmail", "");
			SMTPServerAddress = config.ReadValue("Config", "AddressSMTPServer");

			DatabasePath = config.ReadValue("ImportDB", "DatabasePath", "");
			// Any override from an earlier run is dropped on each load.
			DatabaseFilePathOverride = null;

			//Actions
			ActionField = config.ReadValue("ImportDB", "ActionField", "");
			// For example "A,U" yields two values, "A" and "U"; a value that itself contains a
			// comma cannot be stored.
			ActionAdd = config.ReadValue("ImportDB", "ActionAdd").Split(',');
			ActionRetire = config.ReadValue("ImportDB", "ActionRetire").Split(',');
			ResultField = config.ReadValue("ImportDB", "ResultField", "");
			ResultOk = config.ReadValue("ImportDB", "ResultOK");
			ResultFail = config.ReadValue("ImportDB", "ResultFail");
			// Unlike the TRUE checks above, any value except "FALSE" in any case turns these flags
			// on, so "yes" or "1" also counts.
			SkipExisting = config.ReadValue("ImportDB", "SkipExisting", "FALSE").ToUpper() != "FALSE";
			SkipNonExisting = config.ReadValue("ImportDB", "SkipNonExisting", "FALSE").ToUpper() != "FALSE";
			SubFolderField = config.ReadValue("ImportDB", "SubFolderField", "");
			// The key name SubFolderIsParent differs from the property name; Save writes the same
			// key.
			SubFolderFieldIsParent = config.ReadValue("ImportDB", "SubFolderIsParent", "TRUE").ToUpper() == "TRUE";
			VersionField = config.ReadValue("ImportDB", "VersionField", "");
			ImportPathField = config.ReadValue("ImportDB", "ImportPathField", "");

			//Meridian Cloud Import
			MeridianCloudApiUrl = config.ReadValue("Meridian Cloud", "ApiUrl", "");
			// The key read here decides IsCloudImport.
			MeridianCloudApiSubscriptionKey = config.ReadSecuredValue("Meridian Cloud", "ApiSubscriptionKey", false);
			MeridianCloudPropertyMappings = new PropertyMap();
			num = System.Convert.ToInt32(config.ReadValue("Meridian Cloud", "NumFields", "0"));
			if (num > 0)
			{
				for (var i = 0; i <= num - 1; i++)
				{
					var source = config.ReadValue("Meridian Cloud", "Field" + (i + 1));
					var dest = config.ReadValue("Meridian Cloud", "Property" + (i + 1));
					MeridianCloudPropertyMappings.Add(new MappedProperty(source, dest));
				}
			}
			else
			{
				// With NumFields missing or 0 or less, six default destinations are added with
				// empty sources. Save then writes NumFields 6, so later loads read them from the
				// file.
				MeridianCloudPropertyMappings.Add(new MappedProperty("", "GlobalId"));
				MeridianCloudPropertyMappings.Add(new MappedProperty("", "TagNumber"));
				MeridianCloudPropertyMappings.Add(new MappedProperty("", "TagType"));
				MeridianCloudPropertyMappings.Add(new MappedProperty("", "TagStatus"));
				MeridianCloudPropertyMappings.Add(new MappedProperty("", "TagDescription"));
				MeridianCloudPropertyMappings.Add(new MappedProperty("", "FunctionalLocation"));
			}
			System.Diagnostics.Trace.WriteLine("Loaded config file: " + FileName);

		}

		public void Save()
		{
			// Does nothing when no file name is set.
			if (FileName != null && FileName != "") Save(FileName);
		}

		/// <summary>
		/// Writes to the given file without changing FileName, so a later Save() still targets the
		/// old file.
		/// </summary>
		public void Save(string fileName) //Save config to file
		{
			//Write INI File Settings
			var config = new IniFile(fileName);

			//When securing, save the original string, otherwise save the built connection string
			if (SecurityHelper.HoldsPassword(ExportDBConnectionString))
			{
				config.WriteSecuredValue("ImportDB", "ConnectionString", ExportDBConnectionString ?? "");
			}
			else
			{
				config.WriteValue("ImportDB", "ConnectionString", ExportDBConnectionString ?? "");
			}

			//Export DB
			config.WriteSecuredValue("ExportDB", "ConnectionString", ExportDBConnectionString);
			config.WriteValue("ExportDB", "Command", ExportDBCommand);

			//Vault
			config.WriteValue("VaultInfo", "DatastoreName", Vault.DatastoreName);
			config.WriteValue("VaultInfo", "MachineName", Vault.MachineName);
			config.WriteValue("VaultInfo", "VaultName", Vault.VaultName);
			config.WriteValue("VaultInfo", "TagDocType", TagDoctype);
			config.WriteValue("VaultInfo", "RootFolder", Rootfolder);
			config.WriteValue("VaultInfo", "TagIDProperty", TagIDProperty);
			config.WriteValue("VaultInfo", "TagDocExt", TagDocExt);


			//Import DB
			//When securing, save the original string, otherwise save the built connection string
			if (SecurityHelper.HoldsPassword(ImportDBConnectionString))
			{
				// A connection string with a non-empty password is written through the secured
				// call; otherwise it is written as plain text, with null written as an empty
				// value.
				config.WriteSecuredValue("ImportDB", "ConnectionString", ImportDBConnectionString ?? "");
			}
			else
			{
				config.WriteValue("ImportDB", "ConnectionString", ImportDBConnectionString ?? "");
			}
			config.WriteValue("ImportDB", "SelectionCommand", ImportDBSelectionCommand);
			config.WriteValue("ImportDB", "NameField", ImportDBNameField);
			config.WriteValue("ImportDB", "SkipModifiedArgument", SkipModifiedArgument.ToString());
			config.WriteValue("ImportDB", "SkipHeaderRecords", SkipHeaderRecords.ToString());

			//Field Mappings
			config.WriteValue("ImportDB", "NumFields", PropertyMappings.Count.ToString());

			// Numbering starts at 1 to match the Field(i + 1) keys Load reads. Load reads only the
			// first NumFields pairs, so higher-numbered keys left in the file are ignored.
			var i = 1;
			foreach (MappedProperty m in PropertyMappings)
			{
				config.WriteValue("ImportDB", "Field" + i, m.Source);
				config.WriteValue("ImportDB", "Property" + i, m.Destination);
				i++;
			}

			config.WriteValue("Config", "LogDirectory", LogDirectory);
			config.WriteValue("Config", "LogErrorDirectory", LogErrorDirectory);
			config.WriteValue("Config", "LogErrorEmail", LogErrorEmail);
			config.WriteValue("Config", "AddressSMTPServer", SMTPServerAddress);

			config.WriteValue("ImportDB", "DatabasePath", DatabasePath);

			//Actions
			config.WriteValue("ImportDB", "ActionField", ActionField);
			// Joined with commas to mirror the Split in Load.
			config.WriteValue("ImportDB", "ActionAdd", string.Join(",", ActionAdd));
			config.WriteValue("ImportDB", "ActionRetire", string.Join(",", ActionRetire));
			config.WriteValue("ImportDB", "ResultField", ResultField);
			config.WriteValue("ImportDB", "ResultOK", ResultOk);
			config.WriteValue("ImportDB", "ResultFail", ResultFail);
			config.WriteValue("ImportDB", "SkipExisting", SkipExisting.ToString());
			config.WriteValue("ImportDB", "SkipNonExisting", SkipNonExisting.ToString());
			config.WriteValue("ImportDB", "SubFolderField", SubFolderField);
			config.WriteValue("ImportDB", "SubFolderIsParent", SubFolderFieldIsParent.ToString());
			config.WriteValue("ImportDB", "VersionField", VersionField.ToString());
			config.WriteValue("ImportDB", "ImportPathField", ImportPathField.ToString());

			//Meridian Cloud Import
			config.WriteValue("Meridian Cloud", "ApiUrl", MeridianCloudApiUrl);
			// The subscription key is always written through the secured call, whether or not it
			// is empty.
			config.WriteSecuredValue("Meridian Cloud", "ApiSubscriptionKey", MeridianCloudApiSubscriptionKey);
			config.WriteValue("Meridian Cloud", "NumFields", MeridianCloudPropertyMappings.Count.ToString());
			// The cloud mappings are numbered the same way, in their own section with their own
			// NumFields count.
			i = 1;
			foreach (var m in MeridianCloudPropertyMappings)
			{
				config.WriteValue("Meridian Cloud", "Field" + i, m.Source);
				config.WriteValue("Meridian Cloud", "Property" + i, m.Destination);
				i++;
			}
		}

		/// <summary>
		/// Gives the mappings and an empty Vault so the PropertyMappings getter works; every other
		/// string stays null until set.
		/// </summary>
		public Settings()
		{
			PropertyMappings = new PropertyMap();
			Vault = new VaultSettings();
		}

		/// <summary>
		/// Loads the file at once, so any IniFile or conversion error from Load comes out of the
		/// constructor.
		/// </summary>
		public Settings(string fileName)
		{
			FileName = fileName;
			Load();
		}
	}
}

/*
 * Holds the synchronizer's configuration as properties whose attributes group them, hide them or
 * attach editors to them for a property grid, and moves the values to and from a file through
 * IniFile. Constructing Settings with a file name calls Load at once. Load rebuilds every
 * property, including a fresh VaultSettings and a fresh PropertyMap of source-to-property pairs.
 * Save writes the same sections and keys back, so Load and Save must stay in step on section
 * names, key names and the 1-based Field/Property numbering.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms.Design;
using BlueCieloECM.TagLinkSynchronizer.Editors;
using BlueCieloECM.TagSynchronizer;

namespace BlueCieloECM.TagLinkSynchronizer
{
	/// <summary>
	/// Identifies a vault by machine, datastore and vault name, and hands its display and editing
	/// to VaultConverter and VaultUITypeEditor. Load fills only the three names, so AllProperties
	/// stays the empty list the constructor makes.
	/// </summary>
	[TypeConverter(typeof(VaultConverter))]
	[Editor(typeof(VaultUITypeEditor), typeof (System.Drawing.Design.UITypeEditor))]
	public class VaultSettings
	{
		public string MachineName { get; set; }
		public string DatastoreName { get; set; }
		public string VaultName { get; set; }

		public List<string> AllProperties { get; set; }

		public override string ToString()
		{
			// Display text: VaultName "Main" and MachineName "srv1" give "Main on srv1", and a
			// null part shows as empty.
			return string.Format(@"{0} on {1}", VaultName, MachineName);
		}

		public VaultSettings()
		{
			AllProperties = new List<string>();
		}
	}

	/// <summary>
	/// Editable list of source-to-property pairs, with AllProperties carried alongside for
	/// PropertyMapUITypeEditor. The two getters build a new list on every read, so changing what
	/// they return leaves the map untouched.
	/// </summary>
	[Editor(typeof(PropertyMapUITypeEditor), typeof(UITypeEditor))]
	public class PropertyMap : BindingList<MappedProperty>
	{
		public List<string> AllProperties { get; set; }

		/// <summary>
		/// Distinct Destination values in first-seen order: pairs A→X, B→X, C→Y give [X, Y].
		/// </summary>
		public List<string> MappedProperties
		{
			get
			{
				var retval = new List<string>();
				foreach (var map in this)
				{
					if (!retval.Contains(map.Destination))
						retval.Add(map.Destination);
				}
				return retval;
			}
		}

		/// <summary>
		/// Same de-duplication over Source values; the pairs above give [A, B, C].
		/// </summary>
		public List<string> MappedFields
		{
			get
			{
				var retval = new List<string>();
				foreach (var map in this)
				{
					if (!retval.Contains(map.Source))
						retval.Add(map.Source);
				}
				return retval;
			}
		}

		public override string ToString()
		{
			return string.Format(@"{0} mapping(s)", Count);
		}

		public PropertyMap()
		{
			AllProperties = new List<string>();
		}

		/// <summary>
		/// Shares rather than copies the AllProperties list and each MappedProperty object, so
		/// editing a pair through either map changes both; only the list of pairs is separate.
		/// </summary>
		public PropertyMap(PropertyMap copyFrom)
		{
			AllProperties = copyFrom.AllProperties;
			foreach (var prop in copyFrom)
			{
				Add(prop);
			}
		}
	}

	/// <summary>
	/// One pair from a source data field (Source) to a Meridian property (Destination); the
	/// parameterless constructor starts both as empty strings rather than null.
	/// </summary>
	public class MappedProperty
	{
		public string Source { get; set;}
		public string Destination { get; set; }

		public MappedProperty()
		{
			Source = "";
			Destination = "";
		}

		public MappedProperty(string source, string destination)
		{
			Source = source;
			Destination = destination;
		}
	}

	[DefaultProperty("PropertyMappings")]
	public class Settings
	{
		/// <summary>
		/// Path that Load reads and Save() writes, set by the file-name constructor and hidden from
		/// the grid.
		/// </summary>
		[Browsable(false)]
		public string FileName { get; set; }

		[Editor(typeof (ConnectionStringUITypeEditor), typeof (System.Drawing.Design.UITypeEditor))]
		[System.ComponentModel.Category("Source Data")]
		public string ExportDBConnectionString { get; set; }
		[System.ComponentModel.Category("Source Data")]
		public string ExportDBCommand { get; set; }
		[System.ComponentModel.Category("Vault")]
		public VaultSettings Vault { get; set; }
		[System.ComponentModel.Category("Vault")]
		public string TagRefType { get; set; }
		[System.ComponentModel.Category("Vault")]
		public string TagProperty { get; set; }
		[System.ComponentModel.Category("Vault")]
		public string DocProperty { get; set; }
		[System.ComponentModel.Category("ImportDB")]
		public string Separator { get; set; }
		[System.ComponentModel.Category("ImportDB")]
		public string TagField { get; set; }
		[System.ComponentModel.Category("ImportDB")]
		public string DocField { get; set; }
		[System.ComponentModel.Category("ImportDB")]
		public string RefNameField { get; set; }
		[System.ComponentModel.Category("Vault")]
		public string TagDocType { get; set; }
		[System.ComponentModel.Category("Vault")]
		public string ReferenceDirection { get; set; }

		[Editor(typeof (ConnectionStringUITypeEditor), typeof (System.Drawing.Design.UITypeEditor))]
		[System.ComponentModel.Description("Connection String for source data")]
		[System.ComponentModel.Category("Source Data")]
		public string ImportDBConnectionString { get; set; }
		[System.ComponentModel.Category("Source Data")]
		public string ImportDBSelectionCommand { get; set; }
		[System.ComponentModel.Category("Source Data")]
		[System.ComponentModel.Description("Number of rows to optionally skip at the start of the import data")]
		public int SkipHeaderRecords { get; set; }
		[System.ComponentModel.Category("Source Data")] [System.ComponentModel.Description("Include the last run date in the SQL selection command?")]
		public bool SkipModifiedArgument { get; set; }
		[System.ComponentModel.Category("Logging")]
		[Editor(typeof (FolderNameEditor), typeof (UITypeEditor))]
		public string LogDirectory { get; set; }
		[System.ComponentModel.Category("Logging")]
		[Editor(typeof (FolderNameEditor), typeof (UITypeEditor))]
		public string LogErrorDirectory { get; set; }
		[System.ComponentModel.Category("Logging")]
		public string LogErrorEmail { get; set; }
		[System.ComponentModel.Category("Logging")]
		public string SMTPServerAddress { get; set; }

		[System.ComponentModel.Category("Source Data")]
		[System.ComponentModel.ReadOnly(true)]
		public string DatabasePath { get; set; }

		/// <summary>
		/// Derived, with no setter: any non-empty subscription key marks a cloud import, so
		/// clearing the key turns it off.
		/// </summary>
		[System.ComponentModel.Category("Meridian Cloud")]
		public bool IsCloudImport
		{
			get
			{
				return !String.IsNullOrEmpty(MeridianCloudApiSubscriptionKey);
			}
		}
		[System.ComponentModel.Category("Meridian Cloud")]
		public string MeridianCloudApiUrl { get; set; }
		/// <summary>
		/// Hidden from the grid but still read and written through the secured calls.
		/// </summary>
		[System.ComponentModel.Category("Meridian Cloud")][System.ComponentModel.Browsable(false)]
		public string MeridianCloudApiSubscriptionKey { get; set; }
		[System.ComponentModel.Category("Meridian Cloud")]
		[System.ComponentModel.Description("Mappings between source data fields and Meridian properties")]
		public PropertyMap MeridianCloudPropertyMappings { get; set; }

		/// <summary>
		/// Overwrites every property from FileName; keys read with no default come back however
		/// IniFile.ReadValue reports a missing key.
		/// </summary>
		public void Load()
		{
			var settings = new IniFile(FileName);
			ExportDBConnectionString = settings.ReadSecuredValue("ExportDB", "ConnectionString", true);
			ExportDBCommand = settings.ReadValue("ExportDB", "Command");
			Vault = new VaultSettings
			{
				DatastoreName = settings.ReadValue("VaultInfo", "DatastoreName"),
				MachineName = settings.ReadValue("VaultInfo", "MachineName"),
				VaultName = settings.ReadValue("VaultInfo", "VaultName"),
			};
			TagRefType = settings.ReadValue("VaultInfo", "TagRefType", "TagObjectReference");
			TagProperty = settings.ReadValue("VaultInfo", "TagProperty", "");
			DocProperty = settings.ReadValue("VaultInfo", "DocProperty", "");
			ReferenceDirection = settings.ReadValue("VaultInfo", "ReferenceDirection", "");
			TagDocType = settings.ReadValue("VaultInfo", "TagDocType", "");
			ImportDBConnectionString = settings.ReadSecuredValue("ImportDB", "ConnectionString", true);
			DatabasePath = settings.ReadValue("ImportDB", "DatabasePath");
			ImportDBSelectionCommand = settings.ReadValue("ImportDB", "SelectionCommand");
			// Any text other than FALSE, in any letter case, counts as true: "false" gives false,
			// while "no" or "0" give true.
			SkipModifiedArgument = settings.ReadValue("ImportDB", "SkipModifiedArgument", "FALSE").ToUpper() == "FALSE" ? false : true;

			// Non-numeric text makes Convert.ToInt32 throw FormatException, which Load does not
			// catch.
			SkipHeaderRecords = Convert.ToInt32(settings.ReadValue("ImportDB", "SkipHeaderRecords", "0"));

			TagField = settings.ReadValue("ImportDB", "TagField", "");
			DocField = settings.ReadValue("ImportDB", "DocField", "");
			Separator = settings.ReadValue("ImportDB", "Separator", ";");
			RefNameField = settings.ReadValue("ImportDB", "RefNameField", "");
			LogDirectory = settings.ReadValue("Config", "LogDirectory");
			LogErrorDirectory = settings.ReadValue("Config", "LogErrorDirectory");
			LogErrorEmail = settings.ReadValue("Config", "LogErrorEmail");
			SMTPServerAddress = settings.ReadValue("Config", "AddressSMTPServer");

			MeridianCloudApiUrl = settings.ReadValue("Meridian Cloud", "ApiUrl", "");
			MeridianCloudApiSubscriptionKey = settings.ReadSecuredValue("Meridian Cloud", "ApiSubscriptionKey", false);

			MeridianCloudPropertyMappings = new PropertyMap();

			// Mappings are stored as NumFields plus 1-based key pairs: NumFields=2 reads
			// Field1/Property1 and then Field2/Property2, and keys numbered above NumFields are
			// ignored.
			var numFields = Convert.ToInt32(settings.ReadValue("Meridian Cloud", "NumFields","0"));
			// A count of zero or below, including the "0" default when the key is absent, falls
			// through to the two default pairs.
			if (numFields > 0)
			{
				for (var i = 0; i <= numFields -1; i++)
				{
					var source = settings.ReadValue("Meridian Cloud", "Field" + (i + 1));
					var dest = settings.ReadValue("Meridian Cloud", "Property" + (i + 1));

					MeridianCloudPropertyMappings.Add(new MappedProperty(source,dest));
				}
			}
			else
			{
				// new settings object, add a couple of default fields
				MeridianCloudPropertyMappings.Add(new MappedProperty("", "GlobalId"));
				MeridianCloudPropertyMappings.Add(new MappedProperty("", "RelatedAssetGlobalId"));
			}

			Trace.WriteLine("Loaded config file: " + FileName);
		}

		public void Save()
		{
			// With no file name (settings built with the parameterless constructor) this does nothing.
			if (FileName != null && FileName != "")
				Save(FileName);
		}

		/// <summary>
		/// Writes to the given path without changing FileName. Connection strings go secured or
		/// plain depending on SecurityHelper.HoldsPassword, while the subscription key always goes
		/// through WriteSecuredValue.
		/// </summary>
		public void Save(string fileName)
		{
			var ini = new IniFile(fileName);

			// An empty or missing password is stored as plain text.
			if (SecurityHelper.HoldsPassword(ExportDBConnectionString))
			{
				ini.WriteSecuredValue("ExportDB", "ConnectionString", ExportDBConnectionString ?? "");
			}
			else
			{
				ini.WriteValue("ExportDB", "ConnectionString", ExportDBConnectionString ?? "");
			}
			// Every value passed through ToString, and Vault itself, must be non-null, or a
			// NullReferenceException is thrown, so Save expects a loaded or fully filled-in
			// object.
			ini.WriteValue("ExportDB", "Command", ExportDBCommand.ToString());

			ini.WriteValue("VaultInfo", "DatastoreName", Vault.DatastoreName.ToString());
			ini.WriteValue("VaultInfo", "MachineName", Vault.MachineName.ToString());
			ini.WriteValue("VaultInfo", "VaultName", Vault.VaultName.ToString());
			ini.WriteValue("VaultInfo", "TagRefType", TagRefType.ToString());
			ini.WriteValue("VaultInfo", "TagProperty", TagProperty.ToString());
			ini.WriteValue("VaultInfo", "DocProperty", DocProperty.ToString());
			ini.WriteValue("VaultInfo", "ReferenceDirection", ReferenceDirection.ToString());
			ini.WriteValue("VaultInfo", "TagDocType", TagDocType.ToString());
			if (SecurityHelper.HoldsPassword(ImportDBConnectionString))
			{
				ini.WriteSecuredValue("ImportDB", "ConnectionString", ImportDBConnectionString ?? "");
			}
			else
			{
				ini.WriteValue("ImportDB", "ConnectionString", ImportDBConnectionString ?? "");
			}
			ini.WriteValue("ImportDB", "DatabasePath", DatabasePath.ToString());
			ini.WriteValue("ImportDB", "SelectionCommand", ImportDBSelectionCommand.ToString());
			ini.WriteValue("ImportDB", "SkipModifiedArgument", SkipModifiedArgument.ToString());
			ini.WriteValue("ImportDB", "SkipHeaderRecords", SkipHeaderRecords.ToString());
			ini.WriteValue("ImportDB", "TagField", TagField.ToString());
			ini.WriteValue("ImportDB", "DocField", DocField.ToString());
			ini.WriteValue("ImportDB", "RefNameField", RefNameField.ToString());
			ini.WriteValue("ImportDB", "Separator", Separator.ToString());
			ini.WriteValue("Config", "LogDirectory", LogDirectory);
			ini.WriteValue("Config", "LogErrorDirectory", LogErrorDirectory);
			ini.WriteValue("Config", "LogErrorEmail", LogErrorEmail);
			ini.WriteValue("Config", "AddressSMTPServer", SMTPServerAddress);

			ini.WriteValue("Meridian Cloud", "ApiUrl", MeridianCloudApiUrl);
			ini.WriteSecuredValue("Meridian Cloud", "ApiSubscriptionKey", MeridianCloudApiSubscriptionKey);

			// Count is written first and numbering restarts at 1, matching Load. If the list
			// shrank, old higher-numbered keys are not removed here, but Load skips them.
			ini.WriteValue("Meridian Cloud", "NumFields", MeridianCloudPropertyMappings.Count.ToString());

			var i = 1;
			foreach(var prop in MeridianCloudPropertyMappings)
			{
				ini.WriteValue("Meridian Cloud", "Field" + i, prop.Source);
				ini.WriteValue("Meridian Cloud", "Property" + i, prop.Destination);
				i++;
			}

		}

		/// <summary>
		/// Leaves every property null, including Vault and MeridianCloudPropertyMappings, until the
		/// caller sets them or sets FileName and calls Load.
		/// </summary>
		public Settings()
		{

		}

		/// <summary>
		/// Loads straight away, so any exception from Load surfaces from this constructor.
		/// </summary>
		public Settings(string fileName)
		{
			FileName = fileName;
			Load();
		}
	}
}

/*
 * Data objects edited through designer-attached editors and converters. VaultSettings names a
 * vault by machine, datastore and vault name and carries a list of known property names.
 * PropertyMap is a bindable list of source-to-destination pairs that carries such a list too,
 * which Settings points at the vault's list whenever the mappings are read.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using Editors = BlueCieloECM.TagLinkSynchronizer.Editors;

namespace BlueCieloECM.TagSynchronizer
{
	[TypeConverter(typeof(Editors.VaultConverter))]
	[Editor(typeof(Editors.VaultUITypeEditor), typeof(UITypeEditor))]
	public class VaultSettings
	{
		public string MachineName { get; set; }
		public string DatastoreName { get; set; }
		public string VaultName { get; set; }
		public List<string> AllProperties { get; set; }

		public override string ToString()
		{
			return $"{VaultName} on {MachineName}";
		}

		public VaultSettings()
		{
			AllProperties = new List<string>();
		}
	}

	[Editor(typeof(Editors.PropertyMapUITypeEditor), typeof(UITypeEditor))]
	public class PropertyMap : BindingList<MappedProperty>
	{
		public List<string> AllProperties { get; set; }
		/// <summary>
		/// Builds a new list of Destination values in map order on each read, so changing the
		/// returned list never changes the map.
		/// </summary>
		public List<string> MappedProperties
		{
			get
			{
				var r = new List<string>();
				foreach (MappedProperty m in this)
				{
					r.Add(m.Destination);
				}
				return r;
			}
		}
		public List<string> MappedFields
		{
			get
			{
				var r = new List<string>();
				foreach (MappedProperty m in this)
				{
					r.Add(m.Source);
				}
				return r;
			}
		}


		public override string ToString()
		{
			return $"{Count} mapping(s)";
		}

		public PropertyMap()
		{
			AllProperties = new List<string>();
		}

		public PropertyMap(PropertyMap copyFrom)
		{
			// The name list is shared by reference with the source map, but each pair is copied
			// into a new MappedProperty, so editing pairs in the copy leaves the original
			// untouched.
			AllProperties = copyFrom.AllProperties;
			foreach (MappedProperty m in copyFrom)
			{
				Add(new MappedProperty(m.Source, m.Destination));
			}
		}
	}

	public class MappedProperty
	{
		public string Source { get; set; }
		public string Destination { get; set; }

		public MappedProperty()
		{
			Source = string.Empty;
			Destination = string.Empty;
		}

		public MappedProperty(string source, string destination)
		{
			Source = source;
			Destination = destination;
		}
	}

}

using System.Collections.Generic;
using System.Data;
using BlueCieloECM.TagSynchronizer;

namespace BlueCieloECM.TagLinkSynchronizer
{
	/// <summary>
	/// The source column index of each mapped Meridian Cloud property, for the Settings of the
	/// program it is compiled into; mappings with no source field are left out.
	/// </summary>
	public class MeridianCloudFields
	{
		public Dictionary<string, int> PropertyIndexes { get; private set; }

		public MeridianCloudFields(DataColumnCollection columns, Settings settings)
		{
			PropertyIndexes = new Dictionary<string, int>();
			foreach (MappedProperty map in settings.MeridianCloudPropertyMappings)
			{
				if (!string.IsNullOrEmpty(map.Source))
					PropertyIndexes[map.Destination] = columns.IndexOf(map.Source);
			}
		}

		/// <summary>
		/// -1 when the property is not mapped.
		/// </summary>
		public int RelatedAssetGlobalIdIndex
		{
			get
			{
				int index;
				return PropertyIndexes.TryGetValue("RelatedAssetGlobalId", out index) ? index : -1;
			}
		}
	}
}

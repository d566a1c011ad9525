using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using BlueCieloECM.TagSynchronizer;

namespace BlueCieloECM.TagLinkSynchronizer
{
	/// <summary>
	/// Sends tags and tag links to the Meridian Cloud API as JSON, with the subscription key in the
	/// Ocp-Apim-Subscription-Key header; each call returns the line to log.
	/// </summary>
	public class MeridianCloudTagSynchonizer
	{
		/// <summary>
		/// One tag link: the rows share the asset, whose mapped values come from the first row;
		/// each row adds one related asset id.
		/// </summary>
		public string Import(List<DataRow> rows, Settings settings, MeridianCloudFields fields)
		{
			var link = GetValues(rows[0], fields);
			link.Remove("RelatedAssetGlobalId");
			link["RelatedAssetGlobalIds"] = rows.Select(r => r[fields.RelatedAssetGlobalIdIndex].ToString()).ToList();
			return Post(settings, link, "Imported tag link: ");
		}

		/// <summary>
		/// One tag with the mapped values of its row.
		/// </summary>
		public string Import(DataRow row, Settings settings, MeridianCloudFields fields)
		{
			return Post(settings, GetValues(row, fields), "Imported tag: ");
		}

		private static Dictionary<string, object> GetValues(DataRow row, MeridianCloudFields fields)
		{
			return fields.PropertyIndexes.ToDictionary(p => p.Key, p => (object)row[p.Value].ToString().Trim());
		}

		private static string Post(Settings settings, Dictionary<string, object> item, string success)
		{
			object id;
			item.TryGetValue("GlobalId", out id);
			try
			{
				using (var client = new WebClient())
				{
					client.Encoding = Encoding.UTF8;
					client.Headers[HttpRequestHeader.ContentType] = "application/json";
					client.Headers["Ocp-Apim-Subscription-Key"] = settings.MeridianCloudApiSubscriptionKey;
					client.UploadString(settings.MeridianCloudApiUrl, new JavaScriptSerializer().Serialize(item));
				}
				return success + id;
			}
			catch (Exception e)
			{
				return "Error sending " + id + " to Meridian Cloud: " + e.Message;
			}
		}
	}
}

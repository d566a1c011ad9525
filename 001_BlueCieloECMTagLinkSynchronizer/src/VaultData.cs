/*
 * Plain holder for three settable server objects, with no logic.
 */
using BlueCieloECM.InnoCielo.Meridian.Server;

namespace BlueCieloECM.TagLinkSynchronizer
{
	public class VaultData
	{
		public BCRepository dr { get; set; }
		public BCDocumentType dt { get; set; }
		public BCDocRefType rt { get; set; }
	}
}

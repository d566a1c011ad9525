/*
 * Groups one BCRepository, one BCDocumentType and one BCFolder in a single settable holder.
 */
using BlueCieloECM.InnoCielo.Meridian.Server;

namespace BlueCieloECM.TagSynchronizer
{
	public class VaultData
	{
		public BCRepository dr { get; set; }
		public BCDocumentType dt { get; set; }
		public BCFolder rootfolder { get; set; }
	}
}

using System.ComponentModel;

namespace BlueCieloECM.TagLinkSynchronizer.Editors
{
	/// <summary>
	/// Shows a vault as its ToString text ("Vault on Machine") and lets the grid expand it.
	/// </summary>
	public class VaultConverter : ExpandableObjectConverter
	{
	}
}

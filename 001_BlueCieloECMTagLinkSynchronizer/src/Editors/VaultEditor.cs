/*
 * Shows the Meridian open-vault dialog, prefilled from existing settings. When the user confirms,
 * it copies the chosen datastore, vault and machine names into the settings. It also replaces the
 * settings' property list with the full names of every document property definition the vault
 * defines.
 */
using System;
using System.Windows.Forms;
using BlueCieloECM.TagSynchronizer;
using BlueCieloECM.InnoCielo.Meridian.Client;

namespace BlueCieloECM.TagLinkSynchronizer.Editors
{
    public class VaultEditor
    {
        public VaultEditor()
        {
        }

        public VaultSettings ShowDialog(VaultSettings vault)
        {
            // Used only when no settings are passed in. A cancelled dialog then returns these
            // empty settings.
            VaultSettings result = new VaultSettings();

            BCOpenVaultDialog frmOpenVaultDialog = new BCOpenVaultDialog();
            frmOpenVaultDialog.ShowDateTime = true;
            frmOpenVaultDialog.ShowWorkPackages = true;
            try
            {
                if (vault != null)
                {
                    // The caller's own object is updated in place rather than copied. A confirmed
                    // dialog therefore changes the settings the caller already holds.
                    result = vault;
                    frmOpenVaultDialog.DataStoreName = vault.DatastoreName;
                    frmOpenVaultDialog.VaultName = vault.VaultName;
                    frmOpenVaultDialog.MachineName = vault.MachineName;
                }

                // ShowDialog returns true only when the user confirmed a vault.
                if (frmOpenVaultDialog.ShowDialog())
                {
                    // The properties are read first, so when the vault cannot be opened the
                    // settings are left as they were.
                    var properties = frmOpenVaultDialog.Repository.Environment.AllDocumentProperties;
                    result.DatastoreName = frmOpenVaultDialog.DataStoreName;
                    result.VaultName = frmOpenVaultDialog.VaultName;
                    result.MachineName = frmOpenVaultDialog.MachineName;
                    // Cleared before refilling, so names from a previously chosen vault do not
                    // remain.
                    result.AllProperties.Clear();

                    foreach (InnoCielo.Meridian.Server.BCPropertyDef iDef in properties)
                    {
                        result.AllProperties.Add(iDef.FullName);
                    }
                }
            }
            catch (System.NullReferenceException) { /* Do nothing: User failed to provide the right credentials */ }
            catch (Exception x)
            {
                if (x.InnerException == null) MessageBox.Show(x.Message, "Error in vault selection", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                else { MessageBox.Show(x.Message + Environment.NewLine + Environment.NewLine + x.InnerException.Message, "Error in vault selection", MessageBoxButtons.OK, MessageBoxIcon.Warning); }
            }

            // Re-enables visual styles for client and non-client areas after the dialog, whether
            // it succeeded or not.
            Application.VisualStyleState = System.Windows.Forms.VisualStyles.VisualStyleState.ClientAndNonClientAreasEnabled;
            return result;
        }
    }
}

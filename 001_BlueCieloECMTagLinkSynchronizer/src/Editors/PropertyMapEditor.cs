/*
 * Shows the property mapping form on a new map built from the given one. It returns the edited map
 * on OK and the given map on any other result.
 */
using System;
using System.Windows.Forms;
using BlueCieloECM.TagSynchronizer;

namespace BlueCieloECM.TagLinkSynchronizer.Editors
{
    public class PropertyMapEditor
    {
        public PropertyMapEditor()
        {
        }

        public PropertyMap ShowDialog(PropertyMap propertyMap)
        {
            // Returned only when the form throws before a result is chosen.
            PropertyMap result = new PropertyMap();

            PropertyMapForm frmPropertyMapForm = new PropertyMapForm();
            // The form never edits the caller's map object itself, so a cancel can return it as it
            // was.
            frmPropertyMapForm.PropertyMappings = new PropertyMap(propertyMap);
            try
            {
                if (frmPropertyMapForm.ShowDialog() == DialogResult.OK)
                {
                    result = frmPropertyMapForm.PropertyMappings;
                }
                else { result = propertyMap; }
            }
            catch (System.NullReferenceException) { }
            catch (Exception x)
            {
                if (x.InnerException == null) MessageBox.Show(x.Message, "Error in PropertyMap selection", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                else { MessageBox.Show(x.Message + Environment.NewLine + Environment.NewLine + x.InnerException.Message, "Error in PropertyMap selection", MessageBoxButtons.OK, MessageBoxIcon.Warning); }
            }

            // Runs after the catch blocks, so the form is released and visual styles are restored
            // on every path.
            frmPropertyMapForm.Dispose();
            Application.VisualStyleState = System.Windows.Forms.VisualStyles.VisualStyleState.ClientAndNonClientAreasEnabled;
            return result;
        }
    }
}

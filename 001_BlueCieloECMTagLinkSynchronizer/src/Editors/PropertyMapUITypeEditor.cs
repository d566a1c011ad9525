using System;
using System.ComponentModel;
using System.Drawing.Design;
using BlueCieloECM.TagSynchronizer;

namespace BlueCieloECM.TagLinkSynchronizer.Editors
{
	/// <summary>
	/// Opens the mapping grid for the PropertyMap of the program it is compiled into.
	/// </summary>
	public class PropertyMapUITypeEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			return new PropertyMapEditor().ShowDialog(value as PropertyMap);
		}
	}
}

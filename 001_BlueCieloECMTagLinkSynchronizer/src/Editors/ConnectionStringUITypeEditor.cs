using System;
using System.ComponentModel;
using System.Drawing.Design;

namespace BlueCieloECM.TagLinkSynchronizer.Editors
{
	public class ConnectionStringUITypeEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		/// <summary>
		/// The editor gives "" when its dialog could not be shown; the string then stays as it was.
		/// </summary>
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			string result = new ConnectionStringEditor().ShowDialog(value as string);
			return String.IsNullOrEmpty(result) ? value : result;
		}
	}
}

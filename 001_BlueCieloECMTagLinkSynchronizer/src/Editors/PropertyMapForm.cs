using System.Linq;
using System.Windows.Forms;
using BlueCieloECM.TagSynchronizer;

namespace BlueCieloECM.TagLinkSynchronizer.Editors
{
	/// <summary>
	/// Edits Source / Destination rows of a PropertyMap; destinations are offered from
	/// AllProperties when it holds names, free text otherwise.
	/// </summary>
	public partial class PropertyMapForm : Form
	{
		private PropertyMap _propertyMappings;

		public PropertyMapForm()
		{
			InitializeComponent();
		}

		public PropertyMap PropertyMappings
		{
			get { return _propertyMappings; }
			set
			{
				_propertyMappings = value;
				if (value.AllProperties != null && value.AllProperties.Count > 0)
				{
					var destinations = new DataGridViewComboBoxColumn { HeaderText = "Destination", DataPropertyName = "Destination", Width = colDestination.Width };
					destinations.Items.AddRange(new[] { "" }.Concat(value.AllProperties).Concat(value.Select(m => m.Destination)).Distinct().ToArray());
					grdMappings.Columns.Remove(colDestination);
					grdMappings.Columns.Add(destinations);
				}
				bsMappings.DataSource = value;
			}
		}
	}
}

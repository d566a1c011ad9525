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

		/// <summary>
		/// The rows are filled from the map given, and the map is refilled from the rows on OK.
		/// </summary>
		public PropertyMap PropertyMappings
		{
			get { return _propertyMappings; }
			set
			{
				_propertyMappings = value;
				if (value.AllProperties != null && value.AllProperties.Count > 0)
				{
					var destinations = new DataGridViewComboBoxColumn { HeaderText = "Destination", Width = colDestination.Width };
					destinations.Items.AddRange(new[] { "" }.Concat(value.AllProperties).Concat(value.Select(m => m.Destination)).Distinct().ToArray());
					grdMappings.Columns.Remove(colDestination);
					grdMappings.Columns.Add(destinations);
				}
				foreach (MappedProperty map in value)
				{
					grdMappings.Rows.Add(map.Source, map.Destination);
				}
			}
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			grdMappings.EndEdit();
			_propertyMappings.Clear();
			foreach (DataGridViewRow row in grdMappings.Rows)
			{
				if (!row.IsNewRow) _propertyMappings.Add(new MappedProperty("" + row.Cells[0].Value, "" + row.Cells[1].Value));
			}
		}
	}
}

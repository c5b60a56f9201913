namespace BRIVIREN.UsbAnalyzer
{
	using System;
	using System.Collections;
	using System.Windows.Forms;

	/// <summary>
	/// Details pane form showing a node's fields as a grid of DataGridItem rows: name, value and
	/// decimal value, with the hex value as the row's tooltip. It replaces what the panel showed.
	/// </summary>
	public class PacketDetailsForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListView listViewDetails;

		public PacketDetailsForm(Panel detailsPanel, ArrayList rows, string title)
		{
			this.listViewDetails = CreateDetailsList(rows);
			this.listViewDetails.Dock = DockStyle.Fill;
			this.Controls.Add(this.listViewDetails);
			this.Text = title;
			ShowInPanel(this, detailsPanel);
		}

		/// <summary>
		/// Shows a pane form filling the panel, in place of what the panel showed before.
		/// </summary>
		internal static void ShowInPanel(Form paneForm, Panel panel)
		{
			panel.Controls.Clear();
			paneForm.TopLevel = false;
			paneForm.FormBorderStyle = FormBorderStyle.None;
			paneForm.Parent = panel;
			paneForm.Dock = DockStyle.Fill;
			paneForm.Show();
		}

		/// <summary>
		/// Builds the grid shared by the packet and configuration details forms, with the title
		/// as the caption of the first column.
		/// </summary>
		internal static ListView CreateDetailsList(ArrayList rows)
		{
			ListView listView = new ListView();
			listView.View = View.Details;
			listView.FullRowSelect = true;
			listView.GridLines = true;
			listView.ShowItemToolTips = true;
			listView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			listView.Columns.Add("Field", 200);
			listView.Columns.Add("Value", 220);
			listView.Columns.Add("Decimal", 100);
			foreach (DataGridItem gridItem in rows)
			{
				ListViewItem item = new ListViewItem(new string[] { gridItem.Name, gridItem.Value, gridItem.Dec });
				// The fourth value of a row is its tooltip.
				item.ToolTipText = gridItem.Hex;
				listView.Items.Add(item);
			}
			return listView;
		}
	}
}

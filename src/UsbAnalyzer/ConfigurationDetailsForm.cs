namespace BRIVIREN.UsbAnalyzer
{
	using System;
	using System.Collections;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Details form for one descriptor of a configuration. Several of them are stacked in the
	/// details panel by the caller, so this form adds itself to the panel with a fixed height and
	/// leaves the panel's other controls in place.
	/// </summary>
	public class ConfigurationDetailsForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelTitle;
		private System.Windows.Forms.ListView listViewDetails;

		public ConfigurationDetailsForm(Panel detailsPanel, ArrayList rows, string title)
		{
			this.labelTitle = new Label();
			this.labelTitle.Text = title;
			this.labelTitle.Dock = DockStyle.Top;
			this.labelTitle.Font = new Font(this.Font, FontStyle.Bold);
			this.listViewDetails = PacketDetailsForm.CreateDetailsList(rows);
			this.listViewDetails.Dock = DockStyle.Fill;
			this.listViewDetails.Scrollable = false;
			this.Controls.Add(this.listViewDetails);
			this.Controls.Add(this.labelTitle);
			this.Text = title;

			this.TopLevel = false;
			this.FormBorderStyle = FormBorderStyle.None;
			this.Parent = detailsPanel;
			// Tall enough for every row, so the panel scrolls instead of the grid.
			this.Width = detailsPanel.ClientSize.Width;
			this.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.Height = this.labelTitle.Height + (rows.Count + 2) * (this.listViewDetails.Font.Height + 4);
			Show();
		}
	}
}

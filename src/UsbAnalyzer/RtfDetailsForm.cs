namespace BRIVIREN.UsbAnalyzer
{
	using System;
	using System.IO;
	using System.Windows.Forms;

	/// <summary>
	/// Details pane form showing an RTF page embedded in the program, such as the description of a
	/// bus event or a transaction. It replaces what the panel showed.
	/// </summary>
	public class RtfDetailsForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// A plain rich text box: MyRichTextBox hides its caret through user32.dll, which only
		/// exists on Windows.
		/// </summary>
		private System.Windows.Forms.RichTextBox richTextBox;

		public RtfDetailsForm(Panel detailsPanel, string rtfManifestResourceName, string title)
		{
			this.richTextBox = new RichTextBox();
			this.richTextBox.ReadOnly = true;
			this.richTextBox.BorderStyle = BorderStyle.None;
			this.richTextBox.Dock = DockStyle.Fill;
			using (Stream stream = typeof(RtfDetailsForm).Assembly.GetManifestResourceStream(rtfManifestResourceName))
			using (StreamReader reader = new StreamReader(stream))
			{
				this.richTextBox.Rtf = reader.ReadToEnd();
			}
			this.Controls.Add(this.richTextBox);
			this.Text = title;
			PacketDetailsForm.ShowInPanel(this, detailsPanel);
		}
	}
}

/*
 * Edits ApplicationState.AppSettings in a modal dialog: the constructor copies each setting into
 * its control, and btnOk_Click copies the controls back, saves and closes. Cancel only closes,
 * because btnOk_Click is the one place that writes to AppSettings.
 */
namespace BRIVIREN.UsbAnalyzer
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Dialog over the user's settings in ApplicationState.AppSettings; OK saves them to
	/// AppSettings.xml.
	/// </summary>
	public class SettingsForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.NumericUpDown numNumAsyncIos;
		private System.Windows.Forms.CheckBox chkDisableMessageView;
		private System.Windows.Forms.CheckBox chkDisablePulldownsBeforeChirp;
		private System.Windows.Forms.TextBox txtOpenSaveDirectory;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;

		public SettingsForm()
		{
			InitializeComponent();

			AppSettings appSettings = ApplicationState.AppSettings;
			// Setting NumericUpDown.Value outside Minimum..Maximum throws, so the stored count is
			// clamped to the 1..64 range that InitializeComponent sets up first. For example, a
			// stored 0 shows as 1 and a stored 100 as 64.
			numNumAsyncIos.Value = Math.Min(numNumAsyncIos.Maximum, Math.Max(numNumAsyncIos.Minimum, appSettings.NumAsyncIos));
			chkDisableMessageView.Checked = appSettings.DisableMessageView;
			chkDisablePulldownsBeforeChirp.Checked = appSettings.DisablePulldownsBeforeChirp;
			txtOpenSaveDirectory.Text = appSettings.OpenSaveDirectory;
		}

		private void btnOk_Click(object sender, EventArgs e)
		{
			AppSettings appSettings = ApplicationState.AppSettings;
			appSettings.NumAsyncIos = (uint)numNumAsyncIos.Value;
			appSettings.DisableMessageView = chkDisableMessageView.Checked;
			appSettings.DisablePulldownsBeforeChirp = chkDisablePulldownsBeforeChirp.Checked;
			appSettings.OpenSaveDirectory = txtOpenSaveDirectory.Text;
			appSettings.Save();
			// btnOk has no DialogResult of its own, so the dialog closes only here, after Save has
			// returned.
			this.DialogResult = DialogResult.OK;
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			Label lblNumAsyncIos = new Label();
			Label lblOpenSaveDirectory = new Label();
			this.numNumAsyncIos = new System.Windows.Forms.NumericUpDown();
			this.chkDisableMessageView = new System.Windows.Forms.CheckBox();
			this.chkDisablePulldownsBeforeChirp = new System.Windows.Forms.CheckBox();
			this.txtOpenSaveDirectory = new System.Windows.Forms.TextBox();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblNumAsyncIos
			// 
			lblNumAsyncIos.Text = "Number of concurrent capture transfers:";
			lblNumAsyncIos.SetBounds(12, 14, 230, 20);
			this.numNumAsyncIos.Minimum = 1;
			this.numNumAsyncIos.Maximum = 64;
			this.numNumAsyncIos.SetBounds(250, 12, 60, 20);
			// 
			// check boxes
			// 
			this.chkDisableMessageView.Text = "Disable the message view (takes effect at the next start)";
			this.chkDisableMessageView.SetBounds(12, 42, 380, 20);
			this.chkDisablePulldownsBeforeChirp.Text = "Disable pull-downs before chirp";
			this.chkDisablePulldownsBeforeChirp.SetBounds(12, 68, 380, 20);
			// 
			// lblOpenSaveDirectory
			// 
			lblOpenSaveDirectory.Text = "Open/Save folder:";
			lblOpenSaveDirectory.SetBounds(12, 100, 110, 20);
			this.txtOpenSaveDirectory.SetBounds(125, 97, 265, 20);
			// 
			// buttons
			// 
			this.btnOk.Text = "OK";
			this.btnOk.SetBounds(234, 132, 75, 23);
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			this.btnCancel.Text = "Cancel";
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.SetBounds(315, 132, 75, 23);
			// 
			// SettingsForm
			// 
			this.AcceptButton = this.btnOk;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(402, 167);
			this.Controls.AddRange(new Control[] { lblNumAsyncIos, this.numNumAsyncIos, this.chkDisableMessageView,
				this.chkDisablePulldownsBeforeChirp, lblOpenSaveDirectory, this.txtOpenSaveDirectory, this.btnOk, this.btnCancel });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Settings";
			this.ResumeLayout(false);
		}

		#endregion
	}
}

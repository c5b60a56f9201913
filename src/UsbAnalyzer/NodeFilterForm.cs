/*
 * Implements a modal dialog that edits protocol display filters, held as one flag word with bits 0
 * to 20 plus two free-text range lists for device IDs and endpoints. The caller sets the three
 * properties, then shows the form. The Load handler copies them into the checkboxes and text
 * boxes. The OK handler rebuilds the flag word from the checkboxes and checks each text through
 * FilterTextToHexMaskConverter. It keeps a text only if that call returns without throwing, and it
 * closes with DialogResult.OK once both checks pass.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace BRIVIREN.UsbAnalyzer
{
    public class NodeFilterForm : Form
    {
        /// <summary>
        /// Each checkbox owns one bit, from 1 (bit 0) up to 1048576 (bit 20), and
        /// NodeFilterForm_Load and btnOk_Click must pair checkbox and bit identically. For example,
        /// the value 5 (1 + 4) checks the Start of Frame and Device Reset boxes.
        /// </summary>
        private uint m_ui32ActiveFilters;
        /// <summary>
        /// Range text as the user typed it, such as "1-2, 3, 4-127". The converter's result is
        /// thrown away here, so only this string is kept.
        /// </summary>
        private string m_strDeviceIdFilters;
        private string m_strEndpointFilters;

        /// <summary>
        /// Must be set before the form loads, because the Load handler reads it only once. After
        /// the dialog returns, read it back.
        /// </summary>
        public uint ActiveFilters
        {
            get { return m_ui32ActiveFilters; }
            set { m_ui32ActiveFilters = value; }
        }

        public string DeviceIdFilters
        {
            get { return m_strDeviceIdFilters; }
            set { m_strDeviceIdFilters = value; }
        }

        public string EndpointFilters
        {
            get { return m_strEndpointFilters; }
            set { m_strEndpointFilters = value; }
        }

        public NodeFilterForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs before the form is first shown, pushing the stored state into the controls so the
        /// dialog opens showing the current filters.
        /// </summary>
        private void NodeFilterForm_Load(object sender, EventArgs e)
        {
            // Each line tests one bit. With 3 (binary 11), the first two tests are nonzero and the
            // rest are zero.
            chkFilterSofPackets.Checked = ((m_ui32ActiveFilters & 1u) > 0);
            chkFilterKeepAlives.Checked = ((m_ui32ActiveFilters & 2u) > 0);
            chkFilterDeviceResets.Checked = ((m_ui32ActiveFilters & 4u) > 0);
            chkFilterConnectDisconnect.Checked = ((m_ui32ActiveFilters & 8u) > 0);
            chkFilterChirps.Checked = ((m_ui32ActiveFilters & 16u) > 0);
            chkFilterDeviceRequests.Checked = ((m_ui32ActiveFilters & 32u) > 0);
            chkFilterClassSpecificDeviceRequests.Checked = ((m_ui32ActiveFilters & 64u) > 0);
            chkFilterVendorSpecificDeviceRequests.Checked = ((m_ui32ActiveFilters & 128u) > 0);
            chkFilterIncompleteDeviceRequests.Checked = ((m_ui32ActiveFilters & 256u) > 0);
            chkFilterTopLevelOutTransactions.Checked = ((m_ui32ActiveFilters & 512u) > 0);
            chkFilterNakedOutTransactions.Checked = ((m_ui32ActiveFilters & 1024u) > 0);
            chkFilterIncompleteOutTransactions.Checked = ((m_ui32ActiveFilters & 2048u) > 0);
            chkFilterTopLevelInTransactions.Checked = ((m_ui32ActiveFilters & 4096u) > 0);
            chkFilterNakedInTransactions.Checked = ((m_ui32ActiveFilters & 8192u) > 0);
            chkFilterIncompleteInTransactions.Checked = ((m_ui32ActiveFilters & 16384u) > 0);
            chkFilterPingTransactions.Checked = ((m_ui32ActiveFilters & 32768u) > 0);
            chkFilterSplitTransactions.Checked = ((m_ui32ActiveFilters & 65536u) > 0);
            chkFilterInvalidPackets.Checked = ((m_ui32ActiveFilters & 131072u) > 0);
            chkFilterVbusEvents.Checked = ((m_ui32ActiveFilters & 262144u) > 0);
            chkFilterHnpEvents.Checked = ((m_ui32ActiveFilters & 524288u) > 0);
            chkFilterSrpEvents.Checked = ((m_ui32ActiveFilters & 1048576u) > 0);

            // A null string here leaves the text box empty, since a null Text reads back as an
            // empty string.
            txtDeviceIdFilter.Text = m_strDeviceIdFilters;
            txtEndpointFilter.Text = m_strEndpointFilters;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // Starting from zero means an unchecked box clears its bit. ORing onto the old value
            // would leave stale bits set.
            m_ui32ActiveFilters = 0;
            if (chkFilterSofPackets.Checked) m_ui32ActiveFilters |= 1u;
            if (chkFilterKeepAlives.Checked) m_ui32ActiveFilters |= 2u;
            if (chkFilterDeviceResets.Checked) m_ui32ActiveFilters |= 4u;
            if (chkFilterConnectDisconnect.Checked) m_ui32ActiveFilters |= 8u;
            if (chkFilterChirps.Checked) m_ui32ActiveFilters |= 16u;
            if (chkFilterDeviceRequests.Checked) m_ui32ActiveFilters |= 32u;
            if (chkFilterClassSpecificDeviceRequests.Checked) m_ui32ActiveFilters |= 64u;
            if (chkFilterVendorSpecificDeviceRequests.Checked) m_ui32ActiveFilters |= 128u;
            if (chkFilterIncompleteDeviceRequests.Checked) m_ui32ActiveFilters |= 256u;
            if (chkFilterTopLevelOutTransactions.Checked) m_ui32ActiveFilters |= 512u;
            if (chkFilterNakedOutTransactions.Checked) m_ui32ActiveFilters |= 1024u;
            if (chkFilterIncompleteOutTransactions.Checked) m_ui32ActiveFilters |= 2048u;
            if (chkFilterTopLevelInTransactions.Checked) m_ui32ActiveFilters |= 4096u;
            if (chkFilterNakedInTransactions.Checked) m_ui32ActiveFilters |= 8192u;
            if (chkFilterIncompleteInTransactions.Checked) m_ui32ActiveFilters |= 16384u;
            if (chkFilterPingTransactions.Checked) m_ui32ActiveFilters |= 32768u;
            if (chkFilterSplitTransactions.Checked) m_ui32ActiveFilters |= 65536u;
            if (chkFilterInvalidPackets.Checked) m_ui32ActiveFilters |= 131072u;
            if (chkFilterVbusEvents.Checked) m_ui32ActiveFilters |= 262144u;
            if (chkFilterHnpEvents.Checked) m_ui32ActiveFilters |= 524288u;
            if (chkFilterSrpEvents.Checked) m_ui32ActiveFilters |= 1048576u;

            try
            {
                // Empty text skips conversion, so a blank field is always accepted and stored as
                // an empty string.
                if (txtDeviceIdFilter.Text.Length > 0)
                    FilterTextToHexMaskConverter.ConvertDeviceIdFilters(txtDeviceIdFilter.Text);
                // Reached only when conversion did not throw, so the stored text is one the
                // converter accepted.
                m_strDeviceIdFilters = txtDeviceIdFilter.Text;
            }
            catch (Exception)
            {
                // The '\r' splits the example from the range note. Returning leaves the dialog
                // open with no DialogResult, so the user can correct the text and press OK again.
                String description = @"Example syntax: 1-2, 3, 4-127." + '\r' + @"Device IDs range from 0 to 127.";
                MessageBox.Show(description, @"Invalid Device ID filter syntax", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            try
            {
                // Endpoint text follows the same pattern as device IDs, but the message below
                // gives the 0 to 15 range.
                if (txtEndpointFilter.Text.Length > 0)
                    FilterTextToHexMaskConverter.ConvertEndpointFilters(txtEndpointFilter.Text);
                m_strEndpointFilters = txtEndpointFilter.Text;
            }
            catch (Exception)
            {
                String description = @"Example syntax: 1-2, 3, 4-15." + '\r' + @"Endpoints range from 0 to 15.";
                MessageBox.Show(description, @"Invalid Endpoint filter syntax", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Gives ShowDialog's caller OK, which tells it the properties now hold the edited
            // values.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Unchecks every CheckBox placed directly inside a GroupBox on the form and blanks both
        /// filter texts. The stored fields change only if OK is then pressed, so Cancel still
        /// discards this.
        /// </summary>
        private void btnDeactivateAllProtocolFilters_Click(object sender, EventArgs e)
        {
            foreach (Control childControl in this.Controls)
            {
                if (childControl is GroupBox)
                {
                    foreach (Control childControl2 in childControl.Controls)
                    {
                        // Only one nesting level is walked, so a checkbox placed deeper than a
                        // group box would be missed.
                        if (childControl2 is CheckBox)
                        {
                            CheckBox chkFilter = childControl2 as CheckBox;
                            chkFilter.Checked = false;
                        }
                    }
                }
            }
            txtDeviceIdFilter.Text = "";
            txtEndpointFilter.Text = "";
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Disposed in Dispose when non-null. InitializeComponent never assigns it, so it stays
        /// null here.
        /// </summary>
        private IContainer components = null;
        private GroupBox groupBox1;
        private CheckBox chkFilterNakedInTransactions;
        private CheckBox chkFilterTopLevelInTransactions;
        private CheckBox chkFilterTopLevelOutTransactions;
        private GroupBox groupBox2;
        private CheckBox chkFilterDeviceResets;
        private CheckBox chkFilterChirps;
        private CheckBox chkFilterConnectDisconnect;
        private CheckBox chkFilterKeepAlives;
        private GroupBox groupBox3;
        private CheckBox chkFilterClassSpecificDeviceRequests;
        private CheckBox chkFilterDeviceRequests;
        private GroupBox groupBox4;
        private CheckBox chkFilterSofPackets;
        private Button btnOk;
        private Button btnCancel;
        private CheckBox chkFilterPingTransactions;
        private CheckBox chkFilterNakedOutTransactions;
        private CheckBox chkFilterVendorSpecificDeviceRequests;
        private CheckBox chkFilterSplitTransactions;
        private CheckBox chkFilterInvalidPackets;
        private CheckBox chkFilterIncompleteInTransactions;
        private CheckBox chkFilterIncompleteOutTransactions;
        private CheckBox chkFilterIncompleteDeviceRequests;
        private Button btnDeactivateAllProtocolFilters;
        private GroupBox groupBox5;
        private Label label2;
        private TextBox txtEndpointFilter;
        private Label label1;
        private TextBox txtDeviceIdFilter;
        private GroupBox groupBox6;
        private CheckBox chkFilterVbusEvents;
        private CheckBox chkFilterSrpEvents;
        private CheckBox chkFilterHnpEvents;

        /// <summary>
        /// Disposes the component container only on an explicit dispose, then lets the base Form
        /// release the controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out every control and wires the Load and button Click handlers.
        /// AcceptButton routes Enter through btnOk_Click. CancelButton, whose DialogResult is
        /// Cancel, closes on Escape without touching the stored fields.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NodeFilterForm));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.chkFilterIncompleteOutTransactions = new System.Windows.Forms.CheckBox();
            this.chkFilterIncompleteInTransactions = new System.Windows.Forms.CheckBox();
            this.chkFilterSplitTransactions = new System.Windows.Forms.CheckBox();
            this.chkFilterNakedOutTransactions = new System.Windows.Forms.CheckBox();
            this.chkFilterPingTransactions = new System.Windows.Forms.CheckBox();
            this.chkFilterNakedInTransactions = new System.Windows.Forms.CheckBox();
            this.chkFilterTopLevelInTransactions = new System.Windows.Forms.CheckBox();
            this.chkFilterTopLevelOutTransactions = new System.Windows.Forms.CheckBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.chkFilterKeepAlives = new System.Windows.Forms.CheckBox();
            this.chkFilterDeviceResets = new System.Windows.Forms.CheckBox();
            this.chkFilterChirps = new System.Windows.Forms.CheckBox();
            this.chkFilterConnectDisconnect = new System.Windows.Forms.CheckBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.chkFilterIncompleteDeviceRequests = new System.Windows.Forms.CheckBox();
            this.chkFilterVendorSpecificDeviceRequests = new System.Windows.Forms.CheckBox();
            this.chkFilterClassSpecificDeviceRequests = new System.Windows.Forms.CheckBox();
            this.chkFilterDeviceRequests = new System.Windows.Forms.CheckBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.chkFilterInvalidPackets = new System.Windows.Forms.CheckBox();
            this.chkFilterSofPackets = new System.Windows.Forms.CheckBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnDeactivateAllProtocolFilters = new System.Windows.Forms.Button();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtEndpointFilter = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.txtDeviceIdFilter = new System.Windows.Forms.TextBox();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.chkFilterSrpEvents = new System.Windows.Forms.CheckBox();
            this.chkFilterHnpEvents = new System.Windows.Forms.CheckBox();
            this.chkFilterVbusEvents = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.groupBox6.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.chkFilterIncompleteOutTransactions);
            this.groupBox1.Controls.Add(this.chkFilterIncompleteInTransactions);
            this.groupBox1.Controls.Add(this.chkFilterSplitTransactions);
            this.groupBox1.Controls.Add(this.chkFilterNakedOutTransactions);
            this.groupBox1.Controls.Add(this.chkFilterPingTransactions);
            this.groupBox1.Controls.Add(this.chkFilterNakedInTransactions);
            this.groupBox1.Controls.Add(this.chkFilterTopLevelInTransactions);
            this.groupBox1.Controls.Add(this.chkFilterTopLevelOutTransactions);
            this.groupBox1.Location = new System.Drawing.Point(13, 13);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(216, 188);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Transaction Filters";
            // 
            // chkFilterIncompleteOutTransactions
            // 
            this.chkFilterIncompleteOutTransactions.AutoSize = true;
            this.chkFilterIncompleteOutTransactions.Location = new System.Drawing.Point(7, 56);
            this.chkFilterIncompleteOutTransactions.Name = "chkFilterIncompleteOutTransactions";
            this.chkFilterIncompleteOutTransactions.Size = new System.Drawing.Size(193, 17);
            this.chkFilterIncompleteOutTransactions.TabIndex = 7;
            this.chkFilterIncompleteOutTransactions.Text = "Hide Incomplete OUT Transactions";
            this.chkFilterIncompleteOutTransactions.UseVisualStyleBackColor = true;
            // 
            // chkFilterIncompleteInTransactions
            // 
            this.chkFilterIncompleteInTransactions.AutoSize = true;
            this.chkFilterIncompleteInTransactions.Location = new System.Drawing.Point(7, 118);
            this.chkFilterIncompleteInTransactions.Name = "chkFilterIncompleteInTransactions";
            this.chkFilterIncompleteInTransactions.Size = new System.Drawing.Size(181, 17);
            this.chkFilterIncompleteInTransactions.TabIndex = 6;
            this.chkFilterIncompleteInTransactions.Text = "Hide Incomplete IN Transactions";
            this.chkFilterIncompleteInTransactions.UseVisualStyleBackColor = true;
            // 
            // chkFilterSplitTransactions
            // 
            this.chkFilterSplitTransactions.AutoSize = true;
            this.chkFilterSplitTransactions.Location = new System.Drawing.Point(7, 162);
            this.chkFilterSplitTransactions.Name = "chkFilterSplitTransactions";
            this.chkFilterSplitTransactions.Size = new System.Drawing.Size(145, 17);
            this.chkFilterSplitTransactions.TabIndex = 5;
            this.chkFilterSplitTransactions.Text = "Hide SPLIT Transactions";
            this.chkFilterSplitTransactions.UseVisualStyleBackColor = true;
            // 
            // chkFilterNakedOutTransactions
            // 
            this.chkFilterNakedOutTransactions.AutoSize = true;
            this.chkFilterNakedOutTransactions.Location = new System.Drawing.Point(7, 38);
            this.chkFilterNakedOutTransactions.Name = "chkFilterNakedOutTransactions";
            this.chkFilterNakedOutTransactions.Size = new System.Drawing.Size(175, 17);
            this.chkFilterNakedOutTransactions.TabIndex = 4;
            this.chkFilterNakedOutTransactions.Text = "Hide NAKed OUT Transactions";
            this.chkFilterNakedOutTransactions.UseVisualStyleBackColor = true;
            // 
            // chkFilterPingTransactions
            // 
            this.chkFilterPingTransactions.AutoSize = true;
            this.chkFilterPingTransactions.Location = new System.Drawing.Point(7, 143);
            this.chkFilterPingTransactions.Name = "chkFilterPingTransactions";
            this.chkFilterPingTransactions.Size = new System.Drawing.Size(141, 17);
            this.chkFilterPingTransactions.TabIndex = 3;
            this.chkFilterPingTransactions.Text = "Hide PING Transactions";
            this.chkFilterPingTransactions.UseVisualStyleBackColor = true;
            // 
            // chkFilterNakedInTransactions
            // 
            this.chkFilterNakedInTransactions.AutoSize = true;
            this.chkFilterNakedInTransactions.Location = new System.Drawing.Point(7, 99);
            this.chkFilterNakedInTransactions.Name = "chkFilterNakedInTransactions";
            this.chkFilterNakedInTransactions.Size = new System.Drawing.Size(163, 17);
            this.chkFilterNakedInTransactions.TabIndex = 2;
            this.chkFilterNakedInTransactions.Text = "Hide NAKed IN Transactions";
            this.chkFilterNakedInTransactions.UseVisualStyleBackColor = true;
            // 
            // chkFilterTopLevelInTransactions
            // 
            this.chkFilterTopLevelInTransactions.AutoSize = true;
            this.chkFilterTopLevelInTransactions.Location = new System.Drawing.Point(7, 80);
            this.chkFilterTopLevelInTransactions.Name = "chkFilterTopLevelInTransactions";
            this.chkFilterTopLevelInTransactions.Size = new System.Drawing.Size(173, 17);
            this.chkFilterTopLevelInTransactions.TabIndex = 1;
            this.chkFilterTopLevelInTransactions.Text = "Hide Top-level IN Transactions";
            this.chkFilterTopLevelInTransactions.UseVisualStyleBackColor = true;
            // 
            // chkFilterTopLevelOutTransactions
            // 
            this.chkFilterTopLevelOutTransactions.AutoSize = true;
            this.chkFilterTopLevelOutTransactions.Location = new System.Drawing.Point(7, 20);
            this.chkFilterTopLevelOutTransactions.Name = "chkFilterTopLevelOutTransactions";
            this.chkFilterTopLevelOutTransactions.Size = new System.Drawing.Size(185, 17);
            this.chkFilterTopLevelOutTransactions.TabIndex = 0;
            this.chkFilterTopLevelOutTransactions.Text = "Hide Top-level OUT Transactions";
            this.chkFilterTopLevelOutTransactions.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.chkFilterKeepAlives);
            this.groupBox2.Controls.Add(this.chkFilterDeviceResets);
            this.groupBox2.Controls.Add(this.chkFilterChirps);
            this.groupBox2.Controls.Add(this.chkFilterConnectDisconnect);
            this.groupBox2.Location = new System.Drawing.Point(235, 112);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(227, 89);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Bus Event Filters";
            // 
            // chkFilterKeepAlives
            // 
            this.chkFilterKeepAlives.AutoSize = true;
            this.chkFilterKeepAlives.Location = new System.Drawing.Point(7, 69);
            this.chkFilterKeepAlives.Name = "chkFilterKeepAlives";
            this.chkFilterKeepAlives.Size = new System.Drawing.Size(140, 17);
            this.chkFilterKeepAlives.TabIndex = 3;
            this.chkFilterKeepAlives.Text = "Hide Keep-alive Strobes";
            this.chkFilterKeepAlives.UseVisualStyleBackColor = true;
            // 
            // chkFilterDeviceResets
            // 
            this.chkFilterDeviceResets.AutoSize = true;
            this.chkFilterDeviceResets.Location = new System.Drawing.Point(7, 51);
            this.chkFilterDeviceResets.Name = "chkFilterDeviceResets";
            this.chkFilterDeviceResets.Size = new System.Drawing.Size(152, 17);
            this.chkFilterDeviceResets.TabIndex = 2;
            this.chkFilterDeviceResets.Text = "Hide Device Reset Events";
            this.chkFilterDeviceResets.UseVisualStyleBackColor = true;
            // 
            // chkFilterChirps
            // 
            this.chkFilterChirps.AutoSize = true;
            this.chkFilterChirps.Location = new System.Drawing.Point(7, 34);
            this.chkFilterChirps.Name = "chkFilterChirps";
            this.chkFilterChirps.Size = new System.Drawing.Size(175, 17);
            this.chkFilterChirps.TabIndex = 1;
            this.chkFilterChirps.Text = "Hide Host/Device Chirp Events";
            this.chkFilterChirps.UseVisualStyleBackColor = true;
            // 
            // chkFilterConnectDisconnect
            // 
            this.chkFilterConnectDisconnect.AutoSize = true;
            this.chkFilterConnectDisconnect.Location = new System.Drawing.Point(7, 17);
            this.chkFilterConnectDisconnect.Name = "chkFilterConnectDisconnect";
            this.chkFilterConnectDisconnect.Size = new System.Drawing.Size(208, 17);
            this.chkFilterConnectDisconnect.TabIndex = 0;
            this.chkFilterConnectDisconnect.Text = "Hide Connect/Disconnect/Idle Events";
            this.chkFilterConnectDisconnect.UseVisualStyleBackColor = true;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.chkFilterIncompleteDeviceRequests);
            this.groupBox3.Controls.Add(this.chkFilterVendorSpecificDeviceRequests);
            this.groupBox3.Controls.Add(this.chkFilterClassSpecificDeviceRequests);
            this.groupBox3.Controls.Add(this.chkFilterDeviceRequests);
            this.groupBox3.Location = new System.Drawing.Point(237, 13);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(225, 97);
            this.groupBox3.TabIndex = 2;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Device Request Filters";
            // 
            // chkFilterIncompleteDeviceRequests
            // 
            this.chkFilterIncompleteDeviceRequests.AutoSize = true;
            this.chkFilterIncompleteDeviceRequests.Location = new System.Drawing.Point(7, 74);
            this.chkFilterIncompleteDeviceRequests.Name = "chkFilterIncompleteDeviceRequests";
            this.chkFilterIncompleteDeviceRequests.Size = new System.Drawing.Size(188, 17);
            this.chkFilterIncompleteDeviceRequests.TabIndex = 3;
            this.chkFilterIncompleteDeviceRequests.Text = "Hide Incomplete Device Requests";
            this.chkFilterIncompleteDeviceRequests.UseVisualStyleBackColor = true;
            // 
            // chkFilterVendorSpecificDeviceRequests
            // 
            this.chkFilterVendorSpecificDeviceRequests.AutoSize = true;
            this.chkFilterVendorSpecificDeviceRequests.Location = new System.Drawing.Point(7, 56);
            this.chkFilterVendorSpecificDeviceRequests.Name = "chkFilterVendorSpecificDeviceRequests";
            this.chkFilterVendorSpecificDeviceRequests.Size = new System.Drawing.Size(211, 17);
            this.chkFilterVendorSpecificDeviceRequests.TabIndex = 2;
            this.chkFilterVendorSpecificDeviceRequests.Text = "Hide Vendor-Specific Device Requests";
            this.chkFilterVendorSpecificDeviceRequests.UseVisualStyleBackColor = true;
            // 
            // chkFilterClassSpecificDeviceRequests
            // 
            this.chkFilterClassSpecificDeviceRequests.AutoSize = true;
            this.chkFilterClassSpecificDeviceRequests.Location = new System.Drawing.Point(7, 38);
            this.chkFilterClassSpecificDeviceRequests.Name = "chkFilterClassSpecificDeviceRequests";
            this.chkFilterClassSpecificDeviceRequests.Size = new System.Drawing.Size(202, 17);
            this.chkFilterClassSpecificDeviceRequests.TabIndex = 1;
            this.chkFilterClassSpecificDeviceRequests.Text = "Hide Class-Specific Device Requests";
            this.chkFilterClassSpecificDeviceRequests.UseVisualStyleBackColor = true;
            // 
            // chkFilterDeviceRequests
            // 
            this.chkFilterDeviceRequests.AutoSize = true;
            this.chkFilterDeviceRequests.Location = new System.Drawing.Point(7, 20);
            this.chkFilterDeviceRequests.Name = "chkFilterDeviceRequests";
            this.chkFilterDeviceRequests.Size = new System.Drawing.Size(146, 17);
            this.chkFilterDeviceRequests.TabIndex = 0;
            this.chkFilterDeviceRequests.Text = "Hide all Device Requests";
            this.chkFilterDeviceRequests.UseVisualStyleBackColor = true;
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.chkFilterInvalidPackets);
            this.groupBox4.Controls.Add(this.chkFilterSofPackets);
            this.groupBox4.Location = new System.Drawing.Point(13, 207);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(216, 83);
            this.groupBox4.TabIndex = 3;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Packet Filters";
            // 
            // chkFilterInvalidPackets
            // 
            this.chkFilterInvalidPackets.AutoSize = true;
            this.chkFilterInvalidPackets.Location = new System.Drawing.Point(7, 38);
            this.chkFilterInvalidPackets.Name = "chkFilterInvalidPackets";
            this.chkFilterInvalidPackets.Size = new System.Drawing.Size(124, 17);
            this.chkFilterInvalidPackets.TabIndex = 1;
            this.chkFilterInvalidPackets.Text = "Hide Invalid Packets";
            this.chkFilterInvalidPackets.UseVisualStyleBackColor = true;
            // 
            // chkFilterSofPackets
            // 
            this.chkFilterSofPackets.AutoSize = true;
            this.chkFilterSofPackets.Location = new System.Drawing.Point(7, 20);
            this.chkFilterSofPackets.Name = "chkFilterSofPackets";
            this.chkFilterSofPackets.Size = new System.Drawing.Size(159, 17);
            this.chkFilterSofPackets.TabIndex = 0;
            this.chkFilterSofPackets.Text = "Hide Start of Frame Packets";
            this.chkFilterSofPackets.UseVisualStyleBackColor = true;
            // 
            // btnOk
            // 
            this.btnOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnOk.Location = new System.Drawing.Point(271, 387);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 4;
            this.btnOk.Text = "Ok";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(352, 387);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnDeactivateAllProtocolFilters
            // 
            this.btnDeactivateAllProtocolFilters.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnDeactivateAllProtocolFilters.Location = new System.Drawing.Point(28, 387);
            this.btnDeactivateAllProtocolFilters.Name = "btnDeactivateAllProtocolFilters";
            this.btnDeactivateAllProtocolFilters.Size = new System.Drawing.Size(185, 23);
            this.btnDeactivateAllProtocolFilters.TabIndex = 6;
            this.btnDeactivateAllProtocolFilters.Text = "Deactivate all Protocol Filters";
            this.btnDeactivateAllProtocolFilters.UseVisualStyleBackColor = true;
            this.btnDeactivateAllProtocolFilters.Click += new System.EventHandler(this.btnDeactivateAllProtocolFilters_Click);
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.label2);
            this.groupBox5.Controls.Add(this.txtEndpointFilter);
            this.groupBox5.Controls.Add(this.label1);
            this.groupBox5.Controls.Add(this.txtDeviceIdFilter);
            this.groupBox5.Location = new System.Drawing.Point(237, 296);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(227, 72);
            this.groupBox5.TabIndex = 7;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Hide traffic to/from devices with";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(7, 48);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(54, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Endpoints";
            // 
            // txtEndpointFilter
            // 
            this.txtEndpointFilter.Location = new System.Drawing.Point(72, 42);
            this.txtEndpointFilter.Name = "txtEndpointFilter";
            this.txtEndpointFilter.Size = new System.Drawing.Size(139, 20);
            this.txtEndpointFilter.TabIndex = 2;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(7, 26);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(60, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Device IDs";
            // 
            // txtDeviceIdFilter
            // 
            this.txtDeviceIdFilter.Location = new System.Drawing.Point(72, 20);
            this.txtDeviceIdFilter.Name = "txtDeviceIdFilter";
            this.txtDeviceIdFilter.Size = new System.Drawing.Size(139, 20);
            this.txtDeviceIdFilter.TabIndex = 0;
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add(this.chkFilterSrpEvents);
            this.groupBox6.Controls.Add(this.chkFilterHnpEvents);
            this.groupBox6.Controls.Add(this.chkFilterVbusEvents);
            this.groupBox6.Location = new System.Drawing.Point(237, 207);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size(225, 83);
            this.groupBox6.TabIndex = 8;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = "OTG Filters";
            // 
            // chkFilterSrpEvents
            // 
            this.chkFilterSrpEvents.AutoSize = true;
            this.chkFilterSrpEvents.Location = new System.Drawing.Point(7, 56);
            this.chkFilterSrpEvents.Name = "chkFilterSrpEvents";
            this.chkFilterSrpEvents.Size = new System.Drawing.Size(109, 17);
            this.chkFilterSrpEvents.TabIndex = 2;
            this.chkFilterSrpEvents.Text = "Hide SRP Events";
            this.chkFilterSrpEvents.UseVisualStyleBackColor = true;
            // 
            // chkFilterHnpEvents
            // 
            this.chkFilterHnpEvents.AutoSize = true;
            this.chkFilterHnpEvents.Location = new System.Drawing.Point(7, 38);
            this.chkFilterHnpEvents.Name = "chkFilterHnpEvents";
            this.chkFilterHnpEvents.Size = new System.Drawing.Size(110, 17);
            this.chkFilterHnpEvents.TabIndex = 1;
            this.chkFilterHnpEvents.Text = "Hide HNP Events";
            this.chkFilterHnpEvents.UseVisualStyleBackColor = true;
            // 
            // chkFilterVbusEvents
            // 
            this.chkFilterVbusEvents.AutoSize = true;
            this.chkFilterVbusEvents.Location = new System.Drawing.Point(7, 20);
            this.chkFilterVbusEvents.Name = "chkFilterVbusEvents";
            this.chkFilterVbusEvents.Size = new System.Drawing.Size(112, 17);
            this.chkFilterVbusEvents.TabIndex = 0;
            this.chkFilterVbusEvents.Text = "Hide VBus Events";
            this.chkFilterVbusEvents.UseVisualStyleBackColor = true;
            // 
            // NodeFilterForm
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(474, 423);
            this.Controls.Add(this.groupBox6);
            this.Controls.Add(this.groupBox5);
            this.Controls.Add(this.btnDeactivateAllProtocolFilters);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NodeFilterForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Filter Protocol Items";
            this.Load += new System.EventHandler(this.NodeFilterForm_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.groupBox6.ResumeLayout(false);
            this.groupBox6.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}

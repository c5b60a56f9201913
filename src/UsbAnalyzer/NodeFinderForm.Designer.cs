namespace BRIVIREN.UsbAnalyzer
{
    partial class NodeFinderForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            virtualTreeNodeFinder = new VirtualTreeEx();
            colItem = new Infralution.Controls.VirtualTree.Column();
            colCount = new Infralution.Controls.VirtualTree.Column();
            colCurrent = new Infralution.Controls.VirtualTree.Column();
            cellEditorCurrentTextBox = new Infralution.Controls.VirtualTree.CellEditor();
            textBox = new System.Windows.Forms.TextBox();
            colPrevious = new Infralution.Controls.VirtualTree.Column();
            cellEditorPrevLink = new Infralution.Controls.VirtualTree.CellEditor();
            linkLabel1 = new System.Windows.Forms.LinkLabel();
            colNext = new Infralution.Controls.VirtualTree.Column();
            cellEditorNextLink = new Infralution.Controls.VirtualTree.CellEditor();
            linkLabel2 = new System.Windows.Forms.LinkLabel();
            timer1 = new System.Windows.Forms.Timer(components);
            ((System.ComponentModel.ISupportInitialize)virtualTreeNodeFinder).BeginInit();
            SuspendLayout();
            // 
            // virtualTreeNodeFinder
            // 
            virtualTreeNodeFinder.AllowDrop = false;
            virtualTreeNodeFinder.AllowIndividualRowResize = false;
            virtualTreeNodeFinder.AllowMultiSelect = false;
            virtualTreeNodeFinder.AllowRowResize = false;
            virtualTreeNodeFinder.AllowUserPinnedColumns = false;
            virtualTreeNodeFinder.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom
                | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            virtualTreeNodeFinder.BorderStyle = System.Windows.Forms.BorderStyle.None;
            virtualTreeNodeFinder.Columns.Add(colItem);
            virtualTreeNodeFinder.Columns.Add(colCount);
            virtualTreeNodeFinder.Columns.Add(colCurrent);
            virtualTreeNodeFinder.Columns.Add(colPrevious);
            virtualTreeNodeFinder.Columns.Add(colNext);
            virtualTreeNodeFinder.Editors.Add(cellEditorCurrentTextBox);
            virtualTreeNodeFinder.Editors.Add(cellEditorPrevLink);
            virtualTreeNodeFinder.Editors.Add(cellEditorNextLink);
            virtualTreeNodeFinder.HeaderStyle.BorderStyle = System.Windows.Forms.Border3DStyle.RaisedInner;
            virtualTreeNodeFinder.HeaderStyle.BorderWidth = 2;
            virtualTreeNodeFinder.Location = new System.Drawing.Point(0, 0);
            virtualTreeNodeFinder.Name = "virtualTreeNodeFinder";
            // One row binding per tree object type, in the order the tree resolves them
            string[] boundTypeNames = new string[]
            {
                "StatAckPackets",
                "StatBusEvents",
                "StatClassSpecificDeviceRequests",
                "StatClearFeatureDeviceRequests",
                "StatData0Packets",
                "StatData1Packets",
                "StatData2Packets",
                "StatDataPackets",
                "StatDeviceChirps",
                "StatDeviceConnections",
                "StatDeviceDisconnections",
                "StatDeviceRequests",
                "StatDeviceResets",
                "StatGetConfigurationDeviceRequests",
                "StatGetDescriptorDeviceRequests",
                "StatGetStatusDeviceRequests",
                "StatHandshakePackets",
                "StatHostChirps",
                "StatInPackets",
                "StatInTransactions",
                "StatMDataPackets",
                "StatNakPackets",
                "StatNyetPackets",
                "StatOutPackets",
                "StatOutTransactions",
                "StatPingPackets",
                "StatPingTransactions",
                "StatSetAddressDeviceRequests",
                "StatSetConfigurationDeviceRequests",
                "StatSetDescriptorDeviceRequests",
                "StatSetFeatureDeviceRequests",
                "StatSetInterfaceDeviceRequests",
                "StatSetupPackets",
                "StatSetupTransactions",
                "StatSofPackets",
                "StatHsIdles",
                "StatStallPackets",
                "StatSynchFrameDeviceRequests",
                "StatTokenPackets",
                "StatTransactions",
                "StatUnknownDeviceRequests",
                "StatVendorSpecificDeviceRequests",
                "NodeFinderRootNode",
                "StatSplitPackets",
                "StatSplitTransactions",
                "StatInvalidPackets",
                "StatPrePackets",
                "StatSe0s",
                "StatKeepAlives",
                "StatGetInterfaceDeviceRequests",
                "StatOtgEvents",
                "StatOtgSrpEvents",
                "StatOtgVBusChanges",
                "StatOtgHnpEvents",
                "StatStreamMarkers",
                "StatCaptureStarted",
                "StatCapturePaused",
                "StatCaptureResumed",
                "StatCaptureStopped"
            };
            foreach (string boundTypeName in boundTypeNames)
            {
                virtualTreeNodeFinder.RowBindings.Add(CreateRowBinding(boundTypeName));
            }
            virtualTreeNodeFinder.ShowRootRow = false;
            virtualTreeNodeFinder.Size = new System.Drawing.Size(669, 303);
            virtualTreeNodeFinder.StyleTemplate = Infralution.Controls.VirtualTree.StyleTemplate.WindowsXP;
            virtualTreeNodeFinder.TabIndex = 0;
            virtualTreeNodeFinder.GetCellData += new Infralution.Controls.VirtualTree.GetCellDataHandler(virtualTreeNodeFinder_GetCellData);
            virtualTreeNodeFinder.SelectionChanged += new System.EventHandler(virtualTreeNodeFinder_SelectionChanged);
            virtualTreeNodeFinder.GetRowData += new Infralution.Controls.VirtualTree.GetRowDataHandler(virtualTreeNodeFinder_GetRowData);
            // 
            // colItem
            // 
            colItem.Caption = "Item";
            colItem.CellStyle.BorderSide = System.Windows.Forms.Border3DSide.Right | System.Windows.Forms.Border3DSide.Bottom;
            colItem.CellStyle.BorderStyle = System.Windows.Forms.Border3DStyle.Flat;
            colItem.CellStyle.BorderWidth = 1;
            colItem.DataField = "Item";
            colItem.MinWidth = 200;
            colItem.Movable = false;
            colItem.Name = "colItem";
            colItem.Sortable = false;
            colItem.ToolTip = "Displays type of protocol item";
            colItem.Width = 200;
            // 
            // colCount
            // 
            colCount.Caption = "Count";
            colCount.CellStyle.BorderSide = System.Windows.Forms.Border3DSide.Right | System.Windows.Forms.Border3DSide.Bottom;
            colCount.CellStyle.BorderStyle = System.Windows.Forms.Border3DStyle.Flat;
            colCount.CellStyle.BorderWidth = 1;
            colCount.CellStyle.HorzAlignment = System.Drawing.StringAlignment.Far;
            colCount.DataField = "Count";
            colCount.MinWidth = 60;
            colCount.Movable = false;
            colCount.Name = "colCount";
            colCount.Sortable = false;
            colCount.ToolTip = "Displays the number of protocol items";
            colCount.Width = 60;
            // 
            // colCurrent
            // 
            colCurrent.Caption = "Current";
            colCurrent.CellEditor = cellEditorCurrentTextBox;
            colCurrent.CellStyle.BorderSide = System.Windows.Forms.Border3DSide.Right | System.Windows.Forms.Border3DSide.Bottom;
            colCurrent.CellStyle.BorderStyle = System.Windows.Forms.Border3DStyle.Flat;
            colCurrent.CellStyle.BorderWidth = 1;
            colCurrent.CellStyle.HorzAlignment = System.Drawing.StringAlignment.Far;
            colCurrent.DataField = "Current";
            colCurrent.MinWidth = 60;
            colCurrent.Movable = false;
            colCurrent.Name = "colCurrent";
            colCurrent.Sortable = false;
            colCurrent.ToolTip = "Allows navigation to an arbitrary protocol item";
            colCurrent.Width = 60;
            // 
            // cellEditorCurrentTextBox
            // 
            cellEditorCurrentTextBox.Control = textBox;
            cellEditorCurrentTextBox.GetControlValue += new Infralution.Controls.VirtualTree.CellEditorGetValueHandler(cellEditorCurrentTextBox_GetControlValue);
            cellEditorCurrentTextBox.SetControlValue += new Infralution.Controls.VirtualTree.CellEditorSetValueHandler(cellEditorCurrentTextBox_SetControlValue);
            cellEditorCurrentTextBox.InitializeControl += new Infralution.Controls.VirtualTree.CellEditorInitializeHandler(cellEditorCurrentTextBox_InitializeControl);
            // 
            // textBox
            // 
            textBox.Location = new System.Drawing.Point(0, 0);
            textBox.Name = "textBox";
            textBox.Size = new System.Drawing.Size(195, 20);
            textBox.TabIndex = 0;
            textBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            textBox.Visible = false;
            // 
            // colPrevious
            // 
            colPrevious.Caption = "Previous";
            colPrevious.CellEditor = cellEditorPrevLink;
            colPrevious.CellStyle.BorderSide = System.Windows.Forms.Border3DSide.Right | System.Windows.Forms.Border3DSide.Bottom;
            colPrevious.CellStyle.BorderStyle = System.Windows.Forms.Border3DStyle.Flat;
            colPrevious.CellStyle.BorderWidth = 1;
            colPrevious.CellStyle.Padding = new System.Windows.Forms.Padding(1);
            colPrevious.MinWidth = 100;
            colPrevious.DataField = "Previous";
            colPrevious.Movable = false;
            colPrevious.Name = "colPrevious";
            colPrevious.Sortable = false;
            colPrevious.ToolTip = "Navigates to the previous protocol item";
            // 
            // cellEditorPrevLink
            // 
            cellEditorPrevLink.Control = linkLabel1;
            cellEditorPrevLink.DisplayMode = Infralution.Controls.VirtualTree.CellEditorDisplayMode.Always;
            cellEditorPrevLink.UseCellPadding = true;
            cellEditorPrevLink.UsesLeftRightKeys = false;
            cellEditorPrevLink.UsesUpDownKeys = false;
            cellEditorPrevLink.InitializeControl += new Infralution.Controls.VirtualTree.CellEditorInitializeHandler(cellEditorPrevLink_InitializeControl);
            // 
            // linkLabel1
            // 
            linkLabel1.Location = new System.Drawing.Point(0, 0);
            linkLabel1.Name = "linkLabel1";
            linkLabel1.Size = new System.Drawing.Size(100, 23);
            linkLabel1.TabIndex = 0;
            linkLabel1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            linkLabel1.Visible = false;
            // 
            // colNext
            // 
            colNext.Caption = "Next";
            colNext.CellEditor = cellEditorNextLink;
            colNext.CellStyle.BorderSide = System.Windows.Forms.Border3DSide.Right | System.Windows.Forms.Border3DSide.Bottom;
            colNext.CellStyle.BorderStyle = System.Windows.Forms.Border3DStyle.Flat;
            colNext.CellStyle.BorderWidth = 1;
            colNext.CellStyle.Padding = new System.Windows.Forms.Padding(1);
            colNext.DataField = "Next";
            colNext.MinWidth = 80;
            colNext.Movable = false;
            colNext.Name = "colNext";
            colNext.Sortable = false;
            colNext.ToolTip = "Navigates to the next protocol item";
            colNext.Width = 80;
            // 
            // cellEditorNextLink
            // 
            cellEditorNextLink.Control = linkLabel2;
            cellEditorNextLink.DisplayMode = Infralution.Controls.VirtualTree.CellEditorDisplayMode.Always;
            cellEditorNextLink.UseCellPadding = true;
            cellEditorNextLink.UsesLeftRightKeys = false;
            cellEditorNextLink.UsesUpDownKeys = false;
            cellEditorNextLink.InitializeControl += new Infralution.Controls.VirtualTree.CellEditorInitializeHandler(cellEditorNextLink_InitializeControl);
            // 
            // linkLabel2
            // 
            linkLabel2.Location = new System.Drawing.Point(0, 0);
            linkLabel2.Name = "linkLabel2";
            linkLabel2.Size = new System.Drawing.Size(100, 23);
            linkLabel2.TabIndex = 0;
            linkLabel2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            linkLabel2.Visible = false;
            // 
            // timer1
            // 
            timer1.Enabled = true;
            timer1.Interval = 1000;
            timer1.Tick += new System.EventHandler(timer1_Tick);
            // 
            // NodeFinderForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            AutoScroll = true;
            ClientSize = new System.Drawing.Size(668, 303);
            ControlBox = false;
            Controls.Add(virtualTreeNodeFinder);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "NodeFinderForm";
            Text = "NodeFinderForm";
            Load += new System.EventHandler(NodeFinderForm_Load);
            ((System.ComponentModel.ISupportInitialize)virtualTreeNodeFinder).EndInit();
            ResumeLayout(false);
        }

        /// <summary>
        /// Creates a row binding for a tree object type that maps the
        /// Item, Count, Current, Previous and Next fields to their columns.
        /// </summary>
        /// <param name="boundTypeName">Type name without namespace</param>
        /// <returns>The configured row binding</returns>
        private Infralution.Controls.VirtualTree.ObjectRowBinding CreateRowBinding(string boundTypeName)
        {
            Infralution.Controls.VirtualTree.ObjectRowBinding rowBinding = new Infralution.Controls.VirtualTree.ObjectRowBinding();
            Infralution.Controls.VirtualTree.Column[] columns = new Infralution.Controls.VirtualTree.Column[]
            {
                colItem, colCount, colCurrent, colPrevious, colNext
            };
            string[] fields = new string[] { "Item", "Count", "Current", "Previous", "Next" };
            for (int index = 0; index < columns.Length; index++)
            {
                Infralution.Controls.VirtualTree.ObjectCellBinding cellBinding = new Infralution.Controls.VirtualTree.ObjectCellBinding();
                cellBinding.Column = columns[index];
                cellBinding.Field = fields[index];
                rowBinding.CellBindings.Add(cellBinding);
            }
            rowBinding.ChildProperty = "ChildStatNodes";
            rowBinding.Name = "rowBinding" + boundTypeName;
            rowBinding.TypeName = "BRIVIREN.UsbAnalyzer." + boundTypeName;
            return rowBinding;
        }

        #endregion

        private VirtualTreeEx virtualTreeNodeFinder;
        private Infralution.Controls.VirtualTree.Column colItem;
        private Infralution.Controls.VirtualTree.Column colCount;
        private Infralution.Controls.VirtualTree.Column colCurrent;
        private Infralution.Controls.VirtualTree.Column colPrevious;
        private Infralution.Controls.VirtualTree.Column colNext;
        private System.Windows.Forms.Timer timer1;
        private Infralution.Controls.VirtualTree.CellEditor cellEditorCurrentTextBox;
        private System.Windows.Forms.TextBox textBox;
        private Infralution.Controls.VirtualTree.CellEditor cellEditorPrevLink;
        private System.Windows.Forms.LinkLabel linkLabel1;
        private Infralution.Controls.VirtualTree.CellEditor cellEditorNextLink;
        private System.Windows.Forms.LinkLabel linkLabel2;
    }
}

using System;
using System.Windows.Forms;

namespace BRIVIREN.UsbAnalyzer
{

    public partial class NodeFinderForm : Form 
    {
        #region " INPUTS "
        /// <summary>
        /// The root is created with the form and kept through Stop and Start, so restarting reuses
        /// the same instance.
        /// </summary>
        private NodeFinderRootNode m_nodeFinderRootNode = new NodeFinderRootNode();
        #endregion
        /// <summary>
        /// This stays null until the user selects a NodeFinderTreeObject row. After that it keeps
        /// the last such row even when another kind of item is selected.
        /// </summary>
        private NodeFinderTreeObject m_selectedNodeFinderTreeObject;
    
        #region " CONSTRUCTORS / DESTRUCTORS "
 
            /// <summary>New empty instance</summary> 
            public NodeFinderForm() 
            {
                InitializeComponent();
            }
        /// <summary>
        /// New instance of this form. 
        /// </summary>
        /// <param name="parentControl"></param>
        public NodeFinderForm(Control parentControl) : this()
        {
            // Themed headers need one more pixel of header height
            if (virtualTreeNodeFinder.UseThemedHeaders)
            {
                // Themed headers need one extra pixel of height. This adds it once, after the
                // designer has set the base height.
                virtualTreeNodeFinder.HeaderHeight = virtualTreeNodeFinder.HeaderHeight + 1;
            }
                // Set the parent control and make this form fill it. 
            TopLevel = false;
            // TopLevel must be false before Parent is set, because Windows Forms refuses to add a
            // top-level form to another control.
            Parent = parentControl;
            Dock = DockStyle.Fill;
            Show();

                // Make sure we are at the front of the panel  
            BringToFront();

        }
        #endregion
        #region " PUBLIC METHODS "

        /// <summary>
        /// Ensure the form is started. 
        /// </summary>
        public void Start() 
        { 
            // The root is started before it becomes the data source, so the tree's first read sees
            // a started root.
            m_nodeFinderRootNode.Start(); 
            virtualTreeNodeFinder.DataSource = m_nodeFinderRootNode; 
        }

        /// <summary>
        /// Ensure the form is stopped. 
        /// </summary>
        public void Stop() 
        {
            // The tree is detached before the root is stopped, so it does not read rows from a
            // root that has already stopped.
            virtualTreeNodeFinder.DataSource = null ; 
            m_nodeFinderRootNode.Stop(); 
        }
        #endregion

        #region " FORM HANDLERS NOT INVOLVING VIRTUAL TREE "

        private void NodeFinderForm_Load(object sender, EventArgs e)
        {
            // The tree is bound on load even if Start has not been called yet. Start binds the
            // same root again later.
            virtualTreeNodeFinder.DataSource = m_nodeFinderRootNode;
        }

        #endregion

        #region " EVENT HANDLERS FOR VIRTUAL TREE CONTROLS "
        /// <summary>
        /// Stop the timer while the Current text field is on edit.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnEditCurrentEnter(object sender, EventArgs e)
        {
            // The timer refreshes every row once a second. Stopping it here keeps that refresh
            // from redrawing the row while the user is typing a number.
            timer1.Stop();
        }

        /// <summary>
        /// Resume the timer when control exits edit of the Current text field.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnEditCurrentLeave(object sender, EventArgs e)
        {
            // Leave is the only place the timer restarts after an edit. If Leave is not raised,
            // the rows stop refreshing.
            timer1.Start();
        }

        /// <summary>
        /// The rows of the virtual tree are updated in this handler.  
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timer1_Tick(object sender, EventArgs e)
        {
            // With a 1000 ms interval, the counts shown in the tree lag the capture by up to one
            // second.
            virtualTreeNodeFinder.UpdateRows();
        }

        /// <summary>
        /// Virtual tree selection changes are handled in this handler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void virtualTreeNodeFinder_SelectionChanged(object sender, EventArgs e)
        {
            Infralution.Controls.VirtualTree.VirtualTree virtualTree = (Infralution.Controls.VirtualTree.VirtualTree)sender;
            // Only NodeFinderTreeObject rows can navigate, so other items leave the remembered
            // selection unchanged.
            if (virtualTree.SelectedItem is NodeFinderTreeObject)
            {
                m_selectedNodeFinderTreeObject = (NodeFinderTreeObject)virtualTree.SelectedItem;
                m_selectedNodeFinderTreeObject.SelectCurrentTreeNode();
                // Only the selected row is redrawn, so its Current, Previous and Next cells show
                // the new position without waiting for the timer.
                virtualTreeNodeFinder.UpdateRowData(virtualTree.SelectedRow);
            }
        }

        /// <summary>
        /// This handler gets the contents of the Current text box edit control.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cellEditorCurrentTextBox_GetControlValue(object sender, Infralution.Controls.VirtualTree.CellEditorGetValueEventArgs e)
        {
            TextBox textBox = e.Control as TextBox;
            // Commas are removed so a value that was shown with the N0 group separators can be
            // parsed again after an edit.
            string strNewValue = textBox.Text.Replace(",", "");
                // Clip the current value we read back from the TextBox if it
                // exceeds 10 characters.  This prevents the long.TryParse that
                // follows from overflowing.
            long newValue;
            // Empty or non-numeric text restores the Current text and does not move the node.
            if (!long.TryParse(strNewValue.Length > 10 ? strNewValue.Substring(0,10) : strNewValue, out newValue))
            {
                textBox.Text = m_selectedNodeFinderTreeObject.Current;
                return;
            }
            // The entry is clipped twice before it reaches SetCurrentIndex. Cutting to 10
            // characters keeps the parse in range, because 9,999,999,999 fits a long. This clamp
            // then caps it at int.MaxValue. For example, "12,345,678,901" loses its commas, is cut
            // to 1234567890 and passes the clamp unchanged. "9999999999" becomes 2147483647.
            // Negative input is passed through as is.
            int current = newValue > int.MaxValue ? int.MaxValue : (int)newValue;
            int currentClipped = m_selectedNodeFinderTreeObject.SetCurrentIndex(current);
            // The box shows the index SetCurrentIndex settled on, not the typed number, so an
            // out-of-range entry is shown already corrected.
            textBox.Text = String.Format("{0:N0}",currentClipped);
        }

        /// <summary>
        /// This handler sets the contents of the Current text box edit control.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cellEditorCurrentTextBox_SetControlValue(object sender, Infralution.Controls.VirtualTree.CellEditorSetValueEventArgs e)
        {
            TextBox textBox = e.Control as TextBox;
            textBox.Text = m_selectedNodeFinderTreeObject.Current;
        }



        /// <summary>
        /// This handler moves to the previous item in the Virtual Tree.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPrevLinkClick(object sender, MouseEventArgs e)
        {
            // Clicking before any row has been selected does nothing.
            if (m_selectedNodeFinderTreeObject != null)
            {
                m_selectedNodeFinderTreeObject.SelectPreviousTreeNode();
                virtualTreeNodeFinder.UpdateRowData(virtualTreeNodeFinder.SelectedRow);
            }
        }

        /// <summary>
        /// This handler moves to the next item in the Virtual Tree.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnNextLinkClick(object sender, MouseEventArgs e)
        {
            if (m_selectedNodeFinderTreeObject != null)
            {
                m_selectedNodeFinderTreeObject.SelectNextTreeNode();
                // UpdateRowData is only called while the tree has a selected row.
                if (virtualTreeNodeFinder.SelectedRow != null)
                {
                    virtualTreeNodeFinder.UpdateRowData(virtualTreeNodeFinder.SelectedRow);
                }
            }
        }

        /// <summary>
        /// Add handlers when the Current text box is initialized. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cellEditorCurrentTextBox_InitializeControl(object sender, Infralution.Controls.VirtualTree.CellEditorInitializeEventArgs e)
        {
            // The same editor control is reused for many cells. Handlers are attached only when a
            // new control is created, so an Enter or Leave is not handled twice.
            if (e.NewControl)
            {
                e.Control.Enter += new System.EventHandler(OnEditCurrentEnter);
                e.Control.Leave += new System.EventHandler(OnEditCurrentLeave);
            }
        }

        /// <summary>
        /// Add a handler when the Previous link is initialized. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cellEditorPrevLink_InitializeControl(object sender, Infralution.Controls.VirtualTree.CellEditorInitializeEventArgs e)
        {
            if (e.NewControl)
            {
                // The step runs on mouse press rather than on a completed link click.
                e.Control.MouseDown += new System.Windows.Forms.MouseEventHandler(OnPrevLinkClick);
            }
        }

        /// <summary>
        /// Add a handler when the Next link is initialized. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cellEditorNextLink_InitializeControl(object sender, Infralution.Controls.VirtualTree.CellEditorInitializeEventArgs e)
        {
            if (e.NewControl)
            {
                e.Control.MouseDown += new System.Windows.Forms.MouseEventHandler(OnNextLinkClick);
            }
        }


        /// <summary>
        /// Here each row of the virtual tree gets its row data.
        /// We also set the row data icon here. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void virtualTreeNodeFinder_GetRowData(object sender, Infralution.Controls.VirtualTree.GetRowDataEventArgs e)
        {
            // Every check below runs; none is an else-if. When an item matches more than one type
            // test, the last assignment wins. An item that matches none keeps the tree's default
            // icon.
            if (e.Row.Item is StatDataPackets)
            {
                e.RowData.Icon = BRIVIREN.UsbAnalyzer.Properties.Resources.DataPackets;
            }
            if (e.Row.Item is StatData0Packets 
                || e.Row.Item is StatData1Packets 
                || e.Row.Item is StatData2Packets 
                || e.Row.Item is StatMDataPackets)
            {
                e.RowData.Icon = BRIVIREN.UsbAnalyzer.Properties.Resources.DataPackets;
            }
            if (e.Row.Item is StatTokenPackets
                || e.Row.Item is StatInPackets
                || e.Row.Item is StatOutPackets
                || e.Row.Item is StatSetupPackets)
            {
                e.RowData.Icon = BRIVIREN.UsbAnalyzer.Properties.Resources.TokenPacket;
            }
            if (e.Row.Item is StatPingPackets)
            {
                e.RowData.Icon = BRIVIREN.UsbAnalyzer.Properties.Resources.PingPacket;
            }
            if (e.Row.Item is StatSofPackets)
            {
                e.RowData.Icon = BRIVIREN.UsbAnalyzer.Properties.Resources.SofPacket;
            }
            if (e.Row.Item is StatSplitPackets)
            {
                e.RowData.Icon = BRIVIREN.UsbAnalyzer.Properties.Resources.SplitPacket;
            }
            if (e.Row.Item is StatPrePackets)
            {
                e.RowData.Icon = BRIVIREN.UsbAnalyzer.Properties.Resources.PrePacket;
            }

            if (e.Row.Item is StatBusEvents)
            {
                e.RowData.Icon = BRIVIREN.UsbAnalyzer.Properties.Resources.BusEvents;
            }
            if (e.Row.Item is StatDeviceConnections)
            {
                e.RowData.Icon = BRIVIREN.UsbAnalyzer.Properties.Resources.DeviceConnections;
            }
            if (e.Row.Item is StatDeviceDisconnections)
            {
                e.RowData.Icon = BRIVIREN.UsbAnalyzer.Properties.Resources.DeviceDisconnections;
            }
            if (e.Row.Item is StatDeviceChirps)
            {
                e.RowData.Icon = BRIVIREN.UsbAnalyzer.Properties.Resources.DeviceChirp;
            }
            if (e.Row.Item is StatHostChirps)
            {
                e.RowData.Icon = BRIVIREN.UsbAnalyzer.Properties.Resources.HostChirp;
            }
            if (e.Row.Item is StatKeepAlives
                || e.Row.Item is StatDeviceResets)
            {
                e.RowData.Icon = BRIVIREN.UsbAnalyzer.Properties.Resources.Se0;
            }

            if (e.Row.Item is StatHandshakePackets)
            {
                e.RowData.Icon = BRIVIREN.UsbAnalyzer.Properties.Resources.HandshakePackets;
            }
            if (e.Row.Item is StatAckPackets)
            {
                e.RowData.Icon = BRIVIREN.UsbAnalyzer.Properties.Resources.AckPackets;
            }
            if (e.Row.Item is StatNakPackets
                || e.Row.Item is StatNyetPackets
                || e.Row.Item is StatStallPackets)
            {
                e.RowData.Icon = BRIVIREN.UsbAnalyzer.Properties.Resources.NakNyetStallPackets;
            }
            if (e.Row.Item is StatTransactions)
            {
                e.RowData.Icon = BRIVIREN.UsbAnalyzer.Properties.Resources.Transactions;
            }
            if (e.Row.Item is StatInTransactions)
            {
                e.RowData.Icon = BRIVIREN.UsbAnalyzer.Properties.Resources.InTransaction;
            }
            if (e.Row.Item is StatOutTransactions)
            {
                e.RowData.Icon = BRIVIREN.UsbAnalyzer.Properties.Resources.OutTransaction;
            }
            if (e.Row.Item is StatPingTransactions)
            {
                e.RowData.Icon = BRIVIREN.UsbAnalyzer.Properties.Resources.PingTransactionAck;
            }
            if (e.Row.Item is StatSetupTransactions)
            {
                e.RowData.Icon = BRIVIREN.UsbAnalyzer.Properties.Resources.SetupTransaction;
            }
            if (e.Row.Item is StatSplitTransactions)
            {
                e.RowData.Icon = BRIVIREN.UsbAnalyzer.Properties.Resources.SplitTransactions;
            }
            if (e.Row.Item is StatDeviceRequests)
            {
                e.RowData.Icon = BRIVIREN.UsbAnalyzer.Properties.Resources.DeviceRequests;
            }
            if (e.Row.Item is StatClassSpecificDeviceRequests
                || e.Row.Item is StatVendorSpecificDeviceRequests
                || e.Row.Item is StatUnknownDeviceRequests)
            {
                e.RowData.Icon = BRIVIREN.UsbAnalyzer.Properties.Resources.DeviceRequestUnknown;
            }
            if (e.Row.Item is StatGetStatusDeviceRequests
                || e.Row.Item is StatGetDescriptorDeviceRequests 
                || e.Row.Item is StatGetConfigurationDeviceRequests
                || e.Row.Item is StatGetInterfaceDeviceRequests
                || e.Row.Item is StatGetDescriptorDeviceRequests)
            {
                e.RowData.Icon = BRIVIREN.UsbAnalyzer.Properties.Resources.DeviceRequestIn;
            }
            if (e.Row.Item is StatClearFeatureDeviceRequests 
                || e.Row.Item is StatSetFeatureDeviceRequests 
                || e.Row.Item is StatSetFeatureDeviceRequests
                || e.Row.Item is StatSetDescriptorDeviceRequests
                || e.Row.Item is StatSetConfigurationDeviceRequests
                || e.Row.Item is StatSetInterfaceDeviceRequests
                || e.Row.Item is StatSynchFrameDeviceRequests
                || e.Row.Item is StatSetAddressDeviceRequests)
            {
                e.RowData.Icon = BRIVIREN.UsbAnalyzer.Properties.Resources.DeviceRequestOut;
            }

            if (e.Row.Item is StatInvalidPackets)
            {
                e.RowData.Icon = BRIVIREN.UsbAnalyzer.Properties.Resources.InvalidPackets;
            }
            if (e.Row.Item is StatOtgEvents)
            {
                e.RowData.Icon = BRIVIREN.UsbAnalyzer.Properties.Resources.Otg;
            }
            if (e.Row.Item is StatOtgSrpEvents)
            {
                e.RowData.Icon = BRIVIREN.UsbAnalyzer.Properties.Resources.OtgSrp;
            }
            if (e.Row.Item is StatOtgVBusChanges)
            {
                e.RowData.Icon = BRIVIREN.UsbAnalyzer.Properties.Resources.OtgVBus;
            }
            if (e.Row.Item is StatOtgHnpEvents)
            {
                e.RowData.Icon = BRIVIREN.UsbAnalyzer.Properties.Resources.OtgHnp;
            }

            if (e.Row.Item is StatStreamMarkers)
            {
                e.RowData.Icon = BRIVIREN.UsbAnalyzer.Properties.Resources.StartStopIcon;
            }
            if (e.Row.Item is StatCaptureStarted)
            {
                e.RowData.Icon = BRIVIREN.UsbAnalyzer.Properties.Resources.StartIcon;
            }
            if (e.Row.Item is StatCapturePaused)
            {
                e.RowData.Icon = BRIVIREN.UsbAnalyzer.Properties.Resources.PauseIcon;
            }
            if (e.Row.Item is StatCaptureResumed)
            {
                e.RowData.Icon = BRIVIREN.UsbAnalyzer.Properties.Resources.ResumeIcon;
            }
            if (e.Row.Item is StatCaptureStopped)
            {
                e.RowData.Icon = BRIVIREN.UsbAnalyzer.Properties.Resources.StopIcon;
            }
        }

        /// <summary>
        /// Here we get the tree items for the virtual tree nodes.  This
        /// requires mapping the columns of the virtual tree to the fields of
        /// the tree. This mapping is implemented by ObjectCellBinding.   
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void virtualTreeNodeFinder_GetCellData(object sender, Infralution.Controls.VirtualTree.GetCellDataEventArgs e)
        {
            // Cell values come from the row binding whose TypeName matches the item's type. That
            // binding reads the field mapped to this column, one of Item, Count, Current, Previous
            // or Next.
            Infralution.Controls.VirtualTree.RowBinding rb = virtualTreeNodeFinder.GetRowBinding(e.Row);
            rb.GetCellData(e.Row, e.Column, e.CellData);
        }

        #endregion

    }
}

/*
 * Hosts the message view tree inside a parent control and keeps its selection in step with the
 * main tree. A MessageViewRootNode is bound as the tree's data source between Start and Stop, and
 * the rows are refreshed every second. Two flags break the selection loop:
 * SelectProtocolViewItemNode sets m_bSkipMainTreeNodeSelection so the SelectionChanged it causes
 * is not passed back to the main tree. A user selection sets m_bSkipProtocolNodeSelection so that
 * a SelectProtocolViewItemNode call made during it returns early. A context menu switches between
 * absolute and relative timestamps and sets or clears the shared time reference, refreshing all
 * three trees registered in ApplicationState.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Infralution.Controls.VirtualTree;
using System.Threading;
using CyUSB;
using BRIVIREN.UsbAnalyzer;

namespace BRIVIREN.UsbAnalyzer
{
	/// <summary>
	/// Summary for protocol view form.
	/// </summary>
	public class MessageViewForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Set just before this form selects a row itself; virtualTree1_SelectionChanged reads it
		/// to skip the main-tree update and then clears it.
		/// </summary>
		private bool m_bSkipMainTreeNodeSelection;
		/// <summary>
		/// Set while a user selection is being passed to the main tree; a
		/// SelectProtocolViewItemNode call in that window returns early and clears it.
		/// </summary>
		private bool m_bSkipProtocolNodeSelection;
		private System.ComponentModel.IContainer components;
		private Infralution.Controls.VirtualTree.VirtualTree virtualTree1;
		private Infralution.Controls.VirtualTree.ObjectRowBinding rowBindingMessageViewItem;
		private System.Windows.Forms.Timer tmrRefreshTree;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
		private System.Windows.Forms.ContextMenuStrip headerContextMenu;
		private System.Windows.Forms.ToolStripMenuItem bestFitMenuItem;
		private System.Windows.Forms.ToolStripMenuItem bestFitAllMenuItem;
		private System.Windows.Forms.ToolStripMenuItem autoFitMenuItem;
		private System.Windows.Forms.ToolStripMenuItem absoluteTimestampsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem relativeTimestampsToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem setTimeReferenceToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem clearTimeReferenceToolStripMenuItem;
		private System.Windows.Forms.Timer tmrUpdateMenus;
		private MessageViewRootNode	m_messageViewRootNode = new MessageViewRootNode();

		/// <summary>
		/// CODINGNOTE: Setting the Parent to a control on another form causes the
		/// following problems with the control when the user starts using the mouse:
		/// 
		/// 1. The left mouse button acts as a right mouse button.  The only way to avoid this problem
		///		is to not set the Parent.  I'm not sure why the control behaves differently
		///		for a parent window on the same app that for a parent on another app.
		///		
		/// 2. The mouse wheel doesn't scroll the window.  I've tried to fix this by implementing
		///		the OnMouseWheel() function.  This actually causes the window to scroll
		///		to the bottom and not scroll any further.  I don't understand what's happening here.
		///		Something keeps scrolling the window to the bottom.
		/// 
		/// </summary>
		public MessageViewForm(Control parentControl)
		{
			InitializeComponent();

			// Registers this tree so the timestamp and time reference handlers can refresh it
			// through ApplicationState.
			ApplicationState.MessageViewTreeControl = virtualTree1;

			this.TopLevel = false;
			this.Parent = parentControl;
			this.Dock = DockStyle.Fill;
			Show();
			this.BringToFront();
		}

		public void								Start()
		{
			// The root node is started before it is bound, so the tree first reads it already
			// running; Stop reverses the order and detaches the tree before stopping the node.
			m_messageViewRootNode.Start();
			virtualTree1.DataSource = m_messageViewRootNode;
		}

		public void								Stop()
		{
			virtualTree1.DataSource = null;
			m_messageViewRootNode.Stop();
		}

		/// <summary>
		/// Selects the row of the given protocol node and scrolls it into the middle of the view.
		/// </summary>
		/// <param name="i32ProtocolNodeIndex"></param>
		public void SelectProtocolViewItemNode(int i32ProtocolNodeIndex)
		{
			// Skip this method if the node was selected by the user in this window.
			//
			if (m_bSkipProtocolNodeSelection)
			{
				m_bSkipProtocolNodeSelection = false;
				return;
			}

			m_bSkipMainTreeNodeSelection = true;

			// Refreshes first so a row added since the last one-second refresh can be found by
			// index.
			virtualTree1.UpdateRows();

			// A one-element path addresses a direct child of the hidden root row.
			int[] aiIndexPath = {i32ProtocolNodeIndex};

			virtualTree1.SuspendLayout();
			Row rowProtocolViewItemNode = virtualTree1.FindRowByIndex(aiIndexPath);
			virtualTree1.SelectedItem = rowProtocolViewItemNode.Item;
			// An item that was selected already raises no SelectionChanged to clear the flag.
			m_bSkipMainTreeNodeSelection = false;

			Row rowSelected = virtualTree1.SelectedRow;
			if (rowSelected != null)
			{
				// With RowIndex 100 and 30 visible rows the top row becomes 85, which centers the
				// selection; near the start the value is raised to FirstRowIndex.
				int iScrollIndex = rowSelected.RowIndex - virtualTree1.NumVisibleRows/2;
				if (iScrollIndex < virtualTree1.FirstRowIndex)
				{
					iScrollIndex = virtualTree1.FirstRowIndex;
				}
				virtualTree1.TopRowIndex = iScrollIndex;
			}
			virtualTree1.ResumeLayout();
		}

		private void tmrRefreshTree_Tick(object sender, EventArgs e)
		{
			// Runs every 1000 ms so rows added to the root node appear without any other trigger.
			virtualTree1.UpdateRows();
		}

		/// <summary>
		/// Lets other code refresh this view at once instead of waiting for the timer.
		/// </summary>
		public void		UpdateRows()
		{
			virtualTree1.UpdateRows();
		}

		private void virtualTree1_SelectionChanged(object sender, EventArgs e)
		{
			// When this form made the selection itself, the main tree is left alone; in either
			// case the flag is cleared for the next change.
			if (m_bSkipMainTreeNodeSelection == false)
			{
				VirtualTree virtualTree = (VirtualTree)sender;
				if (virtualTree.SelectedItem is MessageViewItem)
				{
					// Set before the call so that a SelectProtocolViewItemNode call made from it
					// does not reselect and rescroll this tree.
					m_bSkipProtocolNodeSelection = true;
					MessageViewItem messageViewItem = (MessageViewItem)virtualTree.SelectedItem;
					messageViewItem.SelectMainTreeNodeWithSameTimestamp();
					// Cleared here too, for a main tree node that was selected already.
					m_bSkipProtocolNodeSelection = false;
				}
			}
			m_bSkipMainTreeNodeSelection = false;
		}

		private void UseRelativeTimestamps()
		{
			// Updates both the live flag and the saved settings so the mode persists, then
			// refreshes all three views so the existing rows redraw in the new mode.
			ApplicationState.RelativeTimestamps = true;
			ApplicationState.AppSettings.RelativeTimestamps = true;
			ApplicationState.AppSettings.Save();
			ApplicationState.MainTreeControl.UpdateRows();
			ApplicationState.MarkersViewTreeControl.UpdateRows();
			ApplicationState.MessageViewTreeControl.UpdateRows();
		}

		private void UseAbsoluteTimestamps()
		{
			// Same steps as UseRelativeTimestamps with the flag set to false.
			ApplicationState.RelativeTimestamps = false;
			ApplicationState.AppSettings.RelativeTimestamps = false;
			ApplicationState.AppSettings.Save();
			ApplicationState.MainTreeControl.UpdateRows();
			ApplicationState.MarkersViewTreeControl.UpdateRows();
			ApplicationState.MessageViewTreeControl.UpdateRows();
		}

		private void absoluteTimestampsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			UseAbsoluteTimestamps();
		}

		private void relativeTimestampsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			UseRelativeTimestamps();
		}

		private void setTimeReferenceToolStripMenuItem_Click(object sender, EventArgs e)
		{
			MessageViewItem messageViewItem = (MessageViewItem)virtualTree1.SelectedItem;
			if (messageViewItem != null)
			{
				// The selected item's raw timestamp becomes the shared reference, and all three
				// views are refreshed to redraw against it.
				ApplicationState.TimeReference = messageViewItem.GetRawTimestamp();
				ApplicationState.MainTreeControl.UpdateRows();
				ApplicationState.MarkersViewTreeControl.UpdateRows();
				ApplicationState.MessageViewTreeControl.UpdateRows();
			}
		}

		private void clearTimeReferenceToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Zero stands for no time reference; tmrUpdateMenus_Tick disables Clear Time Reference
			// while it holds.
			ApplicationState.TimeReference = 0;
			ApplicationState.MainTreeControl.UpdateRows();
			ApplicationState.MarkersViewTreeControl.UpdateRows();
			ApplicationState.MessageViewTreeControl.UpdateRows();
		}

		private void tmrUpdateMenus_Tick(object sender, EventArgs e)
		{
			// Every 250 ms the menu is synced with the shared state: the two timestamp items are
			// checked opposite each other, Set Time Reference is enabled only for a selected item
			// whose timestamp is not already the reference, and Clear only while a reference is
			// set.
			absoluteTimestampsToolStripMenuItem.Checked = !ApplicationState.RelativeTimestamps;
			relativeTimestampsToolStripMenuItem.Checked = ApplicationState.RelativeTimestamps;

			MessageViewItem messageViewItem = (MessageViewItem)virtualTree1.SelectedItem;
			setTimeReferenceToolStripMenuItem.Enabled = 
					(messageViewItem != null) && 
					(messageViewItem.GetRawTimestamp() != ApplicationState.TimeReference);

			clearTimeReferenceToolStripMenuItem.Enabled = !(ApplicationState.TimeReference == 0);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Disposing the container also disposes the two timers and both context menus created
			// with it.
			if( disposing )
			{
				if( components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            Infralution.Controls.VirtualTree.Column column30 = new Infralution.Controls.VirtualTree.Column();
            Infralution.Controls.VirtualTree.Column column31 = new Infralution.Controls.VirtualTree.Column();
            Infralution.Controls.VirtualTree.Column column32 = new Infralution.Controls.VirtualTree.Column();
            Infralution.Controls.VirtualTree.Column column33 = new Infralution.Controls.VirtualTree.Column();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MessageViewForm));
            Infralution.Controls.VirtualTree.ObjectCellBinding objectCellBinding8 = new Infralution.Controls.VirtualTree.ObjectCellBinding();
            Infralution.Controls.VirtualTree.ObjectCellBinding objectCellBinding9 = new Infralution.Controls.VirtualTree.ObjectCellBinding();
            Infralution.Controls.VirtualTree.ObjectCellBinding objectCellBinding10 = new Infralution.Controls.VirtualTree.ObjectCellBinding();
            Infralution.Controls.VirtualTree.ObjectCellBinding objectCellBinding11 = new Infralution.Controls.VirtualTree.ObjectCellBinding();
            this.virtualTree1 = new Infralution.Controls.VirtualTree.VirtualTree();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.absoluteTimestampsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.relativeTimestampsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.setTimeReferenceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.clearTimeReferenceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.headerContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.bestFitMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.bestFitAllMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.autoFitMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.rowBindingMessageViewItem = new Infralution.Controls.VirtualTree.ObjectRowBinding();
            this.tmrRefreshTree = new System.Windows.Forms.Timer(this.components);
            this.tmrUpdateMenus = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.virtualTree1)).BeginInit();
            this.contextMenuStrip1.SuspendLayout();
            this.headerContextMenu.SuspendLayout();
            this.SuspendLayout();
            column30.Caption = "Time (min.sec:ms:us:ns)";
            column30.CellStyle.BorderSide = System.Windows.Forms.Border3DSide.Right | System.Windows.Forms.Border3DSide.Bottom;
            column30.CellStyle.BorderStyle = System.Windows.Forms.Border3DStyle.Flat;
            column30.CellStyle.BorderWidth = 1;
            column30.DataField = "Timestamp";
            column30.Movable = false;
            column30.Name = "colTimestamp";
            column30.Sortable = false;
            column30.Width = 135;
            column31.Caption = "Item";
            column31.CellStyle.BorderSide = System.Windows.Forms.Border3DSide.Right | System.Windows.Forms.Border3DSide.Bottom;
            column31.CellStyle.BorderStyle = System.Windows.Forms.Border3DStyle.Flat;
            column31.CellStyle.BorderWidth = 1;
            column31.CellStyle.HorzAlignment = System.Drawing.StringAlignment.Center;
            column31.DataField = "Item";
            column31.Movable = false;
            column31.Name = "colItem";
            column31.Sortable = false;
            column31.Width = 50;
            column32.Caption = "Data";
            column32.CellStyle.BorderSide = System.Windows.Forms.Border3DSide.Right | System.Windows.Forms.Border3DSide.Bottom;
            column32.CellStyle.BorderStyle = System.Windows.Forms.Border3DStyle.Flat;
            column32.CellStyle.BorderWidth = 1;
            column32.CellStyle.HorzAlignment = System.Drawing.StringAlignment.Center;
            column32.DataField = "Data";
            column32.Movable = false;
            column32.Name = "colData";
            column32.Sortable = false;
            column32.Width = 50;
            column33.Caption = "Decoded Information";
            column33.CellStyle.BorderSide = System.Windows.Forms.Border3DSide.Right | System.Windows.Forms.Border3DSide.Bottom;
            column33.CellStyle.BorderStyle = System.Windows.Forms.Border3DStyle.Flat;
            column33.CellStyle.BorderWidth = 1;
            column33.DataField = "DecodedInformation";
            column33.Movable = false;
            column33.Name = "colDecodedInformation";
            column33.Sortable = false;
            column33.Width = 270;
            // 
            // virtualTree1
            // 
            this.virtualTree1.AllowDrop = false;
            this.virtualTree1.AllowIndividualRowResize = false;
            this.virtualTree1.AllowMultiSelect = false;
            this.virtualTree1.AllowRowResize = false;
            this.virtualTree1.AllowUserPinnedColumns = false;
            this.virtualTree1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.virtualTree1.Columns.Add(column30);
            this.virtualTree1.Columns.Add(column31);
            this.virtualTree1.Columns.Add(column32);
            this.virtualTree1.Columns.Add(column33);
            this.virtualTree1.ContextMenuStrip = this.contextMenuStrip1;
            this.virtualTree1.Dock = DockStyle.Fill;
            this.virtualTree1.HeaderContextMenu = this.headerContextMenu;
            this.virtualTree1.HeaderStyle.BorderSide = System.Windows.Forms.Border3DSide.Right | System.Windows.Forms.Border3DSide.Bottom;
            this.virtualTree1.HeaderStyle.BorderStyle = System.Windows.Forms.Border3DStyle.Adjust;
            this.virtualTree1.HeaderStyle.BorderWidth = 2;
            this.virtualTree1.Location = new System.Drawing.Point(0, 0);
            this.virtualTree1.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.virtualTree1.Name = "virtualTree1";
            this.virtualTree1.RowBindings.Add(this.rowBindingMessageViewItem);
            this.virtualTree1.ShowRootRow = false;
            this.virtualTree1.Size = new System.Drawing.Size(524, 273);
            this.virtualTree1.StyleTemplate = Infralution.Controls.VirtualTree.StyleTemplate.WindowsXP;
            this.virtualTree1.TabIndex = 0;
            this.virtualTree1.UseThemedHeaders = false;
            this.virtualTree1.SelectionChanged += new System.EventHandler(this.virtualTree1_SelectionChanged);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.absoluteTimestampsToolStripMenuItem,
            this.relativeTimestampsToolStripMenuItem,
            this.toolStripSeparator1,
            this.setTimeReferenceToolStripMenuItem,
            this.clearTimeReferenceToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(189, 98);
            // 
            // absoluteTimestampsToolStripMenuItem
            // 
            this.absoluteTimestampsToolStripMenuItem.Checked = true;
            this.absoluteTimestampsToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.absoluteTimestampsToolStripMenuItem.Name = "absoluteTimestampsToolStripMenuItem";
            this.absoluteTimestampsToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
            this.absoluteTimestampsToolStripMenuItem.Text = "&Absolute Timestamps";
            this.absoluteTimestampsToolStripMenuItem.Click += new System.EventHandler(this.absoluteTimestampsToolStripMenuItem_Click);
            // 
            // relativeTimestampsToolStripMenuItem
            // 
            this.relativeTimestampsToolStripMenuItem.Name = "relativeTimestampsToolStripMenuItem";
            this.relativeTimestampsToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
            this.relativeTimestampsToolStripMenuItem.Text = "&Relative Timestamps";
            this.relativeTimestampsToolStripMenuItem.Click += new System.EventHandler(this.relativeTimestampsToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(185, 6);
            // 
            // setTimeReferenceToolStripMenuItem
            // 
            this.setTimeReferenceToolStripMenuItem.Image = global::BRIVIREN.UsbAnalyzer.Properties.Resources.SetTimeReference;
            this.setTimeReferenceToolStripMenuItem.Name = "setTimeReferenceToolStripMenuItem";
            this.setTimeReferenceToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
            this.setTimeReferenceToolStripMenuItem.Text = "&Set Time Reference";
            this.setTimeReferenceToolStripMenuItem.Click += new System.EventHandler(this.setTimeReferenceToolStripMenuItem_Click);
            // 
            // clearTimeReferenceToolStripMenuItem
            // 
            this.clearTimeReferenceToolStripMenuItem.Image = global::BRIVIREN.UsbAnalyzer.Properties.Resources.ClearTimeReference;
            this.clearTimeReferenceToolStripMenuItem.Name = "clearTimeReferenceToolStripMenuItem";
            this.clearTimeReferenceToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
            this.clearTimeReferenceToolStripMenuItem.Text = "&Clear Time Reference";
            this.clearTimeReferenceToolStripMenuItem.Click += new System.EventHandler(this.clearTimeReferenceToolStripMenuItem_Click);
            // 
            // headerContextMenu
            // 
            this.headerContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.bestFitMenuItem,
            this.bestFitAllMenuItem,
            this.autoFitMenuItem});
            this.headerContextMenu.Name = "headerContextMenu";
            this.headerContextMenu.Size = new System.Drawing.Size(176, 70);
            // 
            // bestFitMenuItem
            // 
            this.bestFitMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("bestFitMenuItem.Image")));
            this.bestFitMenuItem.Name = "bestFitMenuItem";
            this.bestFitMenuItem.Size = new System.Drawing.Size(175, 22);
            this.bestFitMenuItem.Tag = "bestFitMenuItem";
            this.bestFitMenuItem.Text = "Best Fit";
            // 
            // bestFitAllMenuItem
            // 
            this.bestFitAllMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("bestFitAllMenuItem.Image")));
            this.bestFitAllMenuItem.Name = "bestFitAllMenuItem";
            this.bestFitAllMenuItem.Size = new System.Drawing.Size(175, 22);
            this.bestFitAllMenuItem.Tag = "bestFitAllMenuItem";
            this.bestFitAllMenuItem.Text = "Best Fit All";
            // 
            // autoFitMenuItem
            // 
            this.autoFitMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("autoFitMenuItem.Image")));
            this.autoFitMenuItem.Name = "autoFitMenuItem";
            this.autoFitMenuItem.Size = new System.Drawing.Size(175, 22);
            this.autoFitMenuItem.Tag = "autoFitMenuItem";
            this.autoFitMenuItem.Text = "Auto Fit (No Scroll)";
            // 
            // rowBindingMessageViewItem
            // 
            objectCellBinding8.Column = column30;
            objectCellBinding8.Field = "Timestamp";
            objectCellBinding9.Column = column31;
            objectCellBinding9.Field = "Item";
            objectCellBinding10.Column = column32;
            objectCellBinding10.Field = "Data";
            objectCellBinding11.Column = column33;
            objectCellBinding11.Field = "DecodedInformation";
            this.rowBindingMessageViewItem.CellBindings.Add(objectCellBinding8);
            this.rowBindingMessageViewItem.CellBindings.Add(objectCellBinding9);
            this.rowBindingMessageViewItem.CellBindings.Add(objectCellBinding10);
            this.rowBindingMessageViewItem.CellBindings.Add(objectCellBinding11);
            this.rowBindingMessageViewItem.Name = "rowBindingMessageViewItem";
            this.rowBindingMessageViewItem.TypeName = "BRIVIREN.UsbAnalyzer.MessageViewItem";
            // 
            // tmrRefreshTree
            // 
            this.tmrRefreshTree.Enabled = true;
            this.tmrRefreshTree.Interval = 1000;
            this.tmrRefreshTree.Tick += new System.EventHandler(this.tmrRefreshTree_Tick);
            // 
            // tmrUpdateMenus
            // 
            this.tmrUpdateMenus.Enabled = true;
            this.tmrUpdateMenus.Interval = 250;
            this.tmrUpdateMenus.Tick += new System.EventHandler(this.tmrUpdateMenus_Tick);
            // 
            // MessageViewForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(524, 273);
            this.Controls.Add(this.virtualTree1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "MessageViewForm";
            this.Text = "ProtocolViewForm";
            ((System.ComponentModel.ISupportInitialize)(this.virtualTree1)).EndInit();
            this.contextMenuStrip1.ResumeLayout(false);
            this.headerContextMenu.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

	}
}

/*
 * Shows search results in an embedded child form that fills a given parent control, with one row
 * per SearchResultsItem across five bound columns: item, match count, current match, and Previous
 * and Next links. The list m_alSearchResults is the tree's data source, and a one-second timer
 * refreshes the tree so that adding, removing or clearing results shows up.
 * m_selectedSearchResultsItem is the result that navigation acts on. It is set by the first add
 * and by row selection, and it is reset when a single result is cleared. Link presses and edits to
 * the Current cell call that item's navigation methods and then refresh the row data. A second
 * timer enables the row context menu only while a row is selected.
 */
namespace BRIVIREN.UsbAnalyzer
{
	using System;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;

	public class SearchResultsForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Owns both timers and both context menus, which are created with it in
		/// InitializeComponent and disposed with it in Dispose.
		/// </summary>
		private System.ComponentModel.IContainer components;

		public SearchResultsForm(Control parentControl)
		{
			InitializeComponent();
			// The tree reads this same list, so Add and Remove change its rows once it is
			// refreshed.
			this.virtualTreeSearchResults.DataSource = m_alSearchResults;

			// With themed headers the designer's 15-pixel header height becomes 16.
			if(this.virtualTreeSearchResults.UseThemedHeaders)
			{
				this.virtualTreeSearchResults.HeaderHeight += 1;
			}

			// TopLevel must be false before Parent is set, since Windows Forms does not allow a
			// top-level form to be added to another control.
			this.TopLevel = false;
			// Docked to fill parentControl and shown at once, so the form is usable as soon as the
			// constructor returns.
			this.Parent = parentControl;
			this.Dock = DockStyle.Fill;
			Show();
			this.BringToFront();
		}

		/// <summary>
		/// Row order in the tree follows this list, and element 0 becomes the navigation target
		/// after a single result is cleared.
		/// </summary>
		private System.Collections.ArrayList m_alSearchResults = new System.Collections.ArrayList();
		/// <summary>
		/// Null until a result is added, and again after the last remaining result is removed
		/// through "Clear this search result".
		/// </summary>
		private SearchResultsItem m_selectedSearchResultsItem;
		private Infralution.Controls.VirtualTree.ObjectRowBinding rowBindingSearchResultsItem;
		private System.Windows.Forms.TextBox textBox;
		private Infralution.Controls.VirtualTree.CellEditor cellEditorCurrentTextBox;
		private Infralution.Controls.VirtualTree.CellEditor cellEditorPrevLink;
		private System.Windows.Forms.LinkLabel linkLabel1;
		private Infralution.Controls.VirtualTree.CellEditor cellEditorNextLink;
		private System.Windows.Forms.LinkLabel linkLabel2;
		/// <summary>
		/// Enabled from start-up with a 1000 ms interval, and paused only while the Current box has
		/// focus.
		/// </summary>
		private System.Windows.Forms.Timer tmrRefresh;
		private VirtualTreeEx virtualTreeSearchResults;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
		private System.Windows.Forms.ToolStripMenuItem clearThisSearchResultToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem clearAllSearchResultsToolStripMenuItem;
		private System.Windows.Forms.ContextMenuStrip headerContextMenu;
		private System.Windows.Forms.ToolStripMenuItem bestFitMenuItem;
		private System.Windows.Forms.ToolStripMenuItem bestFitAllMenuItem;
		private System.Windows.Forms.ToolStripMenuItem autoFitMenuItem;
		/// <summary>
		/// Enabled from start-up with a 250 ms interval.
		/// </summary>
		private System.Windows.Forms.Timer tmrUpdateContextMenu;

		/// <summary>
		/// The new row appears on the next tmrRefresh tick, so within about one second.
		/// </summary>
		public void AddSearchResults(SearchResultsItem searchResultsItem)
		{
			this.m_alSearchResults.Add(searchResultsItem);
			// The first item added becomes the target for Previous, Next and Current before any
			// row is selected.
			if(this.m_alSearchResults.Count == 1)
			{
				this.m_selectedSearchResultsItem = searchResultsItem;
			}
		}

		/// <summary>
		/// Each item's packet highlighting is cleared before the list is emptied, because
		/// afterwards the form holds no reference to those items.
		/// </summary>
		public void ClearSearchResults()
		{
			foreach(SearchResultsItem sri in this.m_alSearchResults)
			{
				sri.ClearDataPacketHighlightings();
			}
			this.m_alSearchResults.Clear();
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			Infralution.Controls.VirtualTree.Column column1;
			Infralution.Controls.VirtualTree.Column column2;
			Infralution.Controls.VirtualTree.Column column3;
			Infralution.Controls.VirtualTree.Column column4;
			Infralution.Controls.VirtualTree.Column column5;
			Infralution.Controls.VirtualTree.ObjectCellBinding objectCellBinding1 = new Infralution.Controls.VirtualTree.ObjectCellBinding();
			Infralution.Controls.VirtualTree.ObjectCellBinding objectCellBinding2 = new Infralution.Controls.VirtualTree.ObjectCellBinding();
			Infralution.Controls.VirtualTree.ObjectCellBinding objectCellBinding3 = new Infralution.Controls.VirtualTree.ObjectCellBinding();
			Infralution.Controls.VirtualTree.ObjectCellBinding objectCellBinding4 = new Infralution.Controls.VirtualTree.ObjectCellBinding();
			Infralution.Controls.VirtualTree.ObjectCellBinding objectCellBinding5 = new Infralution.Controls.VirtualTree.ObjectCellBinding();
			this.tmrRefresh = new System.Windows.Forms.Timer(this.components);
			this.virtualTreeSearchResults = new BRIVIREN.UsbAnalyzer.VirtualTreeEx();
			this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.clearThisSearchResultToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.clearAllSearchResultsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.headerContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.bestFitMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.bestFitAllMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.autoFitMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.tmrUpdateContextMenu = new System.Windows.Forms.Timer(this.components);
			this.cellEditorCurrentTextBox = new Infralution.Controls.VirtualTree.CellEditor();
			this.textBox = new System.Windows.Forms.TextBox();
			this.cellEditorPrevLink = new Infralution.Controls.VirtualTree.CellEditor();
			this.linkLabel1 = new System.Windows.Forms.LinkLabel();
			this.cellEditorNextLink = new Infralution.Controls.VirtualTree.CellEditor();
			this.linkLabel2 = new System.Windows.Forms.LinkLabel();
			this.rowBindingSearchResultsItem = new Infralution.Controls.VirtualTree.ObjectRowBinding();
			column1 = new Infralution.Controls.VirtualTree.Column();
			column2 = new Infralution.Controls.VirtualTree.Column();
			column3 = new Infralution.Controls.VirtualTree.Column();
			column4 = new Infralution.Controls.VirtualTree.Column();
			column5 = new Infralution.Controls.VirtualTree.Column();
			this.contextMenuStrip1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.virtualTreeSearchResults)).BeginInit();
			this.SuspendLayout();
			// 
			// tmrRefresh
			// 
			this.tmrRefresh.Enabled = true;
			this.tmrRefresh.Interval = 1000;
			this.tmrRefresh.Tick += new System.EventHandler(this.tmrRefresh_Tick);
			// 
			// virtualTreeSearchResults
			// 
			this.virtualTreeSearchResults.AllowMultiSelect = false;
			this.virtualTreeSearchResults.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.virtualTreeSearchResults.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.virtualTreeSearchResults.Columns.Add(column1);
			this.virtualTreeSearchResults.Columns.Add(column2);
			this.virtualTreeSearchResults.Columns.Add(column3);
			this.virtualTreeSearchResults.Columns.Add(column4);
			this.virtualTreeSearchResults.Columns.Add(column5);
			this.virtualTreeSearchResults.ContextMenuStrip = this.contextMenuStrip1;
			this.virtualTreeSearchResults.Editors.Add(this.cellEditorCurrentTextBox);
			this.virtualTreeSearchResults.Editors.Add(this.cellEditorPrevLink);
			this.virtualTreeSearchResults.Editors.Add(this.cellEditorNextLink);
			this.virtualTreeSearchResults.HeaderHeight = 15;
			this.virtualTreeSearchResults.HeaderStyle.BorderSide = System.Windows.Forms.Border3DSide.Right | System.Windows.Forms.Border3DSide.Bottom;
			this.virtualTreeSearchResults.HeaderStyle.BorderStyle = System.Windows.Forms.Border3DStyle.Adjust;
			this.virtualTreeSearchResults.IndentWidth = 0;
			this.virtualTreeSearchResults.Location = new System.Drawing.Point(0, 0);
			this.virtualTreeSearchResults.Name = "virtualTreeSearchResults";
			this.virtualTreeSearchResults.RowBindings.Add(this.rowBindingSearchResultsItem);
			this.virtualTreeSearchResults.ShowRootRow = false;
			this.virtualTreeSearchResults.Size = new System.Drawing.Size(387, 180);
			this.virtualTreeSearchResults.TabIndex = 0;
			this.virtualTreeSearchResults.SelectionChanged += new System.EventHandler(this.virtualTreeSearchResults_SelectionChanged);
			this.virtualTreeSearchResults.Enter += new System.EventHandler(this.virtualTreeSearchResults_Enter);
			// 
			// column1
			// 
			column1.Caption = "Item";
			column1.CellStyle.BorderSide = System.Windows.Forms.Border3DSide.Right | System.Windows.Forms.Border3DSide.Bottom;
			column1.CellStyle.BorderStyle = System.Windows.Forms.Border3DStyle.Flat;
			column1.CellStyle.BorderWidth = 1;
			column1.CellStyle.HorzAlignment = System.Drawing.StringAlignment.Center;
			column1.DataField = "Item";
			column1.Movable = false;
			column1.Name = "colItem";
			column1.Sortable = false;
			column1.ToolTip = "Displays the searched for data";
			column1.Width = 125;
			// 
			// column2
			// 
			column2.Caption = "Matches";
			column2.CellStyle.BorderSide = System.Windows.Forms.Border3DSide.Left | System.Windows.Forms.Border3DSide.Bottom;
			column2.CellStyle.BorderStyle = System.Windows.Forms.Border3DStyle.Flat;
			column2.CellStyle.BorderWidth = 1;
			column2.CellStyle.HorzAlignment = System.Drawing.StringAlignment.Far;
			column2.DataField = "Count";
			column2.Movable = false;
			column2.Name = "colCount";
			column2.Sortable = false;
			column2.ToolTip = "Shows the number of matches found";
			column2.Width = 55;
			// 
			// column3
			// 
			column3.Caption = "Current";
			column3.CellEditor = this.cellEditorCurrentTextBox;
			column3.CellStyle.BorderSide = System.Windows.Forms.Border3DSide.Left | System.Windows.Forms.Border3DSide.Bottom;
			column3.CellStyle.BorderStyle = System.Windows.Forms.Border3DStyle.Flat;
			column3.CellStyle.BorderWidth = 1;
			column3.CellStyle.HorzAlignment = System.Drawing.StringAlignment.Far;
			column3.DataField = "Current";
			column3.Movable = false;
			column3.Name = "colCurrent";
			column3.Sortable = false;
			column3.ToolTip = "Allows navigation to an arbitrary match";
			column3.Width = 50;
			// 
			// cellEditorCurrentTextBox
			// 
			this.cellEditorCurrentTextBox.Control = this.textBox;
			this.cellEditorCurrentTextBox.GetControlValue += new Infralution.Controls.VirtualTree.CellEditorGetValueHandler(this.cellEditorCurrentTextBox_GetControlValue);
			this.cellEditorCurrentTextBox.SetControlValue += new Infralution.Controls.VirtualTree.CellEditorSetValueHandler(this.cellEditorCurrentTextBox_SetControlValue);
			this.cellEditorCurrentTextBox.InitializeControl += new Infralution.Controls.VirtualTree.CellEditorInitializeHandler(this.cellEditorCurrentTextBox_InitializeControl);
			// 
			// textBox
			// 
			this.textBox.Location = new System.Drawing.Point(0, 0);
			this.textBox.Name = "textBox";
			this.textBox.Size = new System.Drawing.Size(195, 20);
			this.textBox.TabIndex = 0;
			this.textBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.textBox.Visible = false;
			// 
			// column4
			// 
			column4.Caption = "Previous";
			column4.CellEditor = this.cellEditorPrevLink;
			column4.CellStyle.BorderSide = System.Windows.Forms.Border3DSide.Right | System.Windows.Forms.Border3DSide.Bottom;
			column4.CellStyle.BorderStyle = System.Windows.Forms.Border3DStyle.Flat;
			column4.CellStyle.BorderWidth = 1;
			column4.CellStyle.Padding = new System.Windows.Forms.Padding(1);
			column4.DataField = "Previous";
			column4.Movable = false;
			column4.Name = "colPrevious";
			column4.Sortable = false;
			column4.ToolTip = "Navigates to the previous match";
			column4.Width = 80;
			// 
			// cellEditorPrevLink
			// 
			this.cellEditorPrevLink.Control = this.linkLabel1;
			this.cellEditorPrevLink.DisplayMode = Infralution.Controls.VirtualTree.CellEditorDisplayMode.Always;
			this.cellEditorPrevLink.UseCellPadding = true;
			this.cellEditorPrevLink.UsesLeftRightKeys = false;
			this.cellEditorPrevLink.UsesUpDownKeys = false;
			this.cellEditorPrevLink.InitializeControl += new Infralution.Controls.VirtualTree.CellEditorInitializeHandler(this.cellEditorPrevLink_InitializeControl);
			// 
			// linkLabel1
			// 
			this.linkLabel1.Location = new System.Drawing.Point(0, 0);
			this.linkLabel1.Name = "linkLabel1";
			this.linkLabel1.Size = new System.Drawing.Size(100, 23);
			this.linkLabel1.TabIndex = 0;
			this.linkLabel1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.linkLabel1.Visible = false;
			// 
			// column5
			// 
			column5.Caption = "Next";
			column5.CellEditor = this.cellEditorNextLink;
			column5.CellStyle.BorderSide = System.Windows.Forms.Border3DSide.Right | System.Windows.Forms.Border3DSide.Bottom;
			column5.CellStyle.BorderStyle = System.Windows.Forms.Border3DStyle.Flat;
			column5.CellStyle.BorderWidth = 1;
			column5.CellStyle.Padding = new System.Windows.Forms.Padding(1);
			column5.DataField = "Next";
			column5.Movable = false;
			column5.Name = "colNext";
			column5.Sortable = false;
			column5.ToolTip = "Navigates to the next match";
			column5.Width = 75;
			// 
			// cellEditorNextLink
			// 
			this.cellEditorNextLink.Control = this.linkLabel2;
			this.cellEditorNextLink.DisplayMode = Infralution.Controls.VirtualTree.CellEditorDisplayMode.Always;
			this.cellEditorNextLink.UseCellPadding = true;
			this.cellEditorNextLink.UsesLeftRightKeys = false;
			this.cellEditorNextLink.UsesUpDownKeys = false;
			this.cellEditorNextLink.InitializeControl += new Infralution.Controls.VirtualTree.CellEditorInitializeHandler(this.cellEditorNextLink_InitializeControl);
			// 
			// linkLabel2
			// 
			this.linkLabel2.Location = new System.Drawing.Point(0, 0);
			this.linkLabel2.Name = "linkLabel2";
			this.linkLabel2.Size = new System.Drawing.Size(100, 23);
			this.linkLabel2.TabIndex = 0;
			this.linkLabel2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.linkLabel2.Visible = false;
			// 
			// contextMenuStrip1
			// 
			this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.clearThisSearchResultToolStripMenuItem,
            this.clearAllSearchResultsToolStripMenuItem});
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.Size = new System.Drawing.Size(196, 48);
			// 
			// clearThisSearchResultToolStripMenuItem
			// 
			this.clearThisSearchResultToolStripMenuItem.Name = "clearThisSearchResultToolStripMenuItem";
			this.clearThisSearchResultToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
			this.clearThisSearchResultToolStripMenuItem.Text = "Clear this search result";
			this.clearThisSearchResultToolStripMenuItem.Click += new System.EventHandler(this.clearThisSearchResultToolStripMenuItem_Click);
			// 
			// clearAllSearchResultsToolStripMenuItem
			// 
			this.clearAllSearchResultsToolStripMenuItem.Name = "clearAllSearchResultsToolStripMenuItem";
			this.clearAllSearchResultsToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
			this.clearAllSearchResultsToolStripMenuItem.Text = "Clear all search results";
			this.clearAllSearchResultsToolStripMenuItem.Click += new System.EventHandler(this.clearAllSearchResultsToolStripMenuItem_Click);
			// 
			// tmrUpdateContextMenu
			// 
			this.tmrUpdateContextMenu.Enabled = true;
			this.tmrUpdateContextMenu.Interval = 250;
			this.tmrUpdateContextMenu.Tick += new System.EventHandler(this.tmrUpdateContextMenu_Tick);
			// 
			// rowBindingSearchResultsItem
			// 
			this.rowBindingSearchResultsItem.CellBindings.Add(objectCellBinding1);
			this.rowBindingSearchResultsItem.CellBindings.Add(objectCellBinding2);
			this.rowBindingSearchResultsItem.CellBindings.Add(objectCellBinding3);
			this.rowBindingSearchResultsItem.CellBindings.Add(objectCellBinding4);
			this.rowBindingSearchResultsItem.CellBindings.Add(objectCellBinding5);
			this.rowBindingSearchResultsItem.Name = "rowBindingSearchResultsItem";
			this.rowBindingSearchResultsItem.TypeName = "BRIVIREN.UsbAnalyzer.SearchResultsItem";
			// 
			// objectCellBinding1
			// 
			objectCellBinding1.Column = column1;
			objectCellBinding1.Field = "Item";
			// 
			// objectCellBinding2
			// 
			objectCellBinding2.Column = column2;
			objectCellBinding2.Field = "Count";
			// 
			// objectCellBinding3
			// 
			objectCellBinding3.Column = column3;
			objectCellBinding3.Field = "Current";
			// 
			// objectCellBinding4
			// 
			objectCellBinding4.Column = column4;
			objectCellBinding4.Field = "Previous";
			// 
			// objectCellBinding5
			// 
			objectCellBinding5.Column = column5;
			objectCellBinding5.Field = "Next";
			// 
			// SearchResultsForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(387, 180);
			this.Controls.Add(this.virtualTreeSearchResults);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "SearchResultsForm";
			this.ShowInTaskbar = false;
			this.Text = "SearchResultsForm";
			this.contextMenuStrip1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.virtualTreeSearchResults)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Rereads the rows from m_alSearchResults, which is how added and removed results reach
		/// the screen.
		/// </summary>
		private void tmrRefresh_Tick(object sender, System.EventArgs e)
		{
			this.virtualTreeSearchResults.UpdateRows();
		}

		private void OnEditCurrentEnter(object sender, System.EventArgs e)
		{
			// The once-a-second row refresh is paused while the Current box has focus, so it does
			// not overwrite the number being typed.
			this.tmrRefresh.Stop();
		}

		/// <summary>
		/// Resumes the one-second refresh once focus leaves the Current box.
		/// </summary>
		private void OnEditCurrentLeave(object sender, System.EventArgs e)
		{
			this.tmrRefresh.Start();
		}

		/// <summary>
		/// Runs on MouseDown, so navigation happens on press. It moves m_selectedSearchResultsItem,
		/// then refreshes row data so Current shows the new position.
		/// </summary>
		private void OnPrevLinkClick(object sender, MouseEventArgs e)
		{
			this.m_selectedSearchResultsItem.SelectPreviousTreeNode();
			this.virtualTreeSearchResults.UpdateRowData();
		}

		private void OnNextLinkClick(object sender, MouseEventArgs e)
		{
			this.m_selectedSearchResultsItem.SelectNextTreeNode();
			this.virtualTreeSearchResults.UpdateRowData();
		}

		#region CellEditor Event Handlers
		private void cellEditorCurrentTextBox_InitializeControl(object sender, Infralution.Controls.VirtualTree.CellEditorInitializeEventArgs e)
		{
			// Handlers are attached only when the editor control is first created, so reused
			// controls do not navigate twice per click.
			if(e.NewControl)
			{
				e.Control.Enter += new EventHandler(this.OnEditCurrentEnter);
				e.Control.Leave += new EventHandler(this.OnEditCurrentLeave);
			}
		}

		private void cellEditorPrevLink_InitializeControl(object sender, Infralution.Controls.VirtualTree.CellEditorInitializeEventArgs e)
		{
			if(e.NewControl)
			{
				e.Control.MouseDown += new MouseEventHandler(this.OnPrevLinkClick);
			}
		}

		private void cellEditorNextLink_InitializeControl(object sender, Infralution.Controls.VirtualTree.CellEditorInitializeEventArgs e)
		{
			if(e.NewControl)
			{
				e.Control.MouseDown += new MouseEventHandler(this.OnNextLinkClick);
			}
		}
		#endregion

		/// <summary>
		/// Only a SearchResultsItem selection changes the target. When nothing is selected, the
		/// previous target is kept.
		/// </summary>
		private void virtualTreeSearchResults_SelectionChanged(object sender, System.EventArgs e)
		{
			Infralution.Controls.VirtualTree.VirtualTree vt = sender as Infralution.Controls.VirtualTree.VirtualTree;
			if(vt.SelectedItem is SearchResultsItem)
			{
				this.m_selectedSearchResultsItem = (SearchResultsItem) vt.SelectedItem;
				this.m_selectedSearchResultsItem.SelectCurrentTreeNode();
				this.virtualTreeSearchResults.UpdateRowData();
			}
		}

		/// <summary>
		/// Reads the typed match number back from the editor and passes it to the selected item.
		/// </summary>
		private void cellEditorCurrentTextBox_GetControlValue(object sender, Infralution.Controls.VirtualTree.CellEditorGetValueEventArgs e)
		{
			TextBox tb = e.Control as TextBox;
			// The value is shown with digit grouping, so commas are removed before parsing, e.g.
			// "1,234" becomes 1234.
			string strToParse = tb.Text.Replace(",", "");
			int nIndex;
			// Text that is not a number restores the item's Current text and does not move the
			// match.
			if(!int.TryParse(strToParse, out nIndex))
			{
				tb.Text = this.m_selectedSearchResultsItem.Current;
				return;
			}
			// The index the item actually took is shown back with grouping, e.g. 1234 as "1,234".
			int nCurrentIndex = this.m_selectedSearchResultsItem.SetCurrentIndex(nIndex);
			tb.Text = string.Format("{0:N0}",nCurrentIndex);
		}

		/// <summary>
		/// Fills the editor box with the selected item's Current text when the editor is loaded.
		/// </summary>
		private void cellEditorCurrentTextBox_SetControlValue(object sender, Infralution.Controls.VirtualTree.CellEditorSetValueEventArgs e)
		{
			TextBox tb = e.Control as TextBox;
			tb.Text = this.m_selectedSearchResultsItem.Current;
		}

		#region Right-Click Context Menu Events
		/// <summary>
		/// The selected item is found by reference, so only that exact instance is removed.
		/// </summary>
		private void clearThisSearchResultToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			foreach(Object o in this.m_alSearchResults)
			{
				SearchResultsItem sri = o as SearchResultsItem;
				if(sri == this.m_selectedSearchResultsItem)
				{
					// The loop must break right after Remove, because the ArrayList enumerator
					// throws if it advances after the list has changed.
					this.m_alSearchResults.Remove(sri);
					// Previous, Next and Current move on to the first result left, if any.
					this.m_selectedSearchResultsItem = (this.m_alSearchResults.Count > 0) ? (SearchResultsItem) this.m_alSearchResults[0] : null;
					sri.ClearDataPacketHighlightings();
					this.virtualTreeSearchResults.UpdateRowData();
					break;
				}
			}
		}

		/// <summary>
		/// Goes through ClearSearchResults so that every item's highlighting is cleared as well.
		/// </summary>
		private void clearAllSearchResultsToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			this.ClearSearchResults();
		}

		private void tmrUpdateContextMenu_Tick(object sender, System.EventArgs e)
		{
			// Polled every 250 ms so the menu is disabled while no row is selected.
			this.contextMenuStrip1.Enabled = (this.virtualTreeSearchResults.SelectedItem != null);
		}
		#endregion

		/// <summary>
		/// Entering the tree runs the selection logic again with the same sender.
		/// </summary>
		private void virtualTreeSearchResults_Enter(object sender, System.EventArgs e)
		{
			// Entering the tree reruns the selection logic, so gaining focus highlights the
			// selected item's current match again.
			this.virtualTreeSearchResults_SelectionChanged(sender,e);
		}
	}
}

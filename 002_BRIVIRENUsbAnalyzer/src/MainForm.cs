namespace BRIVIREN.UsbAnalyzer
{
	using System;
	using System.Collections;
	using System.Drawing;
	using System.IO;
	using System.Windows.Forms;
	using Infralution.Controls.VirtualTree;

	/// <summary>
	/// The main window: the protocol tree with its details and hex panes, and the message view,
	/// node finder, discovered devices, search results and markers views around it.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		#region Member Variables

		/// <summary>
		/// The top-level nodes of the capture, read from the temporary files while they grow.
		/// </summary>
		private ProtocolViewRootNode m_protocolViewRootNode = new ProtocolViewRootNode();

		/// <summary>
		/// Markers listed in the markers view.
		/// </summary>
		private ArrayList m_alMarkers = new ArrayList();

		private MessageViewForm m_messageViewForm;
		private NodeFinderForm m_nodeFinderForm;
		private DiscoveredDevicesForm m_discoveredDevicesForm;
		private SearchResultsForm m_searchResultsForm;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MenuStrip menuStrip;
		private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
		private VirtualTreeEx virtualTreeMain;
		private Infralution.Controls.VirtualTree.VirtualTree virtualTreeMarkers;
		private System.Windows.Forms.Panel panelDetails;
		private System.Windows.Forms.Panel panelHexViewer;
		private System.Windows.Forms.Panel panelMessageView;
		private System.Windows.Forms.Panel panelNodeFinder;
		private System.Windows.Forms.Panel panelDiscoveredDevices;
		private System.Windows.Forms.Panel panelSearchResults;
		private System.Windows.Forms.Timer tmrRefreshTree;

		/// <summary>
		/// Captions and data fields of the main tree's columns, in display order.
		/// </summary>
		private static readonly string[,] MAIN_TREE_COLUMNS = {
			{ "Item", "_Item", "260" }, { "Device", "Device", "50" }, { "Endpoint", "Endpoint", "60" },
			{ "Interface", "Interface", "60" }, { "Status", "Status", "80" }, { "Speed", "Speed", "45" },
			{ "Payload", "Payload", "200" }, { "Time", "Time", "110" } };

		#endregion

		#region Constructor

		public MainForm()
		{
			// usb.if, usb_langids.txt and PayloadSearch.exe lie beside the program; the temporary
			// files of a capture go to the current directory.
			ApplicationState.InstallDirectory = Path.GetDirectoryName(typeof(MainForm).Assembly.Location);
			ApplicationState.WorkingDirectory = Environment.CurrentDirectory;
			ApplicationState.AppSettings.Load();
			ApplicationState.RelativeTimestamps = ApplicationState.AppSettings.RelativeTimestamps;

			InitializeComponent();

			ApplicationState.MainTreeControl = virtualTreeMain;
			ApplicationState.MarkersViewTreeControl = virtualTreeMarkers;
			virtualTreeMain.DataSource = m_protocolViewRootNode;
			virtualTreeMarkers.DataSource = m_alMarkers;

			if (!ApplicationState.AppSettings.DisableMessageView)
			{
				m_messageViewForm = new MessageViewForm(panelMessageView);
			}
			m_nodeFinderForm = new NodeFinderForm(panelNodeFinder);
			m_discoveredDevicesForm = new DiscoveredDevicesForm(panelDiscoveredDevices);
			m_searchResultsForm = new SearchResultsForm(panelSearchResults);

			tmrRefreshTree.Start();
		}

		#endregion

		#region Views

		/// <summary>
		/// Starts every view over the temporary files of the current capture.
		/// </summary>
		private void StartViews()
		{
			m_protocolViewRootNode.Start();
			if (m_messageViewForm != null)
			{
				m_messageViewForm.Start();
			}
			m_nodeFinderForm.Start();
			m_discoveredDevicesForm.Start();
			virtualTreeMain.UpdateRows();
		}

		/// <summary>
		/// Stops every view so that the temporary files can be replaced.
		/// </summary>
		private void StopViews()
		{
			if (m_messageViewForm != null)
			{
				m_messageViewForm.Stop();
			}
			m_nodeFinderForm.Stop();
			m_discoveredDevicesForm.Stop();
			m_discoveredDevicesForm.Clear();
			m_protocolViewRootNode.Stop();
			virtualTreeMain.UpdateRows();
			panelDetails.Controls.Clear();
			panelHexViewer.Controls.Clear();
		}

		/// <summary>
		/// Shows the details and hex panes of the selected node and selects its first message in
		/// the message view.
		/// </summary>
		private void virtualTreeMain_SelectionChanged(object sender, EventArgs e)
		{
			TreeNodeObject treeNodeObject = virtualTreeMain.SelectedItem as TreeNodeObject;
			if (treeNodeObject == null)
			{
				return;
			}
			treeNodeObject.DisplayDetailsPane(panelDetails);
			treeNodeObject.DisplayHexViewerPane(panelHexViewer);
			if (m_messageViewForm != null)
			{
				// A message record in Temp.atm is 10 bytes long.
				m_messageViewForm.SelectProtocolViewItemNode((int)(treeNodeObject.GetNodeAtmStreamPosition() / 10));
			}
		}

		/// <summary>
		/// Adds the top-level nodes that the analyzer has written since the last tick.
		/// </summary>
		private void tmrRefreshTree_Tick(object sender, EventArgs e)
		{
			m_protocolViewRootNode.NotifyTreeOfNewTopLevelNodes();
			virtualTreeMain.UpdateRows();
		}

		private void exitToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Close();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			tmrRefreshTree.Stop();
			StopViews();
			base.OnFormClosed(e);
		}

		#endregion

		#region Windows Form Designer generated code

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Creates a tree with the given columns, each bound to the field of the same index.
		/// </summary>
		private static void AddColumns(VirtualTree virtualTree, ObjectRowBinding rowBinding, string[,] astrColumns)
		{
			for (int i = 0; i < astrColumns.GetLength(0); i++)
			{
				Column column = new Column();
				column.Caption = astrColumns[i, 0];
				column.DataField = astrColumns[i, 1];
				column.Name = "col" + astrColumns[i, 0];
				column.Width = int.Parse(astrColumns[i, 2]);
				column.Movable = false;
				column.Sortable = false;
				virtualTree.Columns.Add(column);

				ObjectCellBinding cellBinding = new ObjectCellBinding();
				cellBinding.Column = column;
				cellBinding.Field = astrColumns[i, 1];
				rowBinding.CellBindings.Add(cellBinding);
			}
		}

		/// <summary>
		/// Fills the given parent with a split container and returns it.
		/// </summary>
		private static SplitContainer CreateSplit(Control parent, Orientation orientation, int i32SplitterDistance)
		{
			SplitContainer splitContainer = new SplitContainer();
			splitContainer.Orientation = orientation;
			// Sized before it is docked, so that the splitter distance is not clamped.
			splitContainer.Size = parent.ClientSize;
			splitContainer.Dock = DockStyle.Fill;
			parent.Controls.Add(splitContainer);
			splitContainer.SplitterDistance = i32SplitterDistance;
			return splitContainer;
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.menuStrip = new System.Windows.Forms.MenuStrip();
			this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.virtualTreeMain = new VirtualTreeEx();
			this.virtualTreeMarkers = new Infralution.Controls.VirtualTree.VirtualTree();
			this.tmrRefreshTree = new System.Windows.Forms.Timer(this.components);
			((System.ComponentModel.ISupportInitialize)(this.virtualTreeMain)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.virtualTreeMarkers)).BeginInit();
			this.SuspendLayout();
			// 
			// menuStrip
			// 
			this.fileToolStripMenuItem.Text = "&File";
			this.fileToolStripMenuItem.DropDownItems.Add(this.exitToolStripMenuItem);
			this.exitToolStripMenuItem.Text = "E&xit";
			this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
			this.menuStrip.Items.Add(this.fileToolStripMenuItem);
			// 
			// panels: the main tree over the message view on the left, the details and hex panes in
			// the middle, the node finder, discovered devices, search results and markers on the
			// right
			// 
			this.ClientSize = new System.Drawing.Size(1280, 860);
			SplitContainer splitMain = CreateSplit(this, Orientation.Vertical, 560);
			SplitContainer splitLeft = CreateSplit(splitMain.Panel1, Orientation.Horizontal, 560);
			SplitContainer splitRight = CreateSplit(splitMain.Panel2, Orientation.Vertical, 380);
			SplitContainer splitMiddle = CreateSplit(splitRight.Panel1, Orientation.Horizontal, 480);
			SplitContainer splitNodeFinder = CreateSplit(splitRight.Panel2, Orientation.Horizontal, 320);
			SplitContainer splitDiscoveredDevices = CreateSplit(splitNodeFinder.Panel2, Orientation.Horizontal, 150);
			SplitContainer splitSearchResults = CreateSplit(splitDiscoveredDevices.Panel2, Orientation.Horizontal, 180);
			Control panelMainTree = splitLeft.Panel1;
			this.panelMessageView = splitLeft.Panel2;
			this.panelDetails = splitMiddle.Panel1;
			this.panelDetails.AutoScroll = true;
			this.panelHexViewer = splitMiddle.Panel2;
			this.panelNodeFinder = splitNodeFinder.Panel1;
			this.panelDiscoveredDevices = splitDiscoveredDevices.Panel1;
			this.panelSearchResults = splitSearchResults.Panel1;
			Control panelMarkers = splitSearchResults.Panel2;
			// 
			// virtualTreeMain
			// 
			this.virtualTreeMain.Dock = DockStyle.Fill;
			this.virtualTreeMain.Name = "virtualTreeMain";
			this.virtualTreeMain.ShowRootRow = false;
			this.virtualTreeMain.AllowMultiSelect = false;
			ObjectRowBinding rowBindingTreeNode = null;
			// Every kind of node is bound to the same columns and lists its children through
			// ChildTreeNodes.
			foreach (Type type in typeof(TreeNodeObject).Assembly.GetTypes())
			{
				if (type.IsSubclassOf(typeof(TreeNodeObject)) && !type.IsAbstract)
				{
					ObjectRowBinding rowBinding = new ObjectRowBinding();
					rowBinding.Name = "rowBinding" + type.Name;
					rowBinding.TypeName = type.FullName;
					rowBinding.ChildProperty = "ChildTreeNodes";
					if (rowBindingTreeNode == null)
					{
						AddColumns(this.virtualTreeMain, rowBinding, MAIN_TREE_COLUMNS);
						rowBindingTreeNode = rowBinding;
					}
					else
					{
						foreach (ObjectCellBinding cellBinding in rowBindingTreeNode.CellBindings)
						{
							ObjectCellBinding cellBindingCopy = new ObjectCellBinding();
							cellBindingCopy.Column = cellBinding.Column;
							cellBindingCopy.Field = cellBinding.Field;
							rowBinding.CellBindings.Add(cellBindingCopy);
						}
					}
					this.virtualTreeMain.RowBindings.Add(rowBinding);
				}
			}
			this.virtualTreeMain.SelectionChanged += new System.EventHandler(this.virtualTreeMain_SelectionChanged);
			panelMainTree.Controls.Add(this.virtualTreeMain);
			// 
			// virtualTreeMarkers
			// 
			this.virtualTreeMarkers.Dock = DockStyle.Fill;
			this.virtualTreeMarkers.Name = "virtualTreeMarkers";
			this.virtualTreeMarkers.ShowRootRow = false;
			this.virtualTreeMarkers.AllowMultiSelect = false;
			ObjectRowBinding rowBindingMarker = new ObjectRowBinding();
			rowBindingMarker.Name = "rowBindingMarker";
			rowBindingMarker.TypeName = typeof(Marker).FullName;
			AddColumns(this.virtualTreeMarkers, rowBindingMarker, new string[,] {
				{ "Timestamp", "Timestamp", "100" }, { "Item", "Item", "120" }, { "Comment", "Comment", "100" } });
			this.virtualTreeMarkers.RowBindings.Add(rowBindingMarker);
			panelMarkers.Controls.Add(this.virtualTreeMarkers);
			// 
			// tmrRefreshTree
			// 
			this.tmrRefreshTree.Interval = 250;
			this.tmrRefreshTree.Tick += new System.EventHandler(this.tmrRefreshTree_Tick);
			// 
			// MainForm
			// 
			this.Controls.Add(this.menuStrip);
			this.MainMenuStrip = this.menuStrip;
			this.Name = "MainForm";
			this.Text = "USB Protocol Analyzer";
			((System.ComponentModel.ISupportInitialize)(this.virtualTreeMain)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.virtualTreeMarkers)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}

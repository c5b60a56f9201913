namespace BRIVIREN.UsbAnalyzer
{
	using System;
	using System.Collections;
	using System.Drawing;
	using System.IO;
	using System.Threading;
	using System.Windows.Forms;
	using CyUSB;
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

		/// <summary>
		/// The raw capture that the views show, and the two stages that decode it: the converter
		/// writes Temp.atm from it, the analyzer writes the node files from Temp.atm.
		/// </summary>
		private string m_strRawCaptureFile;
		private UsbToAtmFileCreator m_usbToAtmFileCreator;
		private Analyzer m_analyzer;
		private Thread m_analyzerThread;

		/// <summary>
		/// The analyzer of a live capture, the worker thread that appends its data to temp.usb,
		/// and whether the capture is paused.
		/// </summary>
		private CyUSBDevice m_cyUsbDevice;
		private Thread m_captureThread;
		private bool m_bCapturePaused;

		/// <summary>
		/// Address of the analyzer's bulk-in data endpoint.
		/// </summary>
		private const byte DATA_ENDPOINT_ADDRESS = 0x82;

		private MessageViewForm m_messageViewForm;
		private NodeFinderForm m_nodeFinderForm;
		private DiscoveredDevicesForm m_discoveredDevicesForm;
		private SearchResultsForm m_searchResultsForm;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MenuStrip menuStrip;
		private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem captureToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem startToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem pauseToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem resumeToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem stopToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem exportToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem settingsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem markersToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem addMarkerToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem editMarkerToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem clearMarkerToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem clearAllMarkersToolStripMenuItem;
		private System.Windows.Forms.FlowLayoutPanel panelSearch;
		private System.Windows.Forms.TextBox searchTextBox;
		private System.Windows.Forms.ComboBox searchTypeComboBox;
		private System.Windows.Forms.CheckBox caseInsensitiveCheckBox;
		private System.Windows.Forms.Button searchButton;
		private System.Windows.Forms.ToolStrip toolStripMarkers;
		private System.Windows.Forms.ToolStripComboBox markerSortComboBox;
		private System.Windows.Forms.StatusStrip statusStrip;
		private System.Windows.Forms.ToolStripStatusLabel analyzerStatusLabel;
		private System.Windows.Forms.ToolStripMenuItem viewToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem filterToolStripMenuItem;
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

		#region Capture

		/// <summary>
		/// Shows a raw capture file: the views are stopped, the file is decoded into new temporary
		/// files and the views are started over them.
		/// </summary>
		internal void OpenCapture(string strRawCaptureFile)
		{
			StopViews();
			StopParsing();
			m_strRawCaptureFile = strRawCaptureFile;
			StartParsing(new FileStream(strRawCaptureFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
			StartViews();
		}

		/// <summary>
		/// Starts the converter over the raw stream and the analyzer over what it writes. Creating
		/// the analyzer empties the node files, so the views can start right after.
		/// </summary>
		private void StartParsing(Stream rawStream)
		{
			Stream atmStream = new FileStream("Temp.atm", FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
			UsbToAtmFileCreator usbToAtmFileCreator = new UsbToAtmFileCreator(rawStream, atmStream);
			Analyzer analyzer = new Analyzer();
			m_usbToAtmFileCreator = usbToAtmFileCreator;
			m_analyzer = analyzer;
			usbToAtmFileCreator.Start();
			m_analyzerThread = new Thread(delegate()
			{
				analyzer.Run();
				// The analyzer has read the end marker, so the converter has nothing more to do.
				usbToAtmFileCreator.Stop();
			});
			m_analyzerThread.IsBackground = true;
			m_analyzerThread.Start();
		}

		/// <summary>
		/// Stops the analyzer and the converter of the current capture, if any.
		/// </summary>
		private void StopParsing()
		{
			if (m_analyzer != null)
			{
				m_analyzer.Stop();
				m_analyzerThread.Join();
				m_usbToAtmFileCreator.Stop();
				m_analyzer = null;
				m_usbToAtmFileCreator = null;
			}
		}

		/// <summary>
		/// Starts a live capture from the analyzer: its data is appended to temp.usb by a worker
		/// thread and decoded while it grows. False, with nothing changed, when no analyzer is
		/// connected.
		/// </summary>
		internal bool StartCapture()
		{
			CyUSBDevice cyUsbDevice = CyUSBDevice.Find();
			if (cyUsbDevice == null)
			{
				return false;
			}
			m_cyUsbDevice = cyUsbDevice;
			ApplicationState.DeviceConnected = true;

			StopViews();
			StopParsing();
			if (ApplicationState.AppSettings.DisablePulldownsBeforeChirp)
			{
				HostCommands.ExecuteDisablePulldownsBeforeChirpCommand(cyUsbDevice, true);
			}

			CyUSBEndPoint dataEndPoint = null;
			foreach (CyUSBEndPoint endPoint in cyUsbDevice.EndPoints)
			{
				if (endPoint.Address == DATA_ENDPOINT_ADDRESS)
				{
					dataEndPoint = endPoint;
				}
			}
			Stream usbStream = new FileStream("temp.usb", FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
			m_captureThread = new Thread(delegate() { CaptureWorker(dataEndPoint, usbStream); });
			m_captureThread.IsBackground = true;
			m_captureThread.Start();

			m_strRawCaptureFile = Path.GetFullPath("temp.usb");
			StartParsing(new FileStream("temp.usb", FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
			StartViews();
			m_bCapturePaused = false;
			ApplicationState.LiveCapture = true;
			return true;
		}

		/// <summary>
		/// Keeps AppSettings.NumAsyncIos transfers going on the data endpoint and appends what they
		/// receive to temp.usb, until a transfer reports the end of data.
		/// </summary>
		private static void CaptureWorker(CyUSBEndPoint dataEndPoint, Stream usbStream)
		{
			AsyncUsbIo[] aAsyncUsbIos = new AsyncUsbIo[Math.Max(1u, ApplicationState.AppSettings.NumAsyncIos)];
			for (int i = 0; i < aAsyncUsbIos.Length; i++)
			{
				aAsyncUsbIos[i] = new AsyncUsbIo(dataEndPoint);
				aAsyncUsbIos[i].BeginTransfer();
			}

			// The transfers complete in the order they were begun.
			bool bEndOfData = false;
			for (int i = 0; bEndOfData == false; i = (i + 1) % aAsyncUsbIos.Length)
			{
				while (aAsyncUsbIos[i].WaitForCompletedTransfer(100) == false)
				{
				}
				bEndOfData = aAsyncUsbIos[i].EndTransfer(usbStream);
				usbStream.Flush();
				if (bEndOfData == false)
				{
					aAsyncUsbIos[i].BeginTransfer();
				}
			}

			foreach (AsyncUsbIo asyncUsbIo in aAsyncUsbIos)
			{
				asyncUsbIo.CancelTransfer();
			}
			usbStream.Close();
		}

		internal void PauseResumeCapture(bool bPause)
		{
			HostCommands.ExecutePauseResumeRecordingCommand(m_cyUsbDevice, bPause);
			m_bCapturePaused = bPause;
		}

		/// <summary>
		/// Asks the analyzer to stop; the capture ends when the worker has the end of data and the
		/// analyzer has decoded it.
		/// </summary>
		internal void StopCapture()
		{
			HostCommands.ExecuteStopRecordingCommand(m_cyUsbDevice);
		}

		/// <summary>
		/// Clears the live capture once its data and its decoding have ended, and shows the
		/// analyzer's state while it is connected.
		/// </summary>
		private void UpdateCaptureState()
		{
			if (ApplicationState.LiveCapture && !m_captureThread.IsAlive && !m_analyzerThread.IsAlive)
			{
				ApplicationState.LiveCapture = false;
			}

			if (m_cyUsbDevice != null)
			{
				analyzerStatusLabel.Text = "Analyzer: " + HostCommands.ExecuteGetStatusCommand(m_cyUsbDevice).ToString();
			}
			else
			{
				analyzerStatusLabel.Text = "Analyzer: not connected";
			}

			bool bLiveCapture = ApplicationState.LiveCapture;
			startToolStripMenuItem.Enabled = !bLiveCapture;
			pauseToolStripMenuItem.Enabled = bLiveCapture && !m_bCapturePaused;
			resumeToolStripMenuItem.Enabled = bLiveCapture && m_bCapturePaused;
			stopToolStripMenuItem.Enabled = bLiveCapture;
			openToolStripMenuItem.Enabled = !bLiveCapture;
			saveToolStripMenuItem.Enabled = !bLiveCapture && (m_strRawCaptureFile != null);
			filterToolStripMenuItem.Enabled = !bLiveCapture;
		}

		/// <summary>
		/// Writes the raw stream of the current capture to a file that Open shows again.
		/// </summary>
		internal void SaveCapture(string strFileName)
		{
			File.Copy(m_strRawCaptureFile, strFileName, true);
			ApplicationState.AppSettings.OpenSaveDirectory = Path.GetDirectoryName(Path.GetFullPath(strFileName));
			ApplicationState.AppSettings.Save();
		}

		private void saveToolStripMenuItem_Click(object sender, EventArgs e)
		{
			using (SaveFileDialog saveFileDialog = new SaveFileDialog())
			{
				saveFileDialog.Title = "Save Capture";
				saveFileDialog.InitialDirectory = ApplicationState.AppSettings.OpenSaveDirectory;
				if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
				{
					SaveCapture(saveFileDialog.FileName);
				}
			}
		}

		private void startToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (StartCapture() == false)
			{
				MessageBox.Show(this, "No analyzer is connected.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		private void pauseToolStripMenuItem_Click(object sender, EventArgs e)
		{
			PauseResumeCapture(true);
		}

		private void resumeToolStripMenuItem_Click(object sender, EventArgs e)
		{
			PauseResumeCapture(false);
		}

		private void stopToolStripMenuItem_Click(object sender, EventArgs e)
		{
			StopCapture();
		}

		private void openToolStripMenuItem_Click(object sender, EventArgs e)
		{
			using (OpenFileDialog openFileDialog = new OpenFileDialog())
			{
				openFileDialog.Title = "Open Capture";
				openFileDialog.InitialDirectory = ApplicationState.AppSettings.OpenSaveDirectory;
				if (openFileDialog.ShowDialog(this) == DialogResult.OK)
				{
					OpenCapture(openFileDialog.FileName);
				}
			}
		}

		/// <summary>
		/// Edits the saved filters and decodes the open capture again with them.
		/// </summary>
		private void filterToolStripMenuItem_Click(object sender, EventArgs e)
		{
			using (NodeFilterForm nodeFilterForm = new NodeFilterForm())
			{
				nodeFilterForm.ActiveFilters = ApplicationState.AppSettings.ActiveFilters;
				nodeFilterForm.DeviceIdFilters = ApplicationState.AppSettings.DeviceIdFilters;
				nodeFilterForm.EndpointFilters = ApplicationState.AppSettings.EndpointFilters;
				if (nodeFilterForm.ShowDialog(this) == DialogResult.OK)
				{
					ApplicationState.AppSettings.ActiveFilters = nodeFilterForm.ActiveFilters;
					ApplicationState.AppSettings.DeviceIdFilters = nodeFilterForm.DeviceIdFilters;
					ApplicationState.AppSettings.EndpointFilters = nodeFilterForm.EndpointFilters;
					ApplicationState.AppSettings.Save();
					if (m_strRawCaptureFile != null)
					{
						OpenCapture(m_strRawCaptureFile);
					}
				}
			}
		}

		#endregion

		#region Search

		/// <summary>
		/// Searches the payloads of the capture and lists the results.
		/// </summary>
		internal SearchResultsItem Search(SearchType searchType, bool bCaseInsensitive, string strSearchData)
		{
			SearchResultsItem searchResultsItem = new SearchResultsItem();
			searchResultsItem.DoSearch(searchType, bCaseInsensitive, strSearchData);
			m_searchResultsForm.AddSearchResults(searchResultsItem);
			return searchResultsItem;
		}

		private void searchButton_Click(object sender, EventArgs e)
		{
			if (searchTextBox.Text.Length > 0 && m_strRawCaptureFile != null)
			{
				// The items of the combo box follow the order of SearchType.
				try
				{
					Search((SearchType)searchTypeComboBox.SelectedIndex, caseInsensitiveCheckBox.Checked, searchTextBox.Text);
				}
				catch (Exception)
				{
					// The search helper could not be started, or ended without its results file.
					MessageBox.Show(this, "The search could not be run.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		#endregion

		#region Markers

		/// <summary>
		/// Marks a node with a comment; a node has one marker at most.
		/// </summary>
		internal void AddMarker(TreeNodeObject treeNodeObject, string strComment)
		{
			ClearMarker(treeNodeObject);
			Marker marker = new Marker(treeNodeObject, strComment);
			treeNodeObject.Marker = marker;
			m_alMarkers.Add(marker);
			SortMarkers();
		}

		internal void ClearMarker(TreeNodeObject treeNodeObject)
		{
			Marker marker = FindMarker(treeNodeObject);
			if (marker != null)
			{
				m_alMarkers.Remove(marker);
				treeNodeObject.Marker = null;
				virtualTreeMarkers.UpdateRows();
			}
		}

		internal void ClearAllMarkers()
		{
			foreach (Marker marker in m_alMarkers)
			{
				marker.TreeNodeObject.Marker = null;
			}
			m_alMarkers.Clear();
			virtualTreeMarkers.UpdateRows();
		}

		/// <summary>
		/// Sorts the markers by Marker.SortType.
		/// </summary>
		internal void SortMarkers()
		{
			m_alMarkers.Sort();
			virtualTreeMarkers.UpdateRows();
		}

		/// <summary>
		/// The marker of a node. Nodes below the top level are read anew on every access, so a
		/// marker is found by the node's place in the capture rather than by the object.
		/// </summary>
		private Marker FindMarker(TreeNodeObject treeNodeObject)
		{
			foreach (Marker marker in m_alMarkers)
			{
				if (marker.TreeNodeObject.GetNodeAtmStreamPosition() == treeNodeObject.GetNodeAtmStreamPosition()
					&& marker.TreeNodeObject.GetType() == treeNodeObject.GetType())
				{
					return marker;
				}
			}
			return null;
		}

		/// <summary>
		/// The index path of a node from the top level of the main tree.
		/// </summary>
		private static int[] GetTreeNodePath(TreeNodeObject treeNodeObject)
		{
			ArrayList alPath = new ArrayList();
			for (TreeNodeObject node = treeNodeObject; node != null; node = node.ParentNode as TreeNodeObject)
			{
				alPath.Insert(0, node.ChildNodeIndex);
			}
			return (int[])alPath.ToArray(typeof(int));
		}

		/// <summary>
		/// Asks for a marker's comment; null when cancelled.
		/// </summary>
		private string PromptForComment(string strTitle, string strComment)
		{
			using (Form form = new Form())
			{
				TextBox textBox = new TextBox();
				Button btnOk = new Button();
				Button btnCancel = new Button();
				form.Text = strTitle;
				form.FormBorderStyle = FormBorderStyle.FixedDialog;
				form.StartPosition = FormStartPosition.CenterParent;
				form.ClientSize = new Size(320, 70);
				form.MinimizeBox = form.MaximizeBox = false;
				textBox.SetBounds(10, 10, 300, 20);
				textBox.Text = strComment;
				btnOk.SetBounds(150, 40, 75, 23);
				btnOk.Text = "OK";
				btnOk.DialogResult = DialogResult.OK;
				btnCancel.SetBounds(235, 40, 75, 23);
				btnCancel.Text = "Cancel";
				btnCancel.DialogResult = DialogResult.Cancel;
				form.Controls.AddRange(new Control[] { textBox, btnOk, btnCancel });
				form.AcceptButton = btnOk;
				form.CancelButton = btnCancel;
				return (form.ShowDialog(this) == DialogResult.OK) ? textBox.Text : null;
			}
		}

		/// <summary>
		/// The marker the commands work on: the one selected in the markers view, else the one of
		/// the node selected in the main tree.
		/// </summary>
		private Marker GetSelectedMarker()
		{
			Marker marker = virtualTreeMarkers.SelectedItem as Marker;
			TreeNodeObject treeNodeObject = virtualTreeMain.SelectedItem as TreeNodeObject;
			if (marker == null && treeNodeObject != null)
			{
				marker = FindMarker(treeNodeObject);
			}
			return marker;
		}

		private void addMarkerToolStripMenuItem_Click(object sender, EventArgs e)
		{
			TreeNodeObject treeNodeObject = virtualTreeMain.SelectedItem as TreeNodeObject;
			if (treeNodeObject != null)
			{
				string strComment = PromptForComment("Add Marker", "");
				if (strComment != null)
				{
					AddMarker(treeNodeObject, strComment);
				}
			}
		}

		private void editMarkerToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Marker marker = GetSelectedMarker();
			if (marker != null)
			{
				string strComment = PromptForComment("Edit Marker", marker.Comment);
				if (strComment != null)
				{
					marker.Comment = strComment;
					SortMarkers();
				}
			}
		}

		private void clearMarkerToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Marker marker = GetSelectedMarker();
			if (marker != null)
			{
				ClearMarker(marker.TreeNodeObject);
			}
		}

		private void clearAllMarkersToolStripMenuItem_Click(object sender, EventArgs e)
		{
			ClearAllMarkers();
		}

		private void markerSortComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The items of the combo box follow the order of MarkerSortType.
			Marker.SortType = (MarkerSortType)markerSortComboBox.SelectedIndex;
			SortMarkers();
		}

		/// <summary>
		/// Selects the node of the selected marker in the main tree.
		/// </summary>
		private void virtualTreeMarkers_SelectionChanged(object sender, EventArgs e)
		{
			Marker marker = virtualTreeMarkers.SelectedItem as Marker;
			if (marker != null)
			{
				Row row = virtualTreeMain.FindRowByIndex(GetTreeNodePath(marker.TreeNodeObject));
				if (row != null)
				{
					virtualTreeMain.SelectedRow = row;
				}
			}
		}

		#endregion

		#region Export and Settings

		/// <summary>
		/// Writes every message of Temp.atm as a line of CSV.
		/// </summary>
		internal static void ExportMessages(string strFileName)
		{
			using (BinaryReader brAtmStream = new BinaryReader(new FileStream("Temp.atm", FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
			using (StreamWriter swCsv = new StreamWriter(strFileName))
			{
				// CreateFromStream waits at the end of the file, so the loop stops at its length.
				long i64Length = brAtmStream.BaseStream.Length;
				while (i64Length - brAtmStream.BaseStream.Position >= 10)
				{
					AnalyzerMessage.CreateFromStream(brAtmStream).WriteCsv(swCsv);
				}
			}
		}

		private void exportToolStripMenuItem_Click(object sender, EventArgs e)
		{
			using (SaveFileDialog saveFileDialog = new SaveFileDialog())
			{
				saveFileDialog.Title = "Export Messages";
				saveFileDialog.Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*";
				saveFileDialog.InitialDirectory = ApplicationState.AppSettings.OpenSaveDirectory;
				if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
				{
					ExportMessages(saveFileDialog.FileName);
				}
			}
		}

		private void settingsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			using (SettingsForm settingsForm = new SettingsForm())
			{
				settingsForm.ShowDialog(this);
			}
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
			// Bound again, so that the tree drops the nodes of the files it read before.
			virtualTreeMain.DataSource = null;
			virtualTreeMain.DataSource = m_protocolViewRootNode;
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
			m_searchResultsForm.ClearSearchResults();
			ClearAllMarkers();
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
			UpdateCaptureState();
		}

		private void exitToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Close();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			tmrRefreshTree.Stop();
			StopViews();
			StopParsing();
			if (m_captureThread != null && m_captureThread.IsAlive)
			{
				HostCommands.ExecuteStopRecordingCommand(m_cyUsbDevice);
			}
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
			this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.captureToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.startToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.pauseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.resumeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.stopToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.exportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.settingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.markersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.addMarkerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.editMarkerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.clearMarkerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.clearAllMarkersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.panelSearch = new System.Windows.Forms.FlowLayoutPanel();
			this.searchTextBox = new System.Windows.Forms.TextBox();
			this.searchTypeComboBox = new System.Windows.Forms.ComboBox();
			this.caseInsensitiveCheckBox = new System.Windows.Forms.CheckBox();
			this.searchButton = new System.Windows.Forms.Button();
			this.toolStripMarkers = new System.Windows.Forms.ToolStrip();
			this.markerSortComboBox = new System.Windows.Forms.ToolStripComboBox();
			this.statusStrip = new System.Windows.Forms.StatusStrip();
			this.analyzerStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.filterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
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
			this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.openToolStripMenuItem, this.saveToolStripMenuItem, this.exportToolStripMenuItem,
				this.settingsToolStripMenuItem, this.exitToolStripMenuItem });
			this.exportToolStripMenuItem.Text = "&Export...";
			this.exportToolStripMenuItem.Click += new System.EventHandler(this.exportToolStripMenuItem_Click);
			this.settingsToolStripMenuItem.Text = "Se&ttings...";
			this.settingsToolStripMenuItem.Image = global::BRIVIREN.UsbAnalyzer.Properties.Resources.settings;
			this.settingsToolStripMenuItem.Click += new System.EventHandler(this.settingsToolStripMenuItem_Click);
			this.openToolStripMenuItem.Text = "&Open...";
			this.openToolStripMenuItem.Image = global::BRIVIREN.UsbAnalyzer.Properties.Resources.openfolderHS;
			this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
			this.saveToolStripMenuItem.Text = "&Save...";
			this.saveToolStripMenuItem.Image = global::BRIVIREN.UsbAnalyzer.Properties.Resources.saveHS;
			this.saveToolStripMenuItem.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
			this.exitToolStripMenuItem.Text = "E&xit";
			this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
			this.viewToolStripMenuItem.Text = "&View";
			this.viewToolStripMenuItem.DropDownItems.Add(this.filterToolStripMenuItem);
			this.filterToolStripMenuItem.Text = "&Filter...";
			this.filterToolStripMenuItem.Image = global::BRIVIREN.UsbAnalyzer.Properties.Resources.Filter2HS;
			this.filterToolStripMenuItem.Click += new System.EventHandler(this.filterToolStripMenuItem_Click);
			this.captureToolStripMenuItem.Text = "&Capture";
			this.captureToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.startToolStripMenuItem, this.pauseToolStripMenuItem, this.resumeToolStripMenuItem, this.stopToolStripMenuItem });
			this.startToolStripMenuItem.Text = "&Start";
			this.startToolStripMenuItem.Image = global::BRIVIREN.UsbAnalyzer.Properties.Resources.PlayHS;
			this.startToolStripMenuItem.Click += new System.EventHandler(this.startToolStripMenuItem_Click);
			this.pauseToolStripMenuItem.Text = "&Pause";
			this.pauseToolStripMenuItem.Image = global::BRIVIREN.UsbAnalyzer.Properties.Resources.PauseHS;
			this.pauseToolStripMenuItem.Click += new System.EventHandler(this.pauseToolStripMenuItem_Click);
			this.resumeToolStripMenuItem.Text = "&Resume";
			this.resumeToolStripMenuItem.Image = global::BRIVIREN.UsbAnalyzer.Properties.Resources.ResumeHS;
			this.resumeToolStripMenuItem.Click += new System.EventHandler(this.resumeToolStripMenuItem_Click);
			this.stopToolStripMenuItem.Text = "S&top";
			this.stopToolStripMenuItem.Image = global::BRIVIREN.UsbAnalyzer.Properties.Resources.StopHS;
			this.stopToolStripMenuItem.Click += new System.EventHandler(this.stopToolStripMenuItem_Click);
			this.markersToolStripMenuItem.Text = "&Markers";
			this.markersToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.addMarkerToolStripMenuItem, this.editMarkerToolStripMenuItem, this.clearMarkerToolStripMenuItem, this.clearAllMarkersToolStripMenuItem });
			this.addMarkerToolStripMenuItem.Text = "&Add Marker...";
			this.addMarkerToolStripMenuItem.Image = global::BRIVIREN.UsbAnalyzer.Properties.Resources.AddMarker;
			this.addMarkerToolStripMenuItem.Click += new System.EventHandler(this.addMarkerToolStripMenuItem_Click);
			this.editMarkerToolStripMenuItem.Text = "&Edit Comment...";
			this.editMarkerToolStripMenuItem.Image = global::BRIVIREN.UsbAnalyzer.Properties.Resources.EditMarker;
			this.editMarkerToolStripMenuItem.Click += new System.EventHandler(this.editMarkerToolStripMenuItem_Click);
			this.clearMarkerToolStripMenuItem.Text = "&Clear Marker";
			this.clearMarkerToolStripMenuItem.Image = global::BRIVIREN.UsbAnalyzer.Properties.Resources.ClearMarker;
			this.clearMarkerToolStripMenuItem.Click += new System.EventHandler(this.clearMarkerToolStripMenuItem_Click);
			this.clearAllMarkersToolStripMenuItem.Text = "Clear A&ll Markers";
			this.clearAllMarkersToolStripMenuItem.Image = global::BRIVIREN.UsbAnalyzer.Properties.Resources.ClearAllMarkers;
			this.clearAllMarkersToolStripMenuItem.Click += new System.EventHandler(this.clearAllMarkersToolStripMenuItem_Click);
			this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.fileToolStripMenuItem, this.viewToolStripMenuItem, this.captureToolStripMenuItem, this.markersToolStripMenuItem });
			// 
			// panelSearch
			// 
			Label searchLabel = new Label();
			searchLabel.Text = "Search:";
			searchLabel.AutoSize = true;
			searchLabel.Margin = new Padding(3, 7, 0, 0);
			this.searchTextBox.Width = 200;
			this.searchTypeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.searchTypeComboBox.Items.AddRange(new object[] { "Unicode", "ASCII", "Hex" });
			this.searchTypeComboBox.SelectedIndex = (int)SearchType.Ascii;
			this.caseInsensitiveCheckBox.Text = "Ignore case";
			this.searchButton.Text = "Search";
			this.searchButton.Click += new System.EventHandler(this.searchButton_Click);
			this.panelSearch.Controls.AddRange(new Control[] {
				searchLabel, this.searchTextBox, this.searchTypeComboBox, this.caseInsensitiveCheckBox, this.searchButton });
			this.panelSearch.Dock = DockStyle.Top;
			this.panelSearch.Height = 30;
			// 
			// toolStripMarkers
			// 
			this.markerSortComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.markerSortComboBox.Items.AddRange(new object[] {
				"Time Ascending", "Time Descending", "Item Ascending", "Item Descending", "Comment Ascending", "Comment Descending" });
			this.markerSortComboBox.SelectedIndex = (int)Marker.SortType;
			this.markerSortComboBox.SelectedIndexChanged += new System.EventHandler(this.markerSortComboBox_SelectedIndexChanged);
			this.toolStripMarkers.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				new ToolStripLabel("Markers, sorted by:"), this.markerSortComboBox });
			// 
			// statusStrip
			// 
			this.statusStrip.Items.Add(this.analyzerStatusLabel);
			this.analyzerStatusLabel.Text = "Analyzer: not connected";
			// 
			// panels: the main tree over the message view on the left, the details and hex panes in
			// the middle, the node finder, discovered devices, search results and markers on the
			// right
			// 
			this.ClientSize = new System.Drawing.Size(1280, 860);
			SplitContainer splitMain = CreateSplit(this, Orientation.Vertical, 520);
			SplitContainer splitLeft = CreateSplit(splitMain.Panel1, Orientation.Horizontal, 560);
			SplitContainer splitRight = CreateSplit(splitMain.Panel2, Orientation.Vertical, 330);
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
			// Every kind of node is bound through their base class and lists its children through
			// ChildTreeNodes.
			ObjectRowBinding rowBindingTreeNode = new ObjectRowBinding();
			rowBindingTreeNode.Name = "rowBindingTreeNode";
			rowBindingTreeNode.TypeName = typeof(TreeNodeObject).FullName;
			rowBindingTreeNode.ChildProperty = "ChildTreeNodes";
			AddColumns(this.virtualTreeMain, rowBindingTreeNode, MAIN_TREE_COLUMNS);
			this.virtualTreeMain.RowBindings.Add(rowBindingTreeNode);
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
			this.virtualTreeMarkers.SelectionChanged += new System.EventHandler(this.virtualTreeMarkers_SelectionChanged);
			panelMarkers.Controls.Add(this.virtualTreeMarkers);
			panelMarkers.Controls.Add(this.toolStripMarkers);
			// 
			// tmrRefreshTree
			// 
			this.tmrRefreshTree.Interval = 250;
			this.tmrRefreshTree.Tick += new System.EventHandler(this.tmrRefreshTree_Tick);
			// 
			// MainForm
			// 
			this.Controls.Add(this.panelSearch);
			this.Controls.Add(this.menuStrip);
			this.Controls.Add(this.statusStrip);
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

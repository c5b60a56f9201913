using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BRIVIREN.UsbAnalyzer;
using Xunit;

namespace BRIVIREN.UsbAnalyzer.Tests
{
	/// <summary>
	/// A raw capture taken through the program's own path in a fresh working directory:
	/// UsbToAtmFileCreator into Temp.atm, the Analyzer on a thread of its own, then the views'
	/// readers over the files it wrote.
	/// </summary>
	internal sealed class ParsedCapture : IDisposable
	{
		private readonly TempDirectory m_tempDirectory = new TempDirectory();
		private FileStream m_fsRaw;
		private UsbToAtmFileCreator m_converter;
		private Analyzer m_analyzer;
		private Thread m_analyzerThread;
		public readonly ProtocolViewRootNode Root = new ProtocolViewRootNode();

		/// <summary>Starts the converter and the analyzer over the first abyRaw.Length bytes.</summary>
		public ParsedCapture(byte[] abyRaw)
		{
			m_fsRaw = new FileStream("temp.usb", FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
			Append(abyRaw);
			m_converter = new UsbToAtmFileCreator(new FileStream("temp.usb", FileMode.Open, FileAccess.Read, FileShare.ReadWrite),
				new FileStream("Temp.atm", FileMode.Create, FileAccess.Write, FileShare.ReadWrite));
			m_converter.Start();
			m_analyzer = new Analyzer();
			m_analyzerThread = new Thread(m_analyzer.Run);
			m_analyzerThread.Start();
			Root.Start();
		}

		public ParsedCapture(RawCapture raw) : this(raw.ToArray())
		{
			WaitForEnd();
		}

		public void Append(byte[] abyRaw)
		{
			m_fsRaw.Write(abyRaw, 0, abyRaw.Length);
			m_fsRaw.Flush();
		}

		public bool IsAnalyzerRunning { get { return m_analyzerThread.IsAlive; } }

		public void WaitForEnd()
		{
			Assert.True(m_analyzerThread.Join(30000), "the analyzer did not reach the end marker");
		}

		public TreeNodeObject Node(params int[] ai32Path)
		{
			TreeNodeObject node = (TreeNodeObject)Root[ai32Path[0]];
			foreach (int i in ai32Path.Skip(1)) node = (TreeNodeObject)node.ChildTreeNodes[i];
			return node;
		}

		/// <summary>Every node of the tree with its path, parents first.</summary>
		public List<KeyValuePair<int[], TreeNodeObject>> AllNodes()
		{
			List<KeyValuePair<int[], TreeNodeObject>> alNodes = new List<KeyValuePair<int[], TreeNodeObject>>();
			for (int i = 0; i < Root.Count; i++) AddNodes(alNodes, new[] { i }, (TreeNodeObject)Root[i]);
			return alNodes;
		}

		private static void AddNodes(List<KeyValuePair<int[], TreeNodeObject>> alNodes, int[] ai32Path, TreeNodeObject node)
		{
			alNodes.Add(new KeyValuePair<int[], TreeNodeObject>(ai32Path, node));
			for (int i = 0; i < node.ChildTreeNodes.Count; i++)
				AddNodes(alNodes, ai32Path.Concat(new[] { i }).ToArray(), (TreeNodeObject)node.ChildTreeNodes[i]);
		}

		/// <summary>"_Item|Device|Endpoint|Status" of each top-level node, its Time read first.</summary>
		public string[] TopLevelRows()
		{
			string[] astrRows = new string[Root.Count];
			for (int i = 0; i < astrRows.Length; i++)
			{
				TreeNodeObject node = (TreeNodeObject)Root[i];
				Assert.NotNull(node.Time);
				astrRows[i] = string.Join("|", node._Item, node.Device, node.Endpoint, node.Status);
			}
			return astrRows;
		}

		public void Dispose()
		{
			m_analyzer.Stop();
			m_converter.Stop();
			m_fsRaw.Dispose();
			Root.Stop();
			m_tempDirectory.Dispose();
		}
	}

	public class WriterTests
	{
		private static readonly string[] s_astrSampleTopLevelRows = {
			"Capture Started|||",
			"Device Connection|0||OK",
			"Device Reset (10 ms, 0 us)|||",
			"Start of Frame Packets (3)|||",
			"Device Request (Set Address: 5)|0|0|OK",
			"Start of Frame Packet|||",
			"Device Request (Get Descriptor: Device)|5|0|OK",
			"Start of Frame Packets (2)|||",
			"Device Request (Get Descriptor: String 0)|5|0|OK",
			"Device Request (Get Descriptor: String 1)|5|0|OK",
			"Device Request (Get Descriptor: String 2)|5|0|OK",
			"Start of Frame Packet|||",
			"OUT Transactions (2)|5|2|NAK",
			"OUT Transaction |5|2|ACK",
			"PING Transaction |5|2|ACK",
			"IN Transactions (2)|5|9|NAK",
			"IN Transaction |5|9|ACK",
			"Invalid Packet|||Invalid",
			"Start of Frame Packet|||",
			"Capture Stopped|||" };

		// A saved capture opened through the converter and the writer shows its top-level nodes.
		[Fact]
		public void OpenedCaptureShowsTopLevelNodes()
		{
			using (ParsedCapture capture = new ParsedCapture(RawCapture.Sample()))
			{
				Assert.Equal(s_astrSampleTopLevelRows, capture.TopLevelRows());
			}
		}

		// Children of a device request, of its SETUP transaction and of a SOF container.
		[Fact]
		public void TreeShowsChildrenOfRequestsTransactionsAndContainers()
		{
			using (ParsedCapture capture = new ParsedCapture(RawCapture.Sample()))
			{
				TreeNodeObject request = capture.Node(6);
				Assert.Equal("18 bytes (12 01 00 02 00 00 00 08 34 12 78 56 00 01 01 02 00 01)", request.Payload);
				Assert.Equal(new[] { "SETUP Transaction |ACK", "IN Transaction |NAK", "IN Transaction |ACK", "IN Transaction |ACK", "IN Transaction |ACK", "OUT Transaction |ACK" },
					request.ChildTreeNodes.Cast<TreeNodeObject>().Select(n => n._Item + "|" + n.Status));
				Assert.Equal(new[] { "SETUP Packet|5|0|FS", "DATA0 Packet|||FS", "ACK Packet|||FS" },
					capture.Node(6, 0).ChildTreeNodes.Cast<TreeNodeObject>().Select(n => string.Join("|", n._Item, n.Device, n.Endpoint, n.Speed)));
				Assert.Equal("8 bytes (80 06 00 01 00 00 12 00)", capture.Node(6, 0).Payload);
				Assert.Equal("104 -> 105", capture.Node(7).Payload);
				Assert.Equal("105", capture.Node(7, 1).Payload);
			}
		}

		// Each leaf and its message select each other: the message at the node's position has
		// its time, and Temp.tnp, sorted by time, gives the node's path back for that time.
		[Fact]
		public void MessageViewAndTreeFindEachOther()
		{
			using (ParsedCapture capture = new ParsedCapture(RawCapture.Sample()))
			{
				List<KeyValuePair<int[], TreeNodeObject>> alNodes = capture.AllNodes();
				long[] ai64TnpTimes = ReadTnpRecords().Select(r => BitConverter.ToInt64(r, 0)).ToArray();
				Assert.Equal(alNodes.Count, ai64TnpTimes.Length);
				Assert.Equal(ai64TnpTimes.OrderBy(t => t), ai64TnpTimes);

				MessageViewRootNode messageView = new MessageViewRootNode();
				messageView.Start();
				TreeNodePathRetriever retriever = new TreeNodePathRetriever();
				foreach (KeyValuePair<int[], TreeNodeObject> pair in alNodes.Where(p => p.Value.ChildTreeNodes.Count == 0))
				{
					MessageViewItem item = (MessageViewItem)messageView[(int)(pair.Value.GetNodeAtmStreamPosition() / 10)];
					Assert.Equal(pair.Value.GetRawTimestamp(), item.GetRawTimestamp());
					Assert.Equal(pair.Key, retriever.Find(item.GetRawTimestamp()));
				}
				messageView.Stop();
				Assert.Contains(alNodes, p => p.Value is TreeNodeStreamMarker);
			}
		}

		// The node finder counts what the tree holds, and its entries lead to nodes of their kind.
		[Fact]
		public void NodeFinderCountsAndFindsNodesOfEachCategory()
		{
			using (ParsedCapture capture = new ParsedCapture(RawCapture.Sample()))
			{
				List<TreeNodeObject> alNodes = capture.AllNodes().Select(p => p.Value).ToList();
				NodeFinderRootNode finder = new NodeFinderRootNode();
				finder.Start();
				Dictionary<string, NodeFinderTreeObject> categories = new Dictionary<string, NodeFinderTreeObject>();
				foreach (NodeFinderTreeObject category in finder.ChildStatNodes)
				{
					categories[category.Item] = category;
					foreach (NodeFinderTreeObject subcategory in category.ChildStatNodes) categories[subcategory.Item] = subcategory;
				}
				Assert.Equal(alNodes.Count(n => n is TreeNodeInTransaction).ToString(), categories["IN Transactions"].Count);
				Assert.Equal(alNodes.Count(n => n is Transaction).ToString(), categories["Transactions"].Count);
				Assert.Equal(alNodes.Count(n => n is TreeNodeDataPacket).ToString(), categories["Data Packets"].Count);
				Assert.Equal("5", categories["Device Requests"].Count);
				Assert.Equal("4", categories["Get Descriptor Device Requests"].Count);
				Assert.Equal("1", categories["Capture Started"].Count);
				Assert.Equal("2", categories["Capture Start/Stop Events"].Count);
				finder.Stop();

				// What Goto does: entry n of nodfnd31.npi (Device Requests) -> Temp.tnp record -> path.
				byte[] abyNpi = File.ReadAllBytes("nodfnd31.npi");
				using (BinaryReader brTnp = new BinaryReader(new FileStream("Temp.tnp", FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
				{
					for (int i = 0; i < abyNpi.Length; i += 8)
					{
						brTnp.BaseStream.Position = BitConverter.ToInt64(abyNpi, i);
						Assert.IsType<TreeNodeDeviceRequest>(capture.Node(TreeNodePathItem.CreateFromTnpStream(brTnp).GetTrimmedTreeNodePath()));
					}
				}
			}
		}

		// Saved filters hide kinds of traffic (SOFs, NAKed IN transactions, inside requests too)
		// and endpoints, 8-15 included.
		[Fact]
		public void FiltersHideTrafficKindsAndEndpoints()
		{
			ApplicationState.AppSettings = new AppSettings { ActiveFilters = 1u | 8192u, EndpointFilters = "9" };
			try
			{
				using (ParsedCapture capture = new ParsedCapture(RawCapture.Sample()))
				{
					List<TreeNodeObject> alNodes = capture.AllNodes().Select(p => p.Value).ToList();
					Assert.DoesNotContain(alNodes, n => n is TreeNodeSofPacket || n is TreeNodeSofPacketContainer || n.Endpoint == "9");
					Assert.DoesNotContain(alNodes, n => n is TreeNodeInTransaction && n.Status == "NAK");
					Assert.Equal(s_astrSampleTopLevelRows.Where(r => !r.StartsWith("Start of Frame") && !r.Contains("|9|")), capture.TopLevelRows());
					Assert.Equal(0, new FileInfo("nodfnd10.npi").Length);
				}
			}
			finally
			{
				ApplicationState.AppSettings = new AppSettings();
			}
		}

		// The device's GET_DESCRIPTOR(Device) and string requests make its temp.ddi record.
		[Fact]
		public void DiscoveredDeviceRecordNamesTheDeviceAndItsRequest()
		{
			using (ParsedCapture capture = new ParsedCapture(RawCapture.Sample()))
			{
				DiscoveredDevice device = new DiscoveredDevice();
				using (BinaryReader brDdi = new BinaryReader(new FileStream("temp.ddi", FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
				{
					Assert.Equal(128 * 537, brDdi.BaseStream.Length);
					brDdi.BaseStream.Position = 5 * 537;
					device.InitFromDdiStream(brDdi);
				}
				Assert.True(device.IsValid());
				Assert.Equal("5", device.Device);
				Assert.Equal("1234 (Example Corp)", device.Vendor);
				Assert.Equal("5678 (Sample Device)", device.Product);
				Assert.Equal("Device Request (Get Descriptor: Device)", capture.Node(device.GetTreeNodePath())._Item);
			}
		}

		// Interface and isochronous bytes: before SET_CONFIGURATION the first configuration read and
		// alternate setting 0 count, SET_INTERFACE selects another setting, the token's direction
		// picks the endpoint, and an unknown device stays 0; the filter of Incomplete IN
		// transactions keeps an isochronous one, which is OK.
		[Fact]
		public void TransactionsTakeTheInterfaceAndTransferTypeOfTheSelectedSetting()
		{
			byte[] abyConfiguration = {
				0x09, 0x02, 0x32, 0x00, 0x02, 0x01, 0x00, 0x80, 0x32,
				0x09, 0x04, 0x00, 0x00, 0x00, 0xFF, 0x00, 0x00, 0x00,
				0x09, 0x04, 0x01, 0x00, 0x01, 0xFF, 0x00, 0x00, 0x00,
				0x07, 0x05, 0x82, 0x02, 0x40, 0x00, 0x00,
				0x09, 0x04, 0x01, 0x01, 0x01, 0xFF, 0x00, 0x00, 0x00,
				0x07, 0x05, 0x82, 0x01, 0x40, 0x00, 0x01 };
			RawCapture raw = new RawCapture().Event(224).Wait(100).RxCmd(0x0D).Event(15);
			raw.ControlRead(5, new byte[] { 0x80, 0x06, 0x00, 0x02, 0x00, 0x00, 0x32, 0x00 }, abyConfiguration);
			raw.In(5, 2, RawCapture.DATA0, new byte[] { 1 }, RawCapture.ACK).Out(5, 2, RawCapture.DATA0, new byte[] { 1 }, RawCapture.ACK);
			raw.Setup(5, 0x01, 0x0B, 0x01, 0x00, 0x01, 0x00, 0x00, 0x00).In(5, 0, RawCapture.DATA1, new byte[0], RawCapture.ACK);
			raw.Token(RawCapture.IN, 5, 2).DataPacket(RawCapture.DATA0, new byte[] { 2 });
			raw.Token(RawCapture.IN, 6, 2).DataPacket(RawCapture.DATA0, new byte[] { 3 });
			ApplicationState.AppSettings = new AppSettings { ActiveFilters = 16384u };
			try
			{
				using (ParsedCapture capture = new ParsedCapture(raw.Wait(100).Event(241)))
				{
					Assert.Equal(new[] { "IN Transaction |2|1|ACK", "OUT Transaction |2|0|ACK", "Device Request (Set Interface 1)|0|0|OK",
						"IN Transaction |2|1|OK", "Capture Stopped|||" },
						Enumerable.Range(3, capture.Root.Count - 3).Select(i => capture.Node(i)).Select(n => string.Join("|", n._Item, n.Endpoint, n.Interface, n.Status)));
				}
			}
			finally
			{
				ApplicationState.AppSettings = new AppSettings();
			}
		}

		// A request ends at a STALL or a new SETUP; a device descriptor shorter than 18 bytes is
		// Incomplete.
		[Fact]
		public void DeviceRequestsEndAtStallOrNewSetup()
		{
			RawCapture raw = new RawCapture().Event(224).Wait(100).RxCmd(0x0D).Event(15);
			raw.ControlRead(1, new byte[] { 0x80, 0x06, 0x00, 0x01, 0x00, 0x00, 0x40, 0x00 }, RawCapture.DeviceDescriptor.Take(8).ToArray());
			raw.Setup(1, 0x80, 0x06, 0x09, 0x03, 0x09, 0x04, 0xFF, 0x00).In(1, 0, 0, null, RawCapture.STALL).In(1, 0, 0, null, RawCapture.NAK);
			raw.Setup(1, 0x00, 0x09, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00).Setup(1, 0x00, 0x09, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00);
			using (ParsedCapture capture = new ParsedCapture(raw.Event(241)))
			{
				Assert.Equal(new[] {
					"Capture Started|||", "Device Connection|0||OK",
					"Device Request (Get Descriptor: Device)|1|0|Incomplete",
					"Device Request (Get Descriptor: String 9)|1|0|STALL",
					"IN Transaction |1|0|NAK",
					"Device Request (Set Configuration 1)|1|0|Incomplete",
					"Device Request (Set Configuration 1)|1|0|Incomplete",
					"Capture Stopped|||" }, capture.TopLevelRows());
				Assert.Equal(new[] { 3, 2, 1, 1 }, new[] { 2, 3, 5, 6 }.Select(i => capture.Node(i).ChildTreeNodes.Count));
			}
		}

		// The writer follows Temp.atm as it grows: it waits at the end instead of failing, publishes
		// a container once an unlike item closes it, and holds back a chirp until the Event its
		// class reads is in Temp.atm.
		[Fact]
		public void WriterFollowsGrowingCaptureAndPublishesOnlyReadableNodes()
		{
			RawCapture raw = new RawCapture().Event(224).Wait(100).RxCmd(0x0D).Event(15).Sof(1).Wait(60000).Sof(2).Event(21);
			int i32Split = raw.ToArray().Length;   // before the chirp result and the end marker
			byte[] abyRaw = raw.Wait(6000).Event(22).Wait(100).Event(241).ToArray();
			using (ParsedCapture capture = new ParsedCapture(abyRaw.Take(i32Split).ToArray()))
			{
				for (int i = 0; i < 300 && capture.Root.Count < 3; i++) Thread.Sleep(10);
				Thread.Sleep(500);
				Assert.True(capture.IsAnalyzerRunning);
				Assert.Equal(3, capture.Root.Count);
				Assert.Equal(new[] { "Capture Started|||", "Device Connection|0||OK", "Start of Frame Packets (2)|||" }, capture.TopLevelRows());

				capture.Append(abyRaw.Skip(i32Split).ToArray());
				capture.WaitForEnd();
				Assert.Equal("Device Chirp|0||OK", capture.TopLevelRows()[3]);
				Assert.Equal(5, capture.Root.Count);
			}
		}

		// The rollover word 0x3FFF 0xFFFF adds 0xFFFFFFF ticks and is no message; Event words are.
		// A message read from Temp.atm is written back as the same 10-byte record.
		[Fact]
		public void RolloverAdvancesTimeAndEventsReachTempAtm()
		{
			using (ParsedCapture capture = new ParsedCapture(new RawCapture().Event(224).Wait(0x10000005).Event(241)))
			{
				Assert.Equal(20, new FileInfo("Temp.atm").Length);
				Assert.Equal(new[] { "Capture Started|||", "Capture Stopped|||" }, capture.TopLevelRows());
				Assert.Equal(0x10000005, capture.Node(1).GetRawTimestamp() - capture.Node(0).GetRawTimestamp());

				byte[] abyAtm = File.ReadAllBytes("Temp.atm");
				MemoryStream msRecord = new MemoryStream();
				AnalyzerMessage.CreateFromStream(new BinaryReader(new MemoryStream(abyAtm, 10, 10))).WriteStream(new BinaryWriter(msRecord));
				Assert.Equal(abyAtm.Skip(10), msRecord.ToArray());
			}
		}

		private static List<byte[]> ReadTnpRecords()
		{
			byte[] abyTnp = File.ReadAllBytes("Temp.tnp");
			return Enumerable.Range(0, abyTnp.Length / 25).Select(i => abyTnp.Skip(i * 25).Take(25).ToArray()).ToList();
		}
	}
}

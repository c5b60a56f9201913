using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Threading;

namespace BRIVIREN.UsbAnalyzer
{
	//================================================================================================
	// The analyzer. It follows Temp.atm while the converter appends to it, groups the messages into
	// packets, transactions, containers, device requests, bus events, OTG events and stream markers,
	// and writes the files the views read: Temp.nds, Temp.tni, Temp.tnp, nodfnd0..55.npi, temp.ddi
	// and temp.dtp, all in the working directory. Run blocks, so it is given a thread of its own.
	//================================================================================================
	public class Analyzer
	{
		//--------------------------------------------------------------------------------------------
		// A node while it is being grouped; its NodeObject is written when it is published.
		//--------------------------------------------------------------------------------------------
		private class ParsedNode
		{
			public TreeNodeType m_nodeType;
			public LinkSpeed    m_linkSpeed;
			public byte         m_byMicroFrameNo;
			public long         m_i64AtmStreamPosition;
			public long         m_i64Timestamp;
			// The packet bytes after the PID, or the data byte of an event.
			public byte[]       m_abyData = new byte[0];
			public ArrayList    m_alChildNodes = new ArrayList();
			// False while a container or device request may still take children.
			public bool         m_bClosed = true;
			// Set once written; Temp.tnp, temp.dtp and temp.ddi hold it.
			public int[]        m_ai32TreeNodePath;
			// A transaction's and its token's, from the device's descriptors.
			public byte         m_byInterface;
			public bool         m_bIsoTransaction;

			//--------------------------------------------------------
			// A packet or an event: one message and what follows it.
			//--------------------------------------------------------
			public ParsedNode(TreeNodeType nodeType, LinkSpeed linkSpeed, long i64AtmStreamPosition, long i64Timestamp, byte[] abyData)
			{
				m_nodeType = nodeType;
				m_linkSpeed = linkSpeed;
				m_i64AtmStreamPosition = i64AtmStreamPosition;
				m_i64Timestamp = i64Timestamp;
				m_abyData = abyData;
			}
			//--------------------------------------------------------
			// A group takes its position, time and speed from its first
			// child, as the readers do.
			//--------------------------------------------------------
			public ParsedNode(TreeNodeType nodeType, ParsedNode firstChildNode)
			{
				m_nodeType = nodeType;
				m_linkSpeed = firstChildNode.m_linkSpeed;
				m_i64AtmStreamPosition = firstChildNode.m_i64AtmStreamPosition;
				m_i64Timestamp = firstChildNode.m_i64Timestamp;
				m_alChildNodes.Add(firstChildNode);
			}
			//--------------------------------------------------------
			//--------------------------------------------------------
			public ParsedNode FindChildNode(TreeNodeType[] aNodeTypes)
			{
				foreach (ParsedNode childNode in m_alChildNodes)
				{
					if (Array.IndexOf(aNodeTypes, childNode.m_nodeType) >= 0)
					{
						return childNode;
					}
				}
				return null;
			}
			//--------------------------------------------------------
			// The token that addresses a transaction, or the first
			// child's for a container or device request.
			//--------------------------------------------------------
			public ParsedNode TokenPacket
			{
				get
				{
					ParsedNode tokenPacket = FindChildNode(s_aTokenPacketTypes);
					if (tokenPacket == null && m_alChildNodes.Count > 0)
					{
						tokenPacket = ((ParsedNode)m_alChildNodes[0]).TokenPacket;
					}
					return tokenPacket;
				}
			}
			//--------------------------------------------------------
			// Decoded as TreeNodeTokenPacket does; -1 without a token.
			//--------------------------------------------------------
			public int Device
			{
				get
				{
					ParsedNode tokenPacket = TokenPacket;
					return (tokenPacket == null) ? -1 : tokenPacket.m_abyData[0] & 0x7F;
				}
			}
			public int Endpoint
			{
				get
				{
					ParsedNode tokenPacket = TokenPacket;
					return (tokenPacket == null) ? -1 : (tokenPacket.m_abyData[0] >> 7) | ((tokenPacket.m_abyData[1] & 0x07) << 1);
				}
			}
			//--------------------------------------------------------
			// A transaction's status, from its handshake; an
			// isochronous one with data is OK, as the readers say.
			//--------------------------------------------------------
			public string Status
			{
				get
				{
					if (m_bIsoTransaction && Endpoint != 0 && FindChildNode(s_aDataPacketTypes) != null) return "OK";
					ParsedNode handshakePacket = FindChildNode(s_aHandshakePacketTypes);
					if (handshakePacket == null) return "Incomplete";
					switch (handshakePacket.m_nodeType)
					{
						case TreeNodeType.TreeNodeAckPacket:  return "ACK";
						case TreeNodeType.TreeNodeNakPacket:  return "NAK";
						case TreeNodeType.TreeNodeNyetPacket: return "NYET";
						default:                              return "STALL";
					}
				}
			}
			//--------------------------------------------------------
			// A transaction's data bytes, without the CRC-16.
			//--------------------------------------------------------
			public byte[] Payload
			{
				get
				{
					ParsedNode dataPacket = FindChildNode(s_aDataPacketTypes);
					if (dataPacket == null) return new byte[0];
					byte[] abyPayload = new byte[dataPacket.m_abyData.Length - 2];
					Array.Copy(dataPacket.m_abyData, abyPayload, abyPayload.Length);
					return abyPayload;
				}
			}
		}

		private static readonly TreeNodeType[] s_aTokenPacketTypes = { TreeNodeType.TreeNodeInPacket, TreeNodeType.TreeNodeOutPacket, TreeNodeType.TreeNodeSetupPacket, TreeNodeType.TreeNodePingPacket };
		private static readonly TreeNodeType[] s_aDataPacketTypes = { TreeNodeType.TreeNodeData0Packet, TreeNodeType.TreeNodeData1Packet, TreeNodeType.TreeNodeData2Packet, TreeNodeType.TreeNodeMDataPacket };
		private static readonly TreeNodeType[] s_aHandshakePacketTypes = { TreeNodeType.TreeNodeAckPacket, TreeNodeType.TreeNodeNakPacket, TreeNodeType.TreeNodeNyetPacket, TreeNodeType.TreeNodeStallPacket };

		// Node finder category (N of nodfndN.npi, see NodeFinderTreeObject.cs) by TreeNodeType; -1
		// for containers, which no category counts. Device requests and stream markers are sorted
		// further by m_GetNodeFinderCategories.
		private static readonly int[] s_ai32NodeFinderCategories = {
			21, 1, 2, 3, 16, 15, 31, 14, 17, 13, 6, 26, -1, 46, 14, 4, 22, 23, 7, 27,
			-1, 8, 28, -1, 12, -1, 13, 18, 19, 9, 29, 10, -1, 11, 30, 24, 49, 48, 50, 51 };
		// The categories holding subcategories: each also holds the nodes of those after it.
		private static readonly int[] s_ai32ParentNodeFinderCategories = { 0, 5, 13, 20, 25, 31, 46, 47, 51 };
		// Standard device requests by bRequest 0..12; the reserved codes count as unknown (45).
		private static readonly int[] s_ai32StandardRequestCategories = { 34, 35, 45, 36, 45, 37, 38, 39, 40, 41, 42, 43, 44 };

		private const int m_i32DdiRecordLength = 537;

		private BinaryReader   m_brAtmStream;
		private BinaryWriter   m_bwNdsStream;
		private BinaryWriter   m_bwTniStream;
		private BinaryWriter   m_bwTnpStream;
		private BinaryWriter   m_bwDdiStream;
		private BinaryWriter   m_bwDtpStream;
		private BinaryWriter[] m_abwNpiStreams = new BinaryWriter[56];

		// The saved filters, as NodeFilterForm sets them.
		private uint    m_ui32ActiveFilters;
		private ulong[] m_aui64DeviceIdFilters = new ulong[2];
		private ushort  m_ui16EndpointFilters;

		private LinkSpeed  m_linkSpeed = LinkSpeed.FullSpeed;
		private int        m_i32VBusState = -1;
		private int        m_i32FrameNo = -1;
		private byte       m_byMicroFrameNo;
		private ArrayList  m_alPacketBytes = new ArrayList();
		private long       m_i64PacketAtmStreamPosition;
		private long       m_i64PacketTimestamp;
		// The SE0 the line is in, a PRE waiting for its token and the transaction being built.
		private ParsedNode m_se0Node;
		private ParsedNode m_prePacket;
		private ParsedNode m_transaction;
		// The container of the last top-level items, while like ones may follow.
		private ParsedNode m_containerNode;
		private ArrayList  m_alDeviceRequests = new ArrayList();
		// Chirps and SE0s whose class reads a message not yet read here.
		private ArrayList  m_alWaitingNodes = new ArrayList();
		// Top-level nodes not yet published, in the order they started.
		private ArrayList  m_alTopLevelNodes = new ArrayList();
		private int        m_i32TopLevelNodeCount;
		// The nodes of the top-level node being written, each parent before its children.
		private ArrayList  m_alWrittenNodes = new ArrayList();
		// Written nodes whose Temp.tnp record waits for every earlier one, sorted by time.
		private ArrayList  m_alTnpNodes = new ArrayList();
		private long       m_i64TnpRecordCount;

		// What temp.ddi is made of, by device address.
		private byte[][]   m_aabyDeviceDescriptors = new byte[128][];
		private int[][]    m_aai32DeviceRequestPaths = new int[128][];
		private byte[]     m_abySequenceNumbers = new byte[128];
		private Hashtable  m_htStrings = new Hashtable();
		// The configurations read and the endpoints in use, by device address.
		private Device[]   m_aDevices = new Device[128];

		private object        m_objRunLock = new object();
		private volatile bool m_bStopRequested;
		private volatile bool m_bRunning;

		//--------------------------------------------------------------------------------------------
		// Opens Temp.atm, which must exist, and creates the output files empty (temp.ddi with 128
		// invalid records), so the views can start as soon as this returns.
		//--------------------------------------------------------------------------------------------
		public Analyzer()
		{
			m_ui32ActiveFilters = ApplicationState.AppSettings.ActiveFilters;
			try
			{
				m_aui64DeviceIdFilters = FilterTextToHexMaskConverter.ConvertDeviceIdFilters(ApplicationState.AppSettings.DeviceIdFilters);
				m_ui16EndpointFilters = FilterTextToHexMaskConverter.ConvertEndpointFilters(ApplicationState.AppSettings.EndpointFilters);
			}
			catch (Exception)
			{
				// Text NodeFilterForm would refuse hides nothing.
			}

			m_brAtmStream = new BinaryReader(new FileStream("Temp.atm", FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
			m_bwNdsStream = m_CreateFile("Temp.nds");
			m_bwTniStream = m_CreateFile("Temp.tni");
			m_bwTnpStream = m_CreateFile("Temp.tnp");
			m_bwDtpStream = m_CreateFile("temp.dtp");
			for (int i = 0; i < m_abwNpiStreams.Length; i++)
			{
				m_abwNpiStreams[i] = m_CreateFile(String.Format("nodfnd{0}.npi", i));
			}
			m_bwDdiStream = m_CreateFile("temp.ddi");
			m_bwDdiStream.Write(new byte[128 * m_i32DdiRecordLength]);
			m_bwDdiStream.Flush();
		}
		//--------------------------------------------------------------------------------------------
		// Blocks until the end-of-stream marker has been read and its node written, or until Stop.
		//--------------------------------------------------------------------------------------------
		public void Run()
		{
			lock (m_objRunLock)
			{
				if (m_bStopRequested) return;
				m_bRunning = true;
			}
			try
			{
				AnalyzerMessage msg;
				do
				{
					long i64AtmStreamPosition = m_brAtmStream.BaseStream.Position;
					msg = m_ReadMessage();
					if (msg == null) break;
					m_ProcessMessage(msg, i64AtmStreamPosition);
					m_PublishTopLevelNodes();
				} while (msg.IsEndOfStreamMarker() == false);
			}
			catch (Exception e)
			{
				StreamWriter sw = new StreamWriter("ApplicationLog.txt", true);
				sw.WriteLine("***** Analyzer Exception start *****");
				sw.WriteLine(DateTime.Now.ToString());
				sw.WriteLine(e.ToString());
				sw.WriteLine("***** Analyzer Exception end *****");
				sw.Dispose();
			}
			finally
			{
				m_CloseFiles();
				m_bRunning = false;
			}
		}
		//--------------------------------------------------------------------------------------------
		// Ends Run and returns once its files are closed.
		//--------------------------------------------------------------------------------------------
		public void Stop()
		{
			lock (m_objRunLock)
			{
				m_bStopRequested = true;
				if (m_bRunning == false) m_CloseFiles();
			}
			while (m_bRunning)
			{
				Thread.Sleep(10);
			}
		}

		#region Reading and grouping
		//--------------------------------------------------------------------------------------------
		// Waits at the end of Temp.atm for the converter, as AnalyzerMessage.CreateFromStream does,
		// but gives up with null once Stop is called.
		//--------------------------------------------------------------------------------------------
		private AnalyzerMessage m_ReadMessage()
		{
			while (m_brAtmStream.BaseStream.Length - m_brAtmStream.BaseStream.Position < 10)
			{
				if (m_bStopRequested) return null;
				Thread.Sleep(10);
			}
			return m_bStopRequested ? null : AnalyzerMessage.CreateFromStream(m_brAtmStream);
		}
		//--------------------------------------------------------------------------------------------
		//--------------------------------------------------------------------------------------------
		private void m_ProcessMessage(AnalyzerMessage msg, long i64AtmStreamPosition)
		{
			bool bLineStateRead = (msg.payLoadType == PayLoadType.RxCmd) && ((msg.byData & 0x33) != 0);

			// A chirp reads up to the next Event, an SE0 up to the next line state.
			for (int i = m_alWaitingNodes.Count - 1; i >= 0; i--)
			{
				TreeNodeType nodeType = ((ParsedNode)m_alWaitingNodes[i]).m_nodeType;
				bool bChirp = (nodeType == TreeNodeType.TreeNodeDeviceChirp || nodeType == TreeNodeType.TreeNodeHostChirp);
				if (msg.IsEndOfStreamMarker() || (bChirp ? msg.payLoadType == PayLoadType.Event : bLineStateRead))
				{
					m_alWaitingNodes.RemoveAt(i);
				}
			}

			if (m_se0Node != null && msg.payLoadType != PayLoadType.LoneTimestamp &&
				(msg.payLoadType != PayLoadType.RxCmd || bLineStateRead))
			{
				m_EndSe0(msg, bLineStateRead);
			}

			// A packet is a run of Data messages, its PID first; anything else ends it.
			if (msg.payLoadType == PayLoadType.Data)
			{
				if (m_alPacketBytes.Count == 0)
				{
					m_i64PacketAtmStreamPosition = i64AtmStreamPosition;
					m_i64PacketTimestamp = msg.i64AbsoluteTimeStampTicks;
				}
				m_alPacketBytes.Add(msg.byData);
				return;
			}
			m_EndPacket();

			if (msg.payLoadType == PayLoadType.RxCmd)
			{
				if (m_i32VBusState >= 0 && (msg.byData & 0x0C) != m_i32VBusState)
				{
					m_EndTransaction();
					m_AddItem(new ParsedNode(TreeNodeType.TreeNodeOtgVBusChange, m_linkSpeed, i64AtmStreamPosition, msg.i64AbsoluteTimeStampTicks, new byte[] { msg.byData }));
				}
				m_i32VBusState = msg.byData & 0x0C;

				// A high-speed line idles in SE0, so only a slower one has SE0 events.
				if (m_se0Node == null && (msg.byData & 0x33) == 0 && m_linkSpeed != LinkSpeed.HighSpeed)
				{
					m_EndTransaction();
					m_se0Node = new ParsedNode(TreeNodeType.TreeNodeSe0Object, m_linkSpeed, i64AtmStreamPosition, msg.i64AbsoluteTimeStampTicks, new byte[0]);
				}
			}
			else if (msg.payLoadType == PayLoadType.Event)
			{
				m_ProcessEvent(msg, i64AtmStreamPosition);
			}
		}
		//--------------------------------------------------------------------------------------------
		//--------------------------------------------------------------------------------------------
		private void m_ProcessEvent(AnalyzerMessage msg, long i64AtmStreamPosition)
		{
			TreeNodeType nodeType;
			switch (msg.byData)
			{
				case 11:  nodeType = TreeNodeType.TreeNodeLsDeviceConnection; m_linkSpeed = LinkSpeed.LowSpeed; break;
				case 15:  nodeType = TreeNodeType.TreeNodeFsOrHsDeviceConnection; m_linkSpeed = LinkSpeed.FullSpeed; break;
				case 21:  nodeType = TreeNodeType.TreeNodeDeviceChirp; break;
				case 24:  nodeType = TreeNodeType.TreeNodeHostChirp; break;
				case 25:  m_linkSpeed = LinkSpeed.HighSpeed; return;
				case 36:  nodeType = TreeNodeType.TreeNodeHsIdle; break;
				case 224:
				case 208:
				case 209: nodeType = TreeNodeType.TreeNodeStreamMarker; break;
				default:
					// The chirp results (22, 25) make no node of their own.
					if (msg.IsEndOfStreamMarker() == false) return;
					nodeType = TreeNodeType.TreeNodeStreamMarker;
					break;
			}

			m_EndTransaction();
			ParsedNode eventNode = new ParsedNode(nodeType, m_linkSpeed, i64AtmStreamPosition, msg.i64AbsoluteTimeStampTicks, new byte[] { msg.byData });
			if (nodeType == TreeNodeType.TreeNodeDeviceChirp || nodeType == TreeNodeType.TreeNodeHostChirp)
			{
				m_alWaitingNodes.Add(eventNode);
			}
			m_AddItem(eventNode);

			if (msg.IsEndOfStreamMarker())
			{
				while (m_alDeviceRequests.Count > 0)
				{
					m_CloseDeviceRequest((ParsedNode)m_alDeviceRequests[0]);
				}
			}
		}
		//--------------------------------------------------------------------------------------------
		// Ends the SE0 at the first message other than a line state of SE0.
		//--------------------------------------------------------------------------------------------
		private void m_EndSe0(AnalyzerMessage msg, bool bLineStateRead)
		{
			ParsedNode se0Node = m_se0Node;
			m_se0Node = null;

			if (msg.payLoadType == PayLoadType.Event && (msg.byData == 11 || msg.byData == 15))
			{
				// The line stayed in SE0 until a device connected: nothing was attached.
				se0Node.m_nodeType = TreeNodeType.TreeNodeDeviceDisconnected;
			}
			else
			{
				// 2.5 us (150 ticks) of SE0 resets the device; a shorter one on a low-speed line
				// is a keep-alive.
				if (msg.i64AbsoluteTimeStampTicks - se0Node.m_i64Timestamp >= 150)
				{
					se0Node.m_nodeType = TreeNodeType.TreeNodeDeviceReset;
				}
				else if (m_linkSpeed == LinkSpeed.LowSpeed)
				{
					se0Node.m_nodeType = TreeNodeType.TreeNodeKeepAlive;
				}
				if (bLineStateRead == false && msg.IsEndOfStreamMarker() == false)
				{
					m_alWaitingNodes.Add(se0Node);
				}
			}
			m_AddItem(se0Node);
		}
		//--------------------------------------------------------------------------------------------
		// Makes the packet of the Data messages read; one its PID cannot decode is invalid.
		//--------------------------------------------------------------------------------------------
		private void m_EndPacket()
		{
			if (m_alPacketBytes.Count == 0) return;
			byte[] abyPacket = (byte[])m_alPacketBytes.ToArray(typeof(byte));
			m_alPacketBytes.Clear();

			// The length with the PID; 0 for data packets, which hold at least their CRC-16.
			int i32Length = 3;
			TreeNodeType nodeType;
			switch ((PacketIdentifier)abyPacket[0])
			{
				case PacketIdentifier.OUT:        nodeType = TreeNodeType.TreeNodeOutPacket; break;
				case PacketIdentifier.IN:         nodeType = TreeNodeType.TreeNodeInPacket; break;
				case PacketIdentifier.SETUP:      nodeType = TreeNodeType.TreeNodeSetupPacket; break;
				case PacketIdentifier.PING:       nodeType = TreeNodeType.TreeNodePingPacket; break;
				case PacketIdentifier.SOF:        nodeType = TreeNodeType.TreeNodeSofPacket; break;
				case PacketIdentifier.SPLIT:      nodeType = TreeNodeType.TreeNodeSplitPacket; i32Length = 4; break;
				case PacketIdentifier.DATA0:      nodeType = TreeNodeType.TreeNodeData0Packet; i32Length = 0; break;
				case PacketIdentifier.DATA1:      nodeType = TreeNodeType.TreeNodeData1Packet; i32Length = 0; break;
				case PacketIdentifier.DATA2:      nodeType = TreeNodeType.TreeNodeData2Packet; i32Length = 0; break;
				case PacketIdentifier.MDATA:      nodeType = TreeNodeType.TreeNodeMDataPacket; i32Length = 0; break;
				case PacketIdentifier.ACK:        nodeType = TreeNodeType.TreeNodeAckPacket; i32Length = 1; break;
				case PacketIdentifier.NAK:        nodeType = TreeNodeType.TreeNodeNakPacket; i32Length = 1; break;
				case PacketIdentifier.NYET:       nodeType = TreeNodeType.TreeNodeNyetPacket; i32Length = 1; break;
				case PacketIdentifier.STALL:      nodeType = TreeNodeType.TreeNodeStallPacket; i32Length = 1; break;
				case PacketIdentifier.PRE_or_ERR: nodeType = TreeNodeType.TreeNodePrePacket; i32Length = 1; break;
				default:                          nodeType = TreeNodeType.TreeNodeInvalidPacket; i32Length = abyPacket.Length; break;
			}
			if ((i32Length == 0) ? abyPacket.Length < 3 : abyPacket.Length != i32Length)
			{
				nodeType = TreeNodeType.TreeNodeInvalidPacket;
			}

			byte[] abyData = new byte[abyPacket.Length - 1];
			Array.Copy(abyPacket, 1, abyData, 0, abyData.Length);
			ParsedNode packet = new ParsedNode(nodeType, m_linkSpeed, m_i64PacketAtmStreamPosition, m_i64PacketTimestamp, abyData);

			// High speed sends each frame number in eight microframes.
			if (nodeType == TreeNodeType.TreeNodeSofPacket && m_linkSpeed == LinkSpeed.HighSpeed)
			{
				int i32FrameNo = abyData[0] | ((abyData[1] & 0x07) << 8);
				m_byMicroFrameNo = (i32FrameNo == m_i32FrameNo) ? (byte)(m_byMicroFrameNo + 1) : (byte)0;
				m_i32FrameNo = i32FrameNo;
				packet.m_byMicroFrameNo = m_byMicroFrameNo;
			}
			m_AddPacket(packet);
		}
		//--------------------------------------------------------------------------------------------
		// IN = [PRE] IN [DATAx] [handshake]; OUT and SETUP = [PRE] token [PRE] DATAx [handshake];
		// PING = PING handshake; SPLIT = SPLIT and the transaction it splits.
		//--------------------------------------------------------------------------------------------
		private void m_AddPacket(ParsedNode packet)
		{
			ParsedNode tokenPacket = (m_transaction == null) ? null : m_transaction.FindChildNode(s_aTokenPacketTypes);
			bool bDataRead = (m_transaction != null) && (m_transaction.FindChildNode(s_aDataPacketTypes) != null);

			switch (packet.m_nodeType)
			{
				case TreeNodeType.TreeNodeInPacket:
				case TreeNodeType.TreeNodeOutPacket:
				case TreeNodeType.TreeNodeSetupPacket:
				case TreeNodeType.TreeNodePingPacket:
					if (m_transaction != null && m_transaction.m_nodeType == TreeNodeType.TreeNodeSplitTransaction && tokenPacket == null)
					{
						m_transaction.m_alChildNodes.Add(packet);
						return;
					}
					ParsedNode prePacket = m_prePacket;
					m_prePacket = null;
					m_EndTransaction();
					m_transaction = new ParsedNode((packet.m_nodeType == TreeNodeType.TreeNodeInPacket) ? TreeNodeType.TreeNodeInTransaction :
						(packet.m_nodeType == TreeNodeType.TreeNodeOutPacket) ? TreeNodeType.TreeNodeOutTransaction :
						(packet.m_nodeType == TreeNodeType.TreeNodeSetupPacket) ? TreeNodeType.TreeNodeSetupTransaction :
						TreeNodeType.TreeNodePingTransaction, (prePacket != null) ? prePacket : packet);
					if (prePacket != null) m_transaction.m_alChildNodes.Add(packet);
					return;

				case TreeNodeType.TreeNodeSplitPacket:
					m_EndTransaction();
					m_transaction = new ParsedNode(TreeNodeType.TreeNodeSplitTransaction, packet);
					return;

				case TreeNodeType.TreeNodePrePacket:
					if (tokenPacket != null && bDataRead == false &&
						(tokenPacket.m_nodeType == TreeNodeType.TreeNodeOutPacket || tokenPacket.m_nodeType == TreeNodeType.TreeNodeSetupPacket))
					{
						m_transaction.m_alChildNodes.Add(packet);
						return;
					}
					m_EndTransaction();
					m_prePacket = packet;
					return;

				case TreeNodeType.TreeNodeData0Packet:
				case TreeNodeType.TreeNodeData1Packet:
				case TreeNodeType.TreeNodeData2Packet:
				case TreeNodeType.TreeNodeMDataPacket:
					if (tokenPacket != null && bDataRead == false && tokenPacket.m_nodeType != TreeNodeType.TreeNodePingPacket)
					{
						m_transaction.m_alChildNodes.Add(packet);
						return;
					}
					break;

				case TreeNodeType.TreeNodeAckPacket:
				case TreeNodeType.TreeNodeNakPacket:
				case TreeNodeType.TreeNodeNyetPacket:
				case TreeNodeType.TreeNodeStallPacket:
					if (tokenPacket != null)
					{
						m_transaction.m_alChildNodes.Add(packet);
						m_EndTransaction();
						return;
					}
					break;
			}

			// SOF, invalid, or a packet outside any transaction.
			m_EndTransaction();
			m_AddItem(packet);
		}
		//--------------------------------------------------------------------------------------------
		//--------------------------------------------------------------------------------------------
		private void m_EndTransaction()
		{
			ParsedNode prePacket = m_prePacket;
			ParsedNode transaction = m_transaction;
			m_prePacket = null;
			m_transaction = null;
			if (prePacket != null) m_AddItem(prePacket);
			if (transaction != null)
			{
				m_SetInterface(transaction);
				m_AddItem(transaction);
			}
		}
		//--------------------------------------------------------------------------------------------
		// A SETUP starts a device request; the data- and status-stage IN and OUT transactions to the
		// same device and endpoint join it, NAK retries included, until the status stage is
		// acknowledged, a STALL, a new SETUP, or a reset or (re)connection.
		//--------------------------------------------------------------------------------------------
		private void m_AddItem(ParsedNode itemNode)
		{
			ParsedNode deviceRequest = null;
			foreach (ParsedNode openDeviceRequest in m_alDeviceRequests)
			{
				if (itemNode.TokenPacket != null && openDeviceRequest.Device == itemNode.Device && openDeviceRequest.Endpoint == itemNode.Endpoint)
				{
					deviceRequest = openDeviceRequest;
				}
			}

			switch (itemNode.m_nodeType)
			{
				case TreeNodeType.TreeNodeSetupTransaction:
					if (deviceRequest != null) m_CloseDeviceRequest(deviceRequest);
					deviceRequest = new ParsedNode(TreeNodeType.TreeNodeDeviceRequest, itemNode);
					deviceRequest.m_bClosed = false;
					m_alDeviceRequests.Add(deviceRequest);
					m_AddTopLevelNode(deviceRequest);
					return;

				case TreeNodeType.TreeNodeInTransaction:
				case TreeNodeType.TreeNodeOutTransaction:
					if (deviceRequest == null) break;
					deviceRequest.m_alChildNodes.Add(itemNode);
					bool bStatusStage = (itemNode.m_nodeType == TreeNodeType.TreeNodeOutTransaction) == m_IsStatusStageOut(deviceRequest);
					if (itemNode.Status == "STALL" || (itemNode.Status == "ACK" && bStatusStage))
					{
						if (itemNode.Status == "ACK") m_UpdateDevice(deviceRequest);
						m_CloseDeviceRequest(deviceRequest);
					}
					return;

				case TreeNodeType.TreeNodeDeviceReset:
				case TreeNodeType.TreeNodeDeviceDisconnected:
				case TreeNodeType.TreeNodeLsDeviceConnection:
				case TreeNodeType.TreeNodeFsOrHsDeviceConnection:
				case TreeNodeType.TreeNodeDeviceChirp:
					while (m_alDeviceRequests.Count > 0)
					{
						m_CloseDeviceRequest((ParsedNode)m_alDeviceRequests[0]);
					}
					break;
			}
			m_AddTopLevelNode(itemNode);
		}
		//--------------------------------------------------------------------------------------------
		// The status stage is an OUT only after IN data (bmRequestType bit 7 and a wLength).
		//--------------------------------------------------------------------------------------------
		private static bool m_IsStatusStageOut(ParsedNode deviceRequest)
		{
			byte[] abySetup = ((ParsedNode)deviceRequest.m_alChildNodes[0]).Payload;
			return abySetup.Length == 8 && (abySetup[0] & 0x80) != 0 && (abySetup[6] | abySetup[7]) != 0;
		}
		//--------------------------------------------------------------------------------------------
		//--------------------------------------------------------------------------------------------
		private void m_CloseDeviceRequest(ParsedNode deviceRequest)
		{
			deviceRequest.m_bClosed = true;
			m_alDeviceRequests.Remove(deviceRequest);
		}
		//--------------------------------------------------------------------------------------------
		// A completed GET_DESCRIPTOR of a configuration keeps it with its interfaces and endpoints;
		// SET_CONFIGURATION and SET_INTERFACE select which are in use. Until then the first
		// configuration read and alternate setting 0 are.
		//--------------------------------------------------------------------------------------------
		private void m_UpdateDevice(ParsedNode deviceRequest)
		{
			byte[] abySetup = ((ParsedNode)deviceRequest.m_alChildNodes[0]).Payload;
			if (abySetup.Length != 8) return;

			Device device = m_aDevices[deviceRequest.Device];
			if (abySetup[0] == 0x80 && abySetup[1] == (byte)StandardRequestCode.GetDescriptor && abySetup[3] == (byte)DescriptorType.Configuration)
			{
				Configuration configuration = m_ReadConfiguration(m_GetDataStage(deviceRequest));
				if (configuration == null) return;
				if (device == null)
				{
					device = new Device(deviceRequest.m_linkSpeed.ToString(), 0);
					m_aDevices[deviceRequest.Device] = device;
				}
				device.Configurations[configuration.ConfigurationValue] = configuration;
				if (device.CurrentConfiguration == 0 || device.CurrentConfiguration == configuration.ConfigurationValue)
				{
					m_SelectConfiguration(device, configuration.ConfigurationValue);
				}
			}
			else if (device == null)
			{
				return;
			}
			else if (abySetup[0] == 0x00 && abySetup[1] == (byte)StandardRequestCode.SetConfiguration)
			{
				m_SelectConfiguration(device, abySetup[2]);
			}
			else if (abySetup[0] == 0x01 && abySetup[1] == (byte)StandardRequestCode.SetInterface)
			{
				Configuration configuration = device.Configurations[device.CurrentConfiguration] as Configuration;
				Interface intface = (configuration == null) ? null : configuration.Interfaces[String.Format("{0}_{1}", abySetup[4], abySetup[2])] as Interface;
				if (intface != null) m_SelectInterface(device, intface);
			}
		}
		//--------------------------------------------------------------------------------------------
		// The configuration descriptor, then each interface descriptor with the endpoint descriptors
		// after it; null when the data is no configuration.
		//--------------------------------------------------------------------------------------------
		private static Configuration m_ReadConfiguration(byte[] abyData)
		{
			if (abyData.Length < 2 || abyData[1] != (byte)DescriptorType.Configuration) return null;

			Configuration configuration = new Configuration();
			for (int i32Offset = 0; abyData.Length - i32Offset >= 2 && abyData[i32Offset] >= 2; i32Offset += abyData[i32Offset])
			{
				byte[] abyDescriptor = new byte[Math.Min(abyData[i32Offset], abyData.Length - i32Offset)];
				Array.Copy(abyData, i32Offset, abyDescriptor, 0, abyDescriptor.Length);
				switch ((DescriptorType)abyDescriptor[1])
				{
					case DescriptorType.Configuration:
						configuration.InitFromDescriptorData(abyDescriptor);
						break;
					case DescriptorType.Interface:
						Interface intface = new Interface();
						intface.InitFromDescriptorData(abyDescriptor);
						configuration.CurrentInterface = String.Format("{0}_{1}", intface.InterfaceNumber, intface.AlternateSetting);
						configuration.Interfaces[configuration.CurrentInterface] = intface;
						break;
					case DescriptorType.Endpoint:
						Interface currentInterface = configuration.Interfaces[configuration.CurrentInterface] as Interface;
						if (currentInterface == null) break;
						Endpoint endpoint = new Endpoint();
						endpoint.InitFromDescriptorData(abyDescriptor);
						currentInterface.Endpoints[endpoint.EndpointAddress] = endpoint;
						break;
				}
			}
			return configuration;
		}
		//--------------------------------------------------------------------------------------------
		// The device's endpoint table holds, by endpoint address, the interface in use that has it.
		//--------------------------------------------------------------------------------------------
		private static void m_SelectConfiguration(Device device, byte byConfigurationValue)
		{
			device.CurrentConfiguration = byConfigurationValue;
			device.Endpoints.Clear();
			Configuration configuration = device.Configurations[byConfigurationValue] as Configuration;
			if (configuration == null) return;
			foreach (Interface intface in configuration.Interfaces.Values)
			{
				if (intface.AlternateSetting == 0) m_SelectInterface(device, intface);
			}
		}
		//--------------------------------------------------------------------------------------------
		//--------------------------------------------------------------------------------------------
		private static void m_SelectInterface(Device device, Interface intface)
		{
			foreach (byte byEndpointAddress in new ArrayList(device.Endpoints.Keys))
			{
				if (((Interface)device.Endpoints[byEndpointAddress]).InterfaceNumber == intface.InterfaceNumber)
				{
					device.Endpoints.Remove(byEndpointAddress);
				}
			}
			foreach (byte byEndpointAddress in intface.Endpoints.Keys)
			{
				device.Endpoints[byEndpointAddress] = intface;
			}
		}
		//--------------------------------------------------------------------------------------------
		// The interface that has the endpoint a transaction addresses (IN 0x80 | endpoint, OUT
		// endpoint), and whether that endpoint is isochronous; endpoint 0 and unknown endpoints
		// stay interface 0 and not isochronous.
		//--------------------------------------------------------------------------------------------
		private void m_SetInterface(ParsedNode transaction)
		{
			ParsedNode tokenPacket = transaction.TokenPacket;
			if (tokenPacket == null || transaction.Endpoint == 0 || m_aDevices[transaction.Device] == null) return;

			byte byEndpointAddress = (byte)(transaction.Endpoint | ((tokenPacket.m_nodeType == TreeNodeType.TreeNodeInPacket) ? 0x80 : 0));
			Interface intface = m_aDevices[transaction.Device].Endpoints[byEndpointAddress] as Interface;
			if (intface == null) return;
			Endpoint endpoint = (Endpoint)intface.Endpoints[byEndpointAddress];
			transaction.m_byInterface = tokenPacket.m_byInterface = intface.InterfaceNumber;
			transaction.m_bIsoTransaction = tokenPacket.m_bIsoTransaction = (endpoint.Attributes_TransferType == EndpointTransferType.Isochronous);
		}
		//--------------------------------------------------------------------------------------------
		// Consecutive like IN, OUT or PING transactions (same device, endpoint and status), SOFs or
		// SE0s share a container, which the first unlike top-level item closes.
		//--------------------------------------------------------------------------------------------
		private void m_AddTopLevelNode(ParsedNode node)
		{
			if (m_containerNode != null)
			{
				ParsedNode firstNode = (ParsedNode)m_containerNode.m_alChildNodes[0];
				if (firstNode.m_nodeType == node.m_nodeType && firstNode.Device == node.Device &&
					firstNode.Endpoint == node.Endpoint && firstNode.Status == node.Status)
				{
					m_containerNode.m_alChildNodes.Add(node);
					return;
				}
				m_containerNode.m_bClosed = true;
				m_containerNode = null;
			}

			TreeNodeType containerType = m_GetContainerType(node.m_nodeType);
			if (containerType != node.m_nodeType)
			{
				m_containerNode = new ParsedNode(containerType, node);
				m_containerNode.m_bClosed = false;
				node = m_containerNode;
			}
			m_alTopLevelNodes.Add(node);
		}
		//--------------------------------------------------------------------------------------------
		// The container for a node type, or the type itself if it has none.
		//--------------------------------------------------------------------------------------------
		private static TreeNodeType m_GetContainerType(TreeNodeType nodeType)
		{
			switch (nodeType)
			{
				case TreeNodeType.TreeNodeInTransaction:   return TreeNodeType.TreeNodeInTransactionContainer;
				case TreeNodeType.TreeNodeOutTransaction:  return TreeNodeType.TreeNodeOutTransactionContainer;
				case TreeNodeType.TreeNodePingTransaction: return TreeNodeType.TreeNodePingTransactionContainer;
				case TreeNodeType.TreeNodeSofPacket:       return TreeNodeType.TreeNodeSofPacketContainer;
				case TreeNodeType.TreeNodeSe0Object:
				case TreeNodeType.TreeNodeKeepAlive:
				case TreeNodeType.TreeNodeDeviceReset:     return TreeNodeType.TreeNodeSe0Container;
				default:                                   return nodeType;
			}
		}
		#endregion

		#region Writing
		//--------------------------------------------------------------------------------------------
		// Publishes the top-level nodes in the order they started, each once it is closed and every
		// message its nodes read is in Temp.atm, then the Temp.tnp records that can no longer be
		// preceded by one of a node still unpublished.
		//--------------------------------------------------------------------------------------------
		private void m_PublishTopLevelNodes()
		{
			while (m_alTopLevelNodes.Count > 0)
			{
				ParsedNode node = (ParsedNode)m_alTopLevelNodes[0];
				if (node.m_bClosed == false || m_IsWaiting(node)) break;
				m_alTopLevelNodes.RemoveAt(0);
				m_WriteTopLevelNode(node);
			}

			long i64TimestampLimit = (m_alTopLevelNodes.Count > 0) ? ((ParsedNode)m_alTopLevelNodes[0]).m_i64Timestamp : long.MaxValue;
			int i32Count = 0;
			while (i32Count < m_alTnpNodes.Count && ((ParsedNode)m_alTnpNodes[i32Count]).m_i64Timestamp <= i64TimestampLimit)
			{
				ParsedNode tnpNode = (ParsedNode)m_alTnpNodes[i32Count++];
				m_bwTnpStream.Write(tnpNode.m_i64Timestamp);
				m_bwTnpStream.Write((byte)tnpNode.m_nodeType);
				foreach (int i32Index in tnpNode.m_ai32TreeNodePath)
				{
					m_bwTnpStream.Write(i32Index);
				}
			}
			if (i32Count == 0) return;
			m_bwTnpStream.Flush();

			// The .npi entries point at the records just written.
			long i64TnpStreamPosition = m_i64TnpRecordCount * 25;
			for (int i = 0; i < i32Count; i++, i64TnpStreamPosition += 25)
			{
				foreach (int i32Category in m_GetNodeFinderCategories((ParsedNode)m_alTnpNodes[i]))
				{
					m_abwNpiStreams[i32Category].Write(i64TnpStreamPosition);
				}
			}
			foreach (BinaryWriter bwNpiStream in m_abwNpiStreams)
			{
				bwNpiStream.Flush();
			}
			m_alTnpNodes.RemoveRange(0, i32Count);
			m_i64TnpRecordCount += i32Count;
		}
		//--------------------------------------------------------------------------------------------
		//--------------------------------------------------------------------------------------------
		private bool m_IsWaiting(ParsedNode node)
		{
			foreach (ParsedNode waitingNode in m_alWaitingNodes)
			{
				if (waitingNode == node || node.m_alChildNodes.Contains(waitingNode)) return true;
			}
			return false;
		}
		//--------------------------------------------------------------------------------------------
		// Writes the node and its children to Temp.nds, then its offset to Temp.tni.
		//--------------------------------------------------------------------------------------------
		private void m_WriteTopLevelNode(ParsedNode node)
		{
			// A container of one shows as the item itself.
			if (node.m_alChildNodes.Count == 1 && m_GetContainerType(((ParsedNode)node.m_alChildNodes[0]).m_nodeType) == node.m_nodeType)
			{
				node = (ParsedNode)node.m_alChildNodes[0];
			}
			if (m_IsHidden(node, true)) return;

			NodeObject nodeObject = m_WriteNode(node, new int[] { m_i32TopLevelNodeCount, -1, -1, -1 }, 1);
			m_bwNdsStream.Flush();
			m_bwTniStream.Write(nodeObject.NdsStreamPosition);
			m_bwTniStream.Flush();
			m_i32TopLevelNodeCount++;

			foreach (ParsedNode writtenNode in m_alWrittenNodes)
			{
				// The payload search looks through every data packet with data bytes.
				if (Array.IndexOf(s_aDataPacketTypes, writtenNode.m_nodeType) >= 0 && writtenNode.m_abyData.Length > 2)
				{
					foreach (int i32Index in writtenNode.m_ai32TreeNodePath)
					{
						m_bwDtpStream.Write(i32Index);
					}
				}

				// Sorted by time; on equal times a parent stays before its children.
				int i = m_alTnpNodes.Count;
				while (i > 0 && ((ParsedNode)m_alTnpNodes[i - 1]).m_i64Timestamp > writtenNode.m_i64Timestamp)
				{
					i--;
				}
				m_alTnpNodes.Insert(i, writtenNode);
			}
			m_alWrittenNodes.Clear();
			m_bwDtpStream.Flush();

			if (node.m_nodeType == TreeNodeType.TreeNodeDeviceRequest)
			{
				m_UpdateDiscoveredDevices(node);
			}
		}
		//--------------------------------------------------------------------------------------------
		// Children first, as a record never changes once written; hidden children are left out.
		//--------------------------------------------------------------------------------------------
		private NodeObject m_WriteNode(ParsedNode node, int[] ai32TreeNodePath, int i32Depth)
		{
			node.m_ai32TreeNodePath = ai32TreeNodePath;
			m_alWrittenNodes.Add(node);

			ArrayList alChildNodeObjects = new ArrayList();
			foreach (ParsedNode childNode in node.m_alChildNodes)
			{
				if (m_IsHidden(childNode, false)) continue;
				int[] ai32ChildTreeNodePath = (int[])ai32TreeNodePath.Clone();
				ai32ChildTreeNodePath[i32Depth] = alChildNodeObjects.Count;
				alChildNodeObjects.Add(m_WriteNode(childNode, ai32ChildTreeNodePath, i32Depth + 1));
			}
			return new NodeObject(m_bwNdsStream, node.m_nodeType, node.m_linkSpeed, node.m_byInterface, node.m_bIsoTransaction, node.m_byMicroFrameNo,
				node.m_i64AtmStreamPosition, alChildNodeObjects);
		}
		//--------------------------------------------------------------------------------------------
		// NodeFilterForm's bits, then the device and endpoint lists; a container goes with its
		// first child, as all its children are alike.
		//--------------------------------------------------------------------------------------------
		private bool m_IsHidden(ParsedNode node, bool bTopLevel)
		{
			uint ui32Filters = 0;
			switch (node.m_nodeType)
			{
				case TreeNodeType.TreeNodeSofPacket:
				case TreeNodeType.TreeNodeSofPacketContainer:     ui32Filters = 1u; break;
				case TreeNodeType.TreeNodeKeepAlive:              ui32Filters = 2u; break;
				case TreeNodeType.TreeNodeDeviceReset:            ui32Filters = 4u; break;
				case TreeNodeType.TreeNodeLsDeviceConnection:
				case TreeNodeType.TreeNodeFsOrHsDeviceConnection:
				case TreeNodeType.TreeNodeDeviceDisconnected:
				case TreeNodeType.TreeNodeHsIdle:                 ui32Filters = 8u; break;
				case TreeNodeType.TreeNodeDeviceChirp:
				case TreeNodeType.TreeNodeHostChirp:              ui32Filters = 16u; break;
				case TreeNodeType.TreeNodeDeviceRequest:
					byte[] abySetup = ((ParsedNode)node.m_alChildNodes[0]).Payload;
					int i32RequestType = (abySetup.Length == 8) ? (abySetup[0] >> 5) & 0x03 : 0;
					ui32Filters = 32u | ((i32RequestType == (int)RequestType.Class) ? 64u : 0) | ((i32RequestType == (int)RequestType.Vendor) ? 128u : 0) |
						(m_IsDeviceRequestIncomplete(node) ? 256u : 0);
					break;
				case TreeNodeType.TreeNodeOutTransaction:
					ui32Filters = (bTopLevel ? 512u : 0) | ((node.Status == "NAK") ? 1024u : 0) | ((node.Status == "Incomplete") ? 2048u : 0);
					break;
				case TreeNodeType.TreeNodeInTransaction:
					ui32Filters = (bTopLevel ? 4096u : 0) | ((node.Status == "NAK") ? 8192u : 0) | ((node.Status == "Incomplete") ? 16384u : 0);
					break;
				case TreeNodeType.TreeNodePingTransaction:        ui32Filters = 32768u; break;
				case TreeNodeType.TreeNodeSplitTransaction:       ui32Filters = 65536u; break;
				case TreeNodeType.TreeNodeInvalidPacket:          ui32Filters = 131072u; break;
				case TreeNodeType.TreeNodeOtgVBusChange:          ui32Filters = 262144u; break;
				case TreeNodeType.TreeNodeOtgHnpEvent:            ui32Filters = 524288u; break;
				case TreeNodeType.TreeNodeOtgSrpEvent:            ui32Filters = 1048576u; break;
				case TreeNodeType.TreeNodeInTransactionContainer:
				case TreeNodeType.TreeNodeOutTransactionContainer:
				case TreeNodeType.TreeNodePingTransactionContainer:
				case TreeNodeType.TreeNodeSe0Container:
					return m_IsHidden((ParsedNode)node.m_alChildNodes[0], bTopLevel);
			}
			if ((m_ui32ActiveFilters & ui32Filters) != 0) return true;

			// Traffic is hidden when its device is listed and its endpoint too; an empty list
			// stands for all.
			bool bNoDeviceIdFilters = (m_aui64DeviceIdFilters[0] | m_aui64DeviceIdFilters[1]) == 0;
			int i32Device = node.Device;
			if (i32Device < 0 || (bNoDeviceIdFilters && m_ui16EndpointFilters == 0)) return false;
			return (bNoDeviceIdFilters || ((m_aui64DeviceIdFilters[i32Device / 64] >> (i32Device % 64)) & 1) != 0) &&
				(m_ui16EndpointFilters == 0 || ((m_ui16EndpointFilters >> node.Endpoint) & 1) != 0);
		}
		//--------------------------------------------------------------------------------------------
		// As TreeNodeDeviceRequest.Status says "Incomplete".
		//--------------------------------------------------------------------------------------------
		private static bool m_IsDeviceRequestIncomplete(ParsedNode deviceRequest)
		{
			byte[] abySetup = ((ParsedNode)deviceRequest.m_alChildNodes[0]).Payload;
			if (abySetup.Length == 8 && abySetup[0] == 0x80 && abySetup[1] == (byte)StandardRequestCode.GetDescriptor &&
				abySetup[3] == (byte)DescriptorType.Device && m_GetDataStage(deviceRequest).Length < 18)
			{
				return true;
			}
			string strLastStatus = ((ParsedNode)deviceRequest.m_alChildNodes[deviceRequest.m_alChildNodes.Count - 1]).Status;
			return deviceRequest.m_alChildNodes.Count < 2 || (strLastStatus != "ACK" && strLastStatus != "STALL");
		}
		//--------------------------------------------------------------------------------------------
		// The bytes of the acknowledged IN transactions of a device request.
		//--------------------------------------------------------------------------------------------
		private static byte[] m_GetDataStage(ParsedNode deviceRequest)
		{
			MemoryStream msDataStage = new MemoryStream();
			foreach (ParsedNode transaction in deviceRequest.m_alChildNodes)
			{
				if (transaction.m_nodeType == TreeNodeType.TreeNodeInTransaction && transaction.Status == "ACK")
				{
					byte[] abyPayload = transaction.Payload;
					msDataStage.Write(abyPayload, 0, abyPayload.Length);
				}
			}
			return msDataStage.ToArray();
		}
		//--------------------------------------------------------------------------------------------
		//--------------------------------------------------------------------------------------------
		private static int[] m_GetNodeFinderCategories(ParsedNode node)
		{
			int i32Category = s_ai32NodeFinderCategories[(int)node.m_nodeType];
			if (node.m_nodeType == TreeNodeType.TreeNodeDeviceRequest)
			{
				byte[] abySetup = ((ParsedNode)node.m_alChildNodes[0]).Payload;
				int i32RequestType = (abySetup.Length == 8) ? (abySetup[0] >> 5) & 0x03 : 3;
				i32Category = (i32RequestType == (int)RequestType.Class) ? 32 : (i32RequestType == (int)RequestType.Vendor) ? 33 : (i32RequestType == 3) ? 45 :
					(abySetup[1] < s_ai32StandardRequestCategories.Length) ? s_ai32StandardRequestCategories[abySetup[1]] : 45;
			}
			else if (node.m_nodeType == TreeNodeType.TreeNodeStreamMarker)
			{
				i32Category = (node.m_abyData[0] == 224) ? 52 : (node.m_abyData[0] == 208) ? 53 : (node.m_abyData[0] == 209) ? 54 : 55;
			}
			if (i32Category < 0) return new int[0];

			int i32ParentCategory = 0;
			foreach (int i32ParentCandidate in s_ai32ParentNodeFinderCategories)
			{
				if (i32ParentCandidate <= i32Category) i32ParentCategory = i32ParentCandidate;
			}
			return (i32ParentCategory == i32Category) ? new int[] { i32Category } : new int[] { i32ParentCategory, i32Category };
		}
		//--------------------------------------------------------------------------------------------
		// A GET_DESCRIPTOR of the device descriptor writes the device's temp.ddi record, with the
		// path of that request; one of a string descriptor it names updates the record's strings.
		//--------------------------------------------------------------------------------------------
		private void m_UpdateDiscoveredDevices(ParsedNode deviceRequest)
		{
			byte[] abySetup = ((ParsedNode)deviceRequest.m_alChildNodes[0]).Payload;
			if (abySetup.Length != 8 || abySetup[0] != 0x80 || abySetup[1] != (byte)StandardRequestCode.GetDescriptor) return;

			int i32Device = deviceRequest.Device;
			byte[] abyDescriptor = m_GetDataStage(deviceRequest);
			byte[] abyDeviceDescriptor = m_aabyDeviceDescriptors[i32Device];
			if (abySetup[3] == (byte)DescriptorType.Device && abyDescriptor.Length >= 12)
			{
				// Kept 18 bytes long, so string indexes not captured read as 0.
				abyDeviceDescriptor = new byte[18];
				Array.Copy(abyDescriptor, abyDeviceDescriptor, Math.Min(18, abyDescriptor.Length));
				m_aabyDeviceDescriptors[i32Device] = abyDeviceDescriptor;
				m_aai32DeviceRequestPaths[i32Device] = deviceRequest.m_ai32TreeNodePath;
			}
			else if (abySetup[3] == (byte)DescriptorType.String && abySetup[2] != 0)
			{
				m_htStrings[(i32Device << 8) | abySetup[2]] = new UnicodeStringDescriptor(abyDescriptor).String_Value;
				if (abyDeviceDescriptor == null || (abySetup[2] != abyDeviceDescriptor[14] && abySetup[2] != abyDeviceDescriptor[15])) return;
			}
			else
			{
				return;
			}
			if (abyDeviceDescriptor == null) return;

			m_abySequenceNumbers[i32Device]++;
			m_bwDdiStream.BaseStream.Position = i32Device * (long)m_i32DdiRecordLength;
			m_bwDdiStream.Write((byte)i32Device);
			m_bwDdiStream.Write((byte)1);
			m_bwDdiStream.Write(m_abySequenceNumbers[i32Device]);
			m_bwDdiStream.Write((ushort)0);
			m_WriteDdiString(i32Device, abyDeviceDescriptor[14]);
			m_WriteDdiString(i32Device, abyDeviceDescriptor[15]);
			foreach (int i32Index in m_aai32DeviceRequestPaths[i32Device])
			{
				m_bwDdiStream.Write(i32Index);
			}
			m_bwDdiStream.Write(BitConverter.ToUInt16(abyDeviceDescriptor, 8));
			m_bwDdiStream.Write(BitConverter.ToUInt16(abyDeviceDescriptor, 10));
			m_bwDdiStream.Flush();
		}
		//--------------------------------------------------------------------------------------------
		// A 256-byte NUL-terminated ASCII field, empty for a string not captured.
		//--------------------------------------------------------------------------------------------
		private void m_WriteDdiString(int i32Device, byte byIndex)
		{
			string strValue = m_htStrings[(i32Device << 8) | byIndex] as string;
			byte[] abyValue = Encoding.ASCII.GetBytes((strValue == null) ? "" : strValue);
			byte[] abyField = new byte[256];
			Array.Copy(abyValue, abyField, Math.Min(255, abyValue.Length));
			m_bwDdiStream.Write(abyField);
		}
		//--------------------------------------------------------------------------------------------
		// Shared for reading, so the views can open it while it is written.
		//--------------------------------------------------------------------------------------------
		private static BinaryWriter m_CreateFile(string strFileName)
		{
			return new BinaryWriter(new FileStream(strFileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite));
		}
		//--------------------------------------------------------------------------------------------
		//--------------------------------------------------------------------------------------------
		private void m_CloseFiles()
		{
			if (m_brAtmStream == null) return;
			m_brAtmStream.Close();
			m_bwNdsStream.Close();
			m_bwTniStream.Close();
			m_bwTnpStream.Close();
			m_bwDdiStream.Close();
			m_bwDtpStream.Close();
			foreach (BinaryWriter bwNpiStream in m_abwNpiStreams)
			{
				bwNpiStream.Close();
			}
			m_brAtmStream = null;
		}
		#endregion
	}
}

/*
 * Defines the tree nodes for bus events, OTG events, handshake packets and invalid packets. Each
 * node supplies the column text (_Item, Device, Status, Speed, Payload and the rest) and fills a
 * details panel and a hex viewer panel. Several nodes load extra state lazily in InitState: they
 * lock the shared message reader, seek from the node's stream position, read further
 * AnalyzerMessage records, then set m_bInitialized so later calls reuse the result. Members that
 * depend on that state call InitState first. TreeNodeSe0Container takes its label, details, speed
 * and time from its first child node.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using Infralution.Controls.VirtualTree;

namespace BRIVIREN.UsbAnalyzer
{
	/// <summary>
	/// TreeNodeDeviceDisconnected.
	/// </summary>
	public class TreeNodeDeviceDisconnected : BusEvent
	{
		public TreeNodeDeviceDisconnected(BinaryReader brNdsStream, BinaryReader brAtmStream) : base(brNdsStream, brAtmStream) { }

		/// <summary>
		/// Shows a fixed embedded RTF resource; the node carries no decoded fields of its own.
		/// </summary>
		public override void DisplayDetailsPane(Panel detailsPanel)
		{
            string rtfResourceName = "BRIVIREN.UsbAnalyzer.Resources.DeviceDisconnected.rtf";
		new RtfDetailsForm(detailsPanel, rtfResourceName, "Device Disconnected");
		}

		public override void DisplayHexViewerPane(Panel hexViewerPanel)
		{
		// Null data and null second argument: this node has no bytes to show in the hex viewer.
		new HexViewerForm(hexViewerPanel, null, null);
		}

		public override string _Item { get { return "Device Disconnected"; } }
		/// <summary>
		/// Only _Item has text for this node; every other column is an empty string.
		/// </summary>
		public override string Device { get { return ""; } }
		public override string Endpoint { get { return ""; } }
		public override string Interface { get { return ""; } }
		public override string Status { get { return ""; } }
		public override string Speed { get { return ""; } }
		public override string Payload { get { return ""; } }
	}

	/// <summary>
	/// TreeNodeSe0Object.
	/// </summary>
	public class TreeNodeSe0Object : BusEvent
	{
		/// <summary>
		/// Chooses which of three labels and RTF resources the node uses. TreeNodeKeepAlive and
		/// TreeNodeSe0Object are tested explicitly, and any other value is treated as a device
		/// reset.
		/// </summary>
		private TreeNodeType m_treeNodeType;
		/// <summary>
		/// The message found by InitState whose timestamp ends the interval measured in _Item.
		/// </summary>
		private AnalyzerMessage m_nextMsg;
		public TreeNodeSe0Object(BinaryReader brNdsStream, BinaryReader brAtmStream, TreeNodeType treeNodeType) : base(brNdsStream, brAtmStream)
		{
		m_treeNodeType = treeNodeType;
		}

		public override void DisplayDetailsPane(Panel detailsPanel)
		{
		String rtfResourceName;
		if (m_treeNodeType == TreeNodeType.TreeNodeKeepAlive)
		{
			rtfResourceName = "BRIVIREN.UsbAnalyzer.Resources.KeepAlive.rtf";
			new RtfDetailsForm(detailsPanel, rtfResourceName, "Keep-Alive");
		}
		else if (m_treeNodeType == TreeNodeType.TreeNodeSe0Object)
		{
			rtfResourceName = "BRIVIREN.UsbAnalyzer.Resources.Se0.rtf";
			new RtfDetailsForm(detailsPanel, rtfResourceName, "SE0");
		}
		else // DeviceReset
		{
			rtfResourceName = "BRIVIREN.UsbAnalyzer.Resources.DeviceReset.rtf";
			new RtfDetailsForm(detailsPanel, rtfResourceName, "Device Reset");
		}
		}

		public override void DisplayHexViewerPane(Panel hexViewerPanel)
		{
		new HexViewerForm(hexViewerPanel, null, null);
		}

		/// <summary>
		/// The reader is shared by many nodes, so the lock serialises its seeks and reads. The
		/// m_bInitialized test is inside the lock so the scan runs once even when two threads
		/// arrive together. Position is set explicitly because other nodes may have moved the
		/// shared reader since.
		/// </summary>
		protected override void InitState()
		{
		lock (m_brAtmStream)
		{
			if (m_bInitialized == false)
			{
			base.InitState();

			// Jump to second member message.
			m_brAtmStream.BaseStream.Position = m_i64NodeAtmStreamPosition + 10;

			// Skips messages until the end-of-stream marker or an RxCmd message whose byData has
			// at least one bit of 0x33 set. If the marker is hit first, m_nextMsg is the marker
			// and its timestamp is what _Item uses.
			do
			{
				m_nextMsg = AnalyzerMessage.CreateFromStream(m_brAtmStream);
			} while (m_nextMsg.IsEndOfStreamMarker() == false && (m_nextMsg.payLoadType != PayLoadType.RxCmd ||
				(m_nextMsg.byData & 0x33) == 0));

			m_bInitialized = true;
			}
		}
		}

		public override string _Item
		{
		get 
		{ 
			InitState();

			// Keep-Alive nodes return a fixed label and never use the measured interval.
			if (m_treeNodeType == TreeNodeType.TreeNodeKeepAlive)
			return "Keep-Alive";

			long i64LeaderAbsTsTicks = base.GetRawTimestamp();
			long i64MemberAbsTsTicks = m_nextMsg.i64AbsoluteTimeStampTicks;

			// The interval runs from this node's own raw timestamp to the timestamp of the message
			// InitState found.
			long i64DeltaTicks = i64MemberAbsTsTicks - i64LeaderAbsTsTicks;

			// The label depends on both the node type and the delta. For a DeviceReset node, a
			// delta of 200 gives "Device Reset (...)", but a delta of 100 fails both tests and is
			// labelled "SE0 (...)". For an SE0 node, only a delta of 180000 or more yields "Device
			// Reset (...)".
			if (m_treeNodeType == TreeNodeType.TreeNodeDeviceReset && 
				i64DeltaTicks >= 150L)
				return String.Format("Device Reset ({0})", new UsbTimestamp(i64DeltaTicks).FormattedTwoUnits);
			else if (i64DeltaTicks >= 180000L)
				return String.Format("Device Reset ({0})", new UsbTimestamp(i64DeltaTicks).FormattedTwoUnits);
			else
				return String.Format("SE0 ({0})", new UsbTimestamp(i64DeltaTicks).FormattedTwoUnits); 
		}
		}
		public override string Device { get { return ""; } }
		public override string Endpoint { get { return ""; } }
		public override string Interface { get { return ""; } }
		public override string Status { get { return ""; } }
		public override string Speed { get { return ""; } }
		public override string Payload { get { return ""; } }
	}

	/// <summary>
	/// OtgEvent.
	/// </summary>
	public abstract class OtgEvent : TreeNodeObject
	{
		public OtgEvent(BinaryReader brNdsStream, BinaryReader brAtmStream) : base(brNdsStream, brAtmStream) { }
	}

	/// <summary>
	/// TreeNodeOtgVBusChange.
	/// </summary>
	public class TreeNodeOtgVBusChange : OtgEvent
	{
		public TreeNodeOtgVBusChange(BinaryReader brNdsStream, BinaryReader brAtmStream) : base(brNdsStream, brAtmStream) { }

		public override void DisplayDetailsPane(Panel detailsPanel)
		{
		string rtfResourceName = "BRIVIREN.UsbAnalyzer.Resources.OtgVBusChange.rtf";
		new RtfDetailsForm(detailsPanel, rtfResourceName, "OTG VBus Change");
		}

		public override void DisplayHexViewerPane(Panel hexViewerPanel)
		{
		new HexViewerForm(hexViewerPanel, null, null);
		}

		public override string _Item
		{
		get
		{
			InitState();

			// Keeps only the two bits covered by 0x0C. The result is always 0x00, 0x04, 0x08 or
			// 0x0C, so the switch never reaches its default.
			byte byStatus = (byte)(m_msg.byData & 0x0C);

			switch (byStatus)
			{
			case 0x00:
				return "VBus Off (VBus < VB_SESS_END)";
			case 0x04:
				return "Session End (VB_SESS_END <= VBus < VB_SESS_VLD)";
			case 0x08:
				return "Session Start (VB_SESS_VLD <= VBus < VA_VBUS_VLD)";
			case 0x0C:
				return "VBus On (VBus >= VA_VBUS_VLD)";
			default:
				return "";
			}
		}
		}
		public override string Device { get { return ""; } }
		public override string Endpoint { get { return ""; } }
		public override string Interface { get { return ""; } }
		public override string Status { get { return ""; } }
		public override string Speed { get { return ""; } }
		public override string Payload { get { return ""; } }
	}

	/// <summary>
	/// TreeNodeOtgSrpEvent.
	/// </summary>
	public class TreeNodeOtgSrpEvent : OtgEvent
	{
		public TreeNodeOtgSrpEvent(BinaryReader brNdsStream, BinaryReader brAtmStream) : base(brNdsStream, brAtmStream) { }

		public override void DisplayDetailsPane(Panel detailsPanel)
		{
		string rtfResourceName = "BRIVIREN.UsbAnalyzer.Resources.OtgSrpEventSessionRequest.rtf";
		new RtfDetailsForm(detailsPanel, rtfResourceName, "OTG Session Request");
		}

		public override void DisplayHexViewerPane(Panel hexViewerPanel)
		{
		new HexViewerForm(hexViewerPanel, null, null);
		}

		public override string _Item { get { return "OTG Session Request"; } }
		public override string Device { get { return ""; } }
		public override string Endpoint { get { return ""; } }
		public override string Interface { get { return ""; } }
		public override string Status { get { return ""; } }
		public override string Speed { get { return ""; } }
		public override string Payload { get { return ""; } }
	}

	/// <summary>
	/// TreeNodeOtgHnpEvent.
	/// </summary>
	public class TreeNodeOtgHnpEvent : OtgEvent
	{
		public TreeNodeOtgHnpEvent(BinaryReader brNdsStream, BinaryReader brAtmStream) : base(brNdsStream, brAtmStream) { }

		public override void DisplayDetailsPane(Panel detailsPanel)
		{
		string rtfResourceName = "BRIVIREN.UsbAnalyzer.Resources.OtgHnpHostChanged.rtf";
		new RtfDetailsForm(detailsPanel, rtfResourceName, "OTG Host Negotiation Protocol");
		}

		public override void DisplayHexViewerPane(Panel hexViewerPanel)
		{
		new HexViewerForm(hexViewerPanel, null, null);
		}

		public override string _Item 
		{
		get { return "OTG HNP (Host-role changed)"; }
		}
		public override string Device { get { return ""; } }
		public override string Endpoint { get { return ""; } }
		public override string Interface { get { return ""; } }
		public override string Status { get { return ""; } }
		public override string Speed { get { return ""; } }
		public override string Payload { get { return ""; } }
	}

	/// <summary>
	/// TreeNodeSe0Container.
	/// </summary>
	public class TreeNodeSe0Container : TreeNodeObject
	{
		/// <summary>
		/// Groups consecutive Keep-Alive, SE0 or device reset nodes. Every member reads
		/// ChildTreeNodes[0], so the container needs at least one child before any of them is
		/// called.
		/// </summary>
		public TreeNodeSe0Container(BinaryReader brNdsStream, BinaryReader brAtmStream) : base(brNdsStream, brAtmStream) { }

		/// <summary>
		/// The container reports the first child's timestamp and stream position as its own.
		/// </summary>
		public override long GetRawTimestamp()
		{
		TreeNodeObject tnoFirstChildNode = (TreeNodeObject)ChildTreeNodes[0];
		return tnoFirstChildNode.GetRawTimestamp();
		}

		public override long GetNodeAtmStreamPosition()
		{
		TreeNodeObject tnoFirstChildNode = (TreeNodeObject)this.ChildTreeNodes[0];
		return tnoFirstChildNode.GetNodeAtmStreamPosition();
		}

		public override void DisplayDetailsPane(Panel detailsPanel)
		{
		String rtfResourceName;
		// The kind is decided by searching the first child's _Item text, so it follows the child's
		// delta-based label. A DeviceReset child with a delta under 150 reads "SE0 (...)" and
		// makes the container show the SE0 resource.
		if (((TreeNodeObject)this.ChildTreeNodes[0])._Item.Contains("Keep-Alive"))
		{
			rtfResourceName = "BRIVIREN.UsbAnalyzer.Resources.KeepAliveContainer.rtf";
			new RtfDetailsForm(detailsPanel, rtfResourceName, "Consecutive Keep-Alives");
		}
		else if (((TreeNodeObject)this.ChildTreeNodes[0])._Item.Contains("SE0"))
		{
			rtfResourceName = "BRIVIREN.UsbAnalyzer.Resources.Se0Container.rtf";
			new RtfDetailsForm(detailsPanel, rtfResourceName, "Consecutive SE0s");
		}
		else // DeviceReset
		{
			rtfResourceName = "BRIVIREN.UsbAnalyzer.Resources.DeviceResetContainer.rtf";
			new RtfDetailsForm(detailsPanel, rtfResourceName, "Consecutive Device Resets");
		}
		}

		public override void DisplayHexViewerPane(Panel hexViewerPanel)
		{
		new HexViewerForm(hexViewerPanel, null, null);
		}

		public override string _Item
		{
		get
		{
			// The count uses n0 grouping; for example, 1234 SE0 children give "SE0s (1,234)" under
			// a comma-grouping culture.
			if (((TreeNodeObject)ChildTreeNodes[0])._Item.Contains("Keep-Alive"))
			return String.Format("Keep-Alives ({0:n0})", ChildTreeNodes.Count);
			else if (((TreeNodeObject)ChildTreeNodes[0])._Item.Contains("SE0"))
			return String.Format("SE0s ({0:n0})", ChildTreeNodes.Count);
			else // DeviceReset
			return String.Format("Device Resets ({0:n0})", ChildTreeNodes.Count);
		}
		}
		public override string Device { get { return ""; } }
		public override string Endpoint { get { return ""; } }
		public override string Interface { get { return ""; } }
		public override string Status { get { return ""; } }
		/// <summary>
		/// Speed and Time are taken from the first child; the other columns are empty.
		/// </summary>
		public override string Speed { get { return ((TreeNodeObject)ChildTreeNodes[0]).Speed; } }
		public override string Payload { get { return ""; } }
		public override string Time { get { return ((TreeNodeObject)ChildTreeNodes[0]).Time; } }
	}

	/// <summary>
	/// TreeNodeHsIdle.
	/// </summary>
	public class TreeNodeHsIdle : BusEvent
	{
		public TreeNodeHsIdle(BinaryReader brNdsStream, BinaryReader brAtmStream) : base(brNdsStream, brAtmStream) { }

		public override void DisplayDetailsPane(Panel detailsPanel)
		{
		string rtfResourceName = "BRIVIREN.UsbAnalyzer.Resources.HSIdle.rtf";
		new RtfDetailsForm(detailsPanel, rtfResourceName, "HS Idle");
		}

		public override void DisplayHexViewerPane(Panel hexViewerPanel)
		{
		new HexViewerForm(hexViewerPanel, null, null);
		}

		public override string _Item { get { return "HS Idle"; } }
		public override string Device { get { return ""; } }
		public override string Endpoint { get { return ""; } }
		public override string Interface { get { return ""; } }
		public override string Status { get { return ""; } }
		public override string Speed { get { return ""; } }
		public override string Payload { get { return ""; } }
	}

	/// <summary>
	/// AckPacket.
	/// </summary>
	public class TreeNodeAckPacket : HandShakePacket
	{
		public TreeNodeAckPacket(BinaryReader brNdsStream, BinaryReader brAtmStream) : base(brNdsStream, brAtmStream) { }

		public override void DisplayDetailsPane(Panel detailsPanel)
		{
		ArrayList alRows = new ArrayList();
		// Row columns are name, value, decimal and hex of the PID byte; 210 and D2 are the same
		// value.
		alRows.Add(new DataGridItem("PID", "ACK", "210", "D2"));

		new PacketDetailsForm(detailsPanel, alRows, "ACK Packet Details");
		}

		public override void DisplayHexViewerPane(Panel hexViewerPanel)
		{
		new HexViewerForm(hexViewerPanel, null, null);
		}

		public override string _Item { get { return "ACK Packet"; } }
		public override string Device { get { return ""; } }
		public override string Endpoint { get { return ""; } }
		public override string Interface { get { return ""; } }
		public override string Status { get { return "ACK"; } }
		public override string Payload { get { return ""; } }
	}

	/// <summary>
	/// NakPacket.
	/// </summary>
	public class TreeNodeNakPacket : HandShakePacket
	{
		public TreeNodeNakPacket(BinaryReader brNdsStream, BinaryReader brAtmStream) : base(brNdsStream, brAtmStream) { }

		public override void DisplayDetailsPane(Panel detailsPanel)
		{
		ArrayList alRows = new ArrayList();
		// As in the ACK node, the decimal and hex columns hold one value: 90 is 0x5A.
		alRows.Add(new DataGridItem("PID", "NAK", "90", "5A"));

		new PacketDetailsForm(detailsPanel, alRows, "NAK Packet Details");
		}

		public override void DisplayHexViewerPane(Panel hexViewerPanel)
		{
		new HexViewerForm(hexViewerPanel, null, null);
		}

		public override string _Item { get { return "NAK Packet"; } }
		public override string Device { get { return ""; } }
		public override string Endpoint { get { return ""; } }
		public override string Interface { get { return ""; } }
		public override string Status { get { return "NAK"; } }
		public override string Payload { get { return ""; } }
	}

	/// <summary>
	/// NyetPacket.
	/// </summary>
	public class TreeNodeNyetPacket : HandShakePacket
	{
		public TreeNodeNyetPacket(BinaryReader brNdsStream, BinaryReader brAtmStream) : base(brNdsStream, brAtmStream) { }

		public override void DisplayDetailsPane(Panel detailsPanel)
		{
		ArrayList alRows = new ArrayList();
		// 150 and 0x96 are the same PID value shown in two bases.
		alRows.Add(new DataGridItem("PID", "NYET", "150", "96"));

		new PacketDetailsForm(detailsPanel, alRows, "NYET Packet Details");
		}

		public override void DisplayHexViewerPane(Panel hexViewerPanel)
		{
		new HexViewerForm(hexViewerPanel, null, null);
		}

		public override string _Item { get { return "NYET Packet"; } }
		public override string Device { get { return ""; } }
		public override string Endpoint { get { return ""; } }
		public override string Interface { get { return ""; } }
		public override string Status { get { return "NYET"; } }
		public override string Payload { get { return ""; } }
	}

	/// <summary>
	/// StallPacket.
	/// </summary>
	public class TreeNodeStallPacket : HandShakePacket
	{
		public TreeNodeStallPacket(BinaryReader brNdsStream, BinaryReader brAtmStream) : base(brNdsStream, brAtmStream) { }

		public override void DisplayDetailsPane(Panel detailsPanel)
		{
		ArrayList alRows = new ArrayList();
		// 30 and 0x1E are the same PID value shown in two bases.
		alRows.Add(new DataGridItem("PID", "STALL", "30", "1E"));

		new PacketDetailsForm(detailsPanel, alRows, "STALL Packet Details");
		}

		public override void DisplayHexViewerPane(Panel hexViewerPanel)
		{
		new HexViewerForm(hexViewerPanel, null, null);
		}

		public override string _Item { get { return "STALL Packet"; } }
		public override string Device { get { return ""; } }
		public override string Endpoint { get { return ""; } }
		public override string Interface { get { return ""; } }
		public override string Status { get { return "STALL"; } }
		public override string Payload { get { return ""; } }
	}

	/// <summary>
	/// TreeNodeDeviceChirp.
	/// </summary>
	public class TreeNodeDeviceChirp : BusEvent
	{
		/// <summary>
		/// The first Event-type message after this node's first message; its byData decides Status,
		/// Speed and the RTF resource.
		/// </summary>
		private AnalyzerMessage m_nextEventMsg;
		public TreeNodeDeviceChirp(BinaryReader brNdsStream, BinaryReader brAtmStream) : base(brNdsStream, brAtmStream) { }

		protected override void InitState()
		{
		lock (m_brAtmStream)
		{
			if (m_bInitialized == false)
			{
			base.InitState();

			// Jump to second member message.
			m_brAtmStream.BaseStream.Position = m_i64NodeAtmStreamPosition + 10;

			// Reads forward until a message of type Event appears. The loop checks only the
			// payload type and has no end-of-stream test.
			do
			{
				m_nextEventMsg = AnalyzerMessage.CreateFromStream(m_brAtmStream);
			} while (m_nextEventMsg.payLoadType != PayLoadType.Event);

			m_bInitialized = true;
			}
		}
		}

		public override void DisplayDetailsPane(Panel detailsPanel)
		{
		InitState();

		// A byData of 22 selects the OK resource; any other value selects the timeout resource.
		string rtfResourceName = m_nextEventMsg.byData == 22 ? "BRIVIREN.UsbAnalyzer.Resources.DeviceChirpOk.rtf" : "BRIVIREN.UsbAnalyzer.Resources.DeviceChirpTimeout.rtf";

		new RtfDetailsForm(detailsPanel, rtfResourceName, "Device Chirp");
		}

		public override void DisplayHexViewerPane(Panel hexViewerPanel)
		{
		new HexViewerForm(hexViewerPanel, null, null);
		}

		public override string _Item { get { return "Device Chirp"; } }
		/// <summary>
		/// Device is always "0" for this node.
		/// </summary>
		public override string Device { get { return "0"; } }
		public override string Endpoint { get { return ""; } }
		public override string Interface { get { return ""; } }
		public override string Status 
		{ 
		get
		{
			InitState();

			// Status and Speed use the same test: 22 gives "OK" and "HS", anything else gives
			// "Timeout" and "FS".
			if (m_nextEventMsg.byData != 22)
			return "Timeout";
			else
			return "OK";
		}
		}
		public override string Speed 
		{ 
		get
		{
			InitState();

			if (m_nextEventMsg.byData != 22)
			return "FS";
			else
			return "HS"; 
		}
		}
		public override string Payload { get { return ""; } }
	}

	/// <summary>
	/// TreeNodeInvalidPacket.
	/// </summary>
	public class TreeNodeInvalidPacket : TreeNodeObject
	{
		/// <summary>
		/// Holds the payload bytes as boxed byte values, in stream order, once InitState has run.
		/// </summary>
		private ArrayList m_alPayload = new ArrayList();
		public TreeNodeInvalidPacket(BinaryReader brNdsStream, BinaryReader brAtmStream) : base(brNdsStream, brAtmStream) { }

		protected override void InitState()
		{
		lock (m_brAtmStream)
		{
			if (m_bInitialized == false)
			{
			base.InitState();

			// Starts at the node's own position rather than 10 past it, so the node's first
			// message is collected when it is of type Data.
			m_brAtmStream.BaseStream.Position = m_i64NodeAtmStreamPosition;

			AnalyzerMessage nextMsg = AnalyzerMessage.CreateFromStream(m_brAtmStream);
				
			// Collects consecutive Data messages and stops at the first message of any other type,
			// which is read but not stored.
			while (nextMsg.payLoadType == PayLoadType.Data)
			{
				m_alPayload.Add(nextMsg.byData);
				nextMsg = AnalyzerMessage.CreateFromStream(m_brAtmStream);
			}

			m_bInitialized = true;
			}
		}
		}

		public override void DisplayDetailsPane(Panel detailsPanel)
		{
		string rtfResourceName = "BRIVIREN.UsbAnalyzer.Resources.InvalidPacket.rtf";
		new RtfDetailsForm(detailsPanel, rtfResourceName, "Invalid Packet");
		}

		public override void DisplayHexViewerPane(Panel hexViewerPanel)
		{
		InitState();

		// ToArray(typeof(byte)) works because every element added was a byte taken from byData.
		byte[] abyData = (byte[])m_alPayload.ToArray(typeof(byte));
		new HexViewerForm(hexViewerPanel, abyData, null);
		}

		public override string _Item { get { return "Invalid Packet"; } }
		public override string Device { get { return ""; } }
		public override string Endpoint { get { return ""; } }
		public override string Interface { get { return ""; } }
		public override string Status { get { return "Invalid"; } }
		public override string Speed { get { return ""; } }
		public override string Payload 
		{ 
		get
		{
			InitState();

			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			// For bytes 0x01 and 0xAB this builds "01 AB " and returns "2 bytes (01 AB)"; one byte
			// gives the singular "byte", and an empty list gives "No data".
			int byteCount = m_alPayload.Count;

			for (int i = 0; i < byteCount; i++)
			sb.AppendFormat("{0:X2} ", m_alPayload[i]);

			if (byteCount > 0)
			{
			// Drops the trailing space left by the last AppendFormat.
			sb.Length = sb.Length-1;
			return String.Format("{0} byte{1} ({2})", byteCount, byteCount == 1 ? "" : "s", sb);
			}
			else
			return "No data";
		}
		}
	}

	/// <summary>
	/// TreeNodeHostChirp.
	/// </summary>
	public class TreeNodeHostChirp : BusEvent
	{
		/// <summary>
		/// The first Event-type message after this node's first message; its byData decides Status,
		/// Speed and the RTF resource.
		/// </summary>
		private AnalyzerMessage m_nextEventMsg;
		public TreeNodeHostChirp(BinaryReader brNdsStream, BinaryReader brAtmStream) : base(brNdsStream, brAtmStream) { }

		protected override void InitState()
		{
		lock (m_brAtmStream)
		{
			if (m_bInitialized == false)
			{
			base.InitState();

			// Jump to second member message.
			m_brAtmStream.BaseStream.Position = m_i64NodeAtmStreamPosition + 10;

			// Reads forward until a message of type Event appears, using the same scan as the
			// device chirp node.
			do
			{
				m_nextEventMsg = AnalyzerMessage.CreateFromStream(m_brAtmStream);
			} while (m_nextEventMsg.payLoadType != PayLoadType.Event);

			m_bInitialized = true;
			}
		}
		}

		public override void DisplayDetailsPane(Panel detailsPanel)
		{
		InitState();

		// A byData of 25 selects the OK resource; any other value selects the timeout resource.
		string rtfResourceName = m_nextEventMsg.byData == 25 ? "BRIVIREN.UsbAnalyzer.Resources.HostChirpOk.rtf" : "BRIVIREN.UsbAnalyzer.Resources.HostChirpTimeout.rtf";

		new RtfDetailsForm(detailsPanel, rtfResourceName, "Host Chirp");
		}

		public override void DisplayHexViewerPane(Panel hexViewerPanel)
		{
		new HexViewerForm(hexViewerPanel, null, null);
		}

		public override string _Item { get { return "Host Chirp"; } }
		public override string Device { get { return "0"; } }
		public override string Endpoint { get { return ""; } }
		public override string Interface { get { return ""; } }
		public override string Status 
		{ 
		get
		{
			InitState();

			// Status and Speed share the test against 25: a match gives "OK" and "HS", anything
			// else gives "Timeout" and "FS".
			if (m_nextEventMsg.byData != 25)
			return "Timeout";
			else
			return "OK";
		}
		}
		public override string Speed 
		{ 
		get
		{
			InitState();

			if (m_nextEventMsg.byData != 25)
			return "FS";
			else
			return "HS"; 
		}
		}
		public override string Payload { get { return ""; } }
	}
} //end namespace BRIVIREN.UsbAnalyzer

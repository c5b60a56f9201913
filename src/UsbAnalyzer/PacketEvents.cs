/*
 * Decodes SPLIT and SOF token packets for the analyzer tree. Each node lazily reads its packet
 * bytes in InitState: it locks the shared reader, seeks 10 bytes past the node's stream position
 * and takes one byte from each following AnalyzerMessage. The bytes are then split into bit fields
 * and checked against a CRC-5 from CrcCalculator. The results fill the details grid, the hex
 * viewer and the column text, so every member that reads the bytes calls InitState first.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using Infralution.Controls.VirtualTree;

namespace BRIVIREN.UsbAnalyzer
{
    /// <summary>
    /// Pairs an AnalyzerMessage with the stream position passed in alongside it.
    /// </summary>
    internal class Packet
    {
        private AnalyzerMessage m_msg;
        private long m_i64NodeAtmStreamPosition;

        public Packet(AnalyzerMessage msg, long i64NodeAtmStreamPosition)
        {
            m_msg = msg;
            m_i64NodeAtmStreamPosition = i64NodeAtmStreamPosition;
        }
    }

	/// <summary>
	/// TokenPacket.
	/// </summary>
	public abstract class TokenPacket : TreeNodeObject
	{
		public TokenPacket(BinaryReader brNdsStream, BinaryReader brAtmStream) : base(brNdsStream, brAtmStream) { }
	}

	/// <summary>
	/// TreeNodeSplitPacket.
	/// </summary>
	public class TreeNodeSplitPacket : TokenPacket
	{
		/// <summary>
		/// The three bytes that follow the PID, filled in stream order by InitState.
		/// </summary>
		private byte[] m_abyPacketData = new byte[3];

		public TreeNodeSplitPacket(BinaryReader brNdsStream, BinaryReader brAtmStream) : base(brNdsStream, brAtmStream) { }

		protected override void InitState()
		{
		lock (m_brAtmStream)
		{
			if (m_bInitialized == false)
			{
			base.InitState();

			m_brAtmStream.BaseStream.Position = m_i64NodeAtmStreamPosition+10;

			// Each AnalyzerMessage supplies one byte, so three messages are read for the three
			// packet bytes.
			for(int i = 0; i < 3; i++)
			{
				AnalyzerMessage msg = AnalyzerMessage.CreateFromStream(m_brAtmStream);
				m_abyPacketData[i] = msg.byData;
			}

			m_bInitialized = true;
			}
		}
		}

		public override void DisplayDetailsPane(Panel detailsPanel)
		{
		InitState();

		// Bit layout: byte 0 holds the hub address in bits 0-6 and S/C in bit 7; byte 1 holds the
		// port in bits 0-6 and S in bit 7. Byte 2 holds E in bit 0, the endpoint type in bits 1-2
		// and the CRC-5 in bits 3-7. For byte 2 = 0xB5, e = 1, et = 2 and crc5 = 22.
		byte hubaddr = (byte)((m_abyPacketData[0]) & 0x7F);
		byte sc = (byte)(((m_abyPacketData[0]) >> 7) & 0x1);
		byte portAddr = (byte)((m_abyPacketData[1]) & 0x7F);
		byte s = (byte)(((m_abyPacketData[1]) >> 7) & 0x1);
		byte e = (byte)((m_abyPacketData[2]) & 0x1);
		byte et = (byte)(((m_abyPacketData[2]) >> 1) & 0x3);
		byte crc5 = (byte)((m_abyPacketData[2]) >> 3);

		// The CRC is recomputed over all three bytes and compared with the stored five bits.
		byte crc5Local = m_CalcCrc();
		bool bValid = (crc5 == crc5Local);

		string splitEndpointType = "";

		// There is no default case, so an et value that matches none of the four cases leaves the
		// type string empty.
		switch ((EndpointTransferType)et)
		{
			case EndpointTransferType.Control: 
				splitEndpointType = "Control"; 
				break;
			case EndpointTransferType.Isochronous: 
				splitEndpointType = "Isochronous"; 
				break;
			case EndpointTransferType.Bulk: 
				splitEndpointType = "Bulk"; 
				break;
			case EndpointTransferType.Interrupt: 
				splitEndpointType = "Interrupt"; 
				break;
		}

		ArrayList alRows = new ArrayList();
				alRows.Add(new DataGridItem("PID", "SPLIT", "120", "78"));
		alRows.Add(new DataGridItem("Hub address", String.Format("{0:n0}", hubaddr), 
			String.Format("{0:n0}", hubaddr), String.Format("{0:X2}", hubaddr)));
		alRows.Add(new DataGridItem("Start/Complete", 
					String.Format("{0}", sc == 1 ? "Complete Split" : "Start Split"), string.Format("{0:n0}",sc), string.Format("{0:X1}",sc)));
		alRows.Add(new DataGridItem("Port", String.Format("{0:n0}", portAddr),
			String.Format("{0:n0}", portAddr),  String.Format("{0:X2}", portAddr)));
			alRows.Add(new DataGridItem("S-field", string.Format("{0:n0}",s), string.Format("{0:n0}",s), string.Format("{0:X1}",s)));
			alRows.Add(new DataGridItem("E-field", string.Format("{0:n0}",e), string.Format("{0:n0}",e), string.Format("{0:X1}",e)));
			alRows.Add(new DataGridItem("Endpoint type", splitEndpointType,string.Format("{0:n0}",et), string.Format("{0:X2}",et)));
			alRows.Add(new DataGridItem("CRC-5", string.Format("{0}", bValid ? "Valid" : "Not valid!"),string.Format("{0:n0}",crc5), string.Format("{0:X2}",crc5)));

		new PacketDetailsForm(detailsPanel, alRows, "SPLIT Packet Details");
		}

		public override void DisplayHexViewerPane(Panel hexViewerPanel)
		{
		new HexViewerForm(hexViewerPanel, null, null);
		}

		public override string _Item { get { return "SPLIT Packet"; } }
		public override string Device { get { return ""; } }
		public override string Endpoint { get { return ""; } }
		public override string Interface { get { return ""; } }
		public override string Status { get { return ""; } }
		public override string Speed { get { return "HS"; } }
		public override string Payload { get { return ""; } }

		/// <summary>
		/// Returns the internal array itself, so changes made by a caller change this node's bytes.
		/// </summary>
		public byte[] GetRawData()
		{
		InitState();
		return m_abyPacketData;
		}

		private byte m_CalcCrc()
		{
		return CrcCalculator.CalcCrc5ForSplitPacket(m_abyPacketData[0], m_abyPacketData[1], m_abyPacketData[2]);
		}
	}

	/// <summary>
	/// TreeNodeSofPacket.
	/// </summary>
	public class TreeNodeSofPacket : TokenPacket
	{
		/// <summary>
		/// Holds the low eight bits of the frame number.
		/// </summary>
		private byte m_byFrameNoLo;
		/// <summary>
		/// Holds frame-number bits 8-10 in its low three bits and the CRC-5 in its top five bits.
		/// </summary>
		private byte m_byCrcAndFrameNoHi;

		public TreeNodeSofPacket(BinaryReader brNdsStream, BinaryReader brAtmStream) : base(brNdsStream, brAtmStream) { }

		protected override void InitState()
		{
		lock (m_brAtmStream)
		{
			if (m_bInitialized == false)
			{
			base.InitState();

			m_brAtmStream.BaseStream.Position = m_i64NodeAtmStreamPosition+10;

			m_byFrameNoLo = AnalyzerMessage.CreateFromStream(m_brAtmStream).byData;
			m_byCrcAndFrameNoHi = AnalyzerMessage.CreateFromStream(m_brAtmStream).byData;

			m_bInitialized = true;
			}
		}
		}

		public override void DisplayDetailsPane(Panel detailsPanel)
		{
		InitState();
		ushort frameNo = m_GetFrameNumber();
		byte crc = m_GetCrc();
		bool bValidCrc = (crc == m_CalcCrc());

		ArrayList alRows = new ArrayList();
			alRows.Add(new DataGridItem("PID", "SOF", "165", "A5"));
		alRows.Add(new DataGridItem("Frame number", 
			String.Format("{0:n0}", frameNo),
			String.Format("{0:n0}", frameNo),String.Format("{0:X3}", frameNo)));
		alRows.Add(new DataGridItem("CRC-5", 
			String.Format("{0}", bValidCrc ? "Valid" : "Not valid!"),string.Format("{0:n0}",crc),string.Format("{0:X2}",crc)));
		new PacketDetailsForm(detailsPanel, alRows, "Start of Frame Packet Details");
		}

		public override void DisplayHexViewerPane(Panel hexViewerPanel)
		{
		InitState();
		new HexViewerForm(hexViewerPanel, GetPayLoadBytes(), null);
		}

		public override string _Item { get { return "Start of Frame Packet"; } }
		public override string Device { get { return ""; } }
		public override string Endpoint { get { return ""; } }
		public override string Interface { get { return ""; } }
		public override string Status { get { return ""; } }
		public override string Payload 
		{ 
		get
		{
			InitState();
			// At high speed the microframe is appended after a dot; for example, frame 1332 and
			// microframe 3 give "1,332.3" under a comma-grouping culture.
			if (m_linkSpeed == LinkSpeed.HighSpeed)
			return String.Format("{0:n0}.{1}", m_GetFrameNumber(), m_byMicroFrameNo);
			else
			return String.Format("{0:n0}", m_GetFrameNumber());
		}
		}

		public override byte[] GetPayLoadBytes()
		{
		InitState();
		// Returns the two raw bytes in the order they were read, with the low frame byte first.
		return new byte[] { m_byFrameNoLo, m_byCrcAndFrameNoHi};
		}

		private ushort m_GetFrameNumber()
		{
		// Builds an 11-bit frame number. For lo = 0x34 and hi = 0xA5, (0xA5 & 7) = 5 gives 0x534 =
		// 1332, and the CRC is 0xA5 >> 3 = 20.
		return (ushort)(((m_byCrcAndFrameNoHi & 0x07) << 8) | m_byFrameNoLo);
		}

		private byte m_GetCrc()
		{
		return (byte)(m_byCrcAndFrameNoHi >> 3);
		}

		private byte m_CalcCrc()
		{
		return CrcCalculator.CalcCrc5ForSofPacket(m_GetFrameNumber());
		}
	}
} //end namespace BRIVIREN.UsbAnalyzer

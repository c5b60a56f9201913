/*
 * Builds the tree-node objects that present captured USB traffic, and the shared helpers they use.
 * The IN and OUT transaction containers group consecutive transactions and take every column and
 * byte array from their first child. Data-packet nodes read their bytes lazily from the shared
 * message stream and check the trailing CRC-16 with CrcCalculator. PRE and stream-marker nodes
 * show fixed text, and ApplicationState and LicenseManager hold process-wide static settings.
 * TreeNodePathItem and TreeNodePathRetriever turn a timestamp into a path of child indices by
 * binary-searching fixed 25-byte records in a temporary file.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Infralution.Controls.VirtualTree;

namespace BRIVIREN.UsbAnalyzer
{
 	/// <summary>
	/// Summary description for TreeNodeInTransactionContainer.
	/// </summary>
	public class TreeNodeInTransactionContainer : TreeNodeObject
	{
		public TreeNodeInTransactionContainer(BinaryReader brNdsStream, BinaryReader brAtmStream) : 
			   base(brNdsStream, brAtmStream)
		{
		}

        #region Public Methods
        /// <summary>
        /// Every member below reads ChildTreeNodes[0] or the last child, so a container must have
        /// at least one child before any of them is called. An empty container throws on its first
        /// access.
        /// </summary>
        public override long GetRawTimestamp()
        {
            // The container's timestamp is its first transaction's timestamp, so sorting or
            // searching by time places the group where its earliest member starts.
            TreeNodeObject firstInTransaction = (TreeNodeObject)ChildTreeNodes[0];
            return firstInTransaction.GetRawTimestamp();
        }

        public override long GetNodeAtmStreamPosition()
        {
            TreeNodeObject firstInTransaction = (TreeNodeObject)ChildTreeNodes[0];
            return firstInTransaction.GetNodeAtmStreamPosition();
        }
        public override void DisplayDetailsPane(Panel detailsPanel)
        {
            string strResourceName = "BRIVIREN.UsbAnalyzer.Resources.InTransactionContainer.rtf";
            new RtfDetailsForm(detailsPanel, strResourceName, "Consecutive IN Transactions");
        }
        public override void DisplayHexViewerPane(Panel hexViewerPanel)
        {
            new HexViewerForm(hexViewerPanel, GetPayLoadBytes(), null);
        }
        #endregion // IMPLEMENTATION OF ABSTRACT BASE CLASS FUNCTIONS

        #region Public Properties

        public override string _Item
        {
            get
            {
                // The count is formatted with n0, so 1500 children show as "IN Transactions
                // (1,500)" under an English culture. The group separator follows the current
                // culture.
                return String.Format("IN Transactions ({0:n0})", ChildTreeNodes.Count);
            }
        }

        public override string Device
        {
            get
            {
                // This cast, and the matching casts below, need every first child to be a
                // TreeNodeInTransaction; a child of another type throws InvalidCastException. The
                // container's row copies the first transaction's columns.
                return ((TreeNodeInTransaction)ChildTreeNodes[0]).Device;
            }
        }

        public override string Endpoint
        {
            get
            {
                return ((TreeNodeInTransaction)ChildTreeNodes[0]).Endpoint;
            }
        }

        public override string Interface
        {
            get
            {
                return ((TreeNodeInTransaction)ChildTreeNodes[0]).Interface;
            }
        }

        public override string Status
        {
            get
            {
                return ((TreeNodeInTransaction)ChildTreeNodes[0]).Status;
            }
        }

        public override string Speed
        {
            get
            {
                return ((TreeNodeInTransaction)ChildTreeNodes[0]).Speed;
            }
        }

        public override string Payload
        {
            get
            {
                return ((TreeNodeInTransaction)ChildTreeNodes[0]).Payload;
            }
        }

        public override string Time
        {
            get
            {
                return ((TreeNodeInTransaction)ChildTreeNodes[0]).Time;
            }
        }
        #endregion // HIERARCHYITEM IMPLEMENTATION

        public override byte[] GetPayLoadBytes()
        {
            return ((TreeNodeInTransaction)ChildTreeNodes[0]).GetPayLoadBytes();
        }

        /// <summary>
        /// Returns the most recently added child, the opposite end from the first child that
        /// supplies the container's own columns and timestamp.
        /// </summary>
        public TreeNodeInTransaction LastInTransaction
        {
            get
            {
                return (TreeNodeInTransaction)ChildTreeNodes[ChildTreeNodes.Count - 1];
            }
        }
	}

	/// <summary>
	/// Summary description for TreeNodeOutTransactionContainer.
	/// </summary>
	public class TreeNodeOutTransactionContainer : TreeNodeObject
	{
		public TreeNodeOutTransactionContainer(BinaryReader brNdsStream, BinaryReader brAtmStream) : 
			   base(brNdsStream, brAtmStream)
		{
		}

        #region Public Methods
        /// <summary>
        /// Mirrors the IN container: the timestamp and stream position are taken from the first
        /// child, which must exist.
        /// </summary>
        public override long GetRawTimestamp()
        {
            TreeNodeObject firstOutTransaction = (TreeNodeObject)ChildTreeNodes[0];
            return firstOutTransaction.GetRawTimestamp();
        }

        public override long GetNodeAtmStreamPosition()
        {
            TreeNodeObject firstOutTransaction = (TreeNodeObject)ChildTreeNodes[0];
            return firstOutTransaction.GetNodeAtmStreamPosition();
        }
        public override void DisplayDetailsPane(Panel detailsPanel)
        {
            string strResourceName = "BRIVIREN.UsbAnalyzer.Resources.OutTransactionContainer.rtf";
            new RtfDetailsForm(detailsPanel, strResourceName, "Consecutive OUT Transactions");
        }
        public override void DisplayHexViewerPane(Panel hexViewerPanel)
        {
            new HexViewerForm(hexViewerPanel, GetPayLoadBytes(), null);
        }
        #endregion // IMPLEMENTATION OF ABSTRACT BASE CLASS FUNCTIONS

        public override string _Item
        {
            get
            {
                return String.Format("OUT Transactions ({0:n0})", ChildTreeNodes.Count);
            }
        }

        public override string Device
        {
            get
            {
                // Like the IN container's casts, this needs the first child to be a
                // TreeNodeOutTransaction.
                return ((TreeNodeOutTransaction)ChildTreeNodes[0]).Device;
            }
        }

        public override string Endpoint
        {
            get
            {
                return ((TreeNodeOutTransaction)ChildTreeNodes[0]).Endpoint;
            }
        }

        public override string Interface
        {
            get
            {
                return ((TreeNodeOutTransaction)ChildTreeNodes[0]).Interface;
            }
        }

        public override string Status
        {
            get
            {
                return ((TreeNodeOutTransaction)ChildTreeNodes[0]).Status;
            }
        }

        public override string Speed
        {
            get
            {
                return ((TreeNodeOutTransaction)ChildTreeNodes[0]).Speed;
            }
        }

        public override string Payload
        {
            get
            {
                return ((TreeNodeOutTransaction)ChildTreeNodes[0]).Payload;
            }
        }

        public override string Time
        {
            get
            {
                return ((TreeNodeOutTransaction)ChildTreeNodes[0]).Time;
            }
        }

        public override byte[] GetPayLoadBytes()
        {
            return ((TreeNodeOutTransaction)ChildTreeNodes[0]).GetPayLoadBytes();
        }

        /// <summary>
        /// Last child of the group; with no children, the index Count - 1 becomes -1 and throws.
        /// </summary>
        public TreeNodeOutTransaction LastOutTransaction
        {
            get
            {
                return (TreeNodeOutTransaction)ChildTreeNodes[ChildTreeNodes.Count - 1];
            }
        }

	}
	/// <summary>
	/// Summary description for DataPacket.
	/// </summary>
	public abstract class DataPacket : TreeNodeObject
	{
		public DataPacket(BinaryReader brNdsStream, BinaryReader brAtmStream) : 
			   base(brNdsStream, brAtmStream)
		{
		}
	}

	/// <summary>
	/// Summary description for TreeNodeDataPacket.
	/// </summary>
	public abstract class TreeNodeDataPacket : DataPacket
	{
		/// <summary>
		/// Holds the packet's data bytes followed by the two CRC bytes. It stays null until
		/// InitState has run, which is why every reader below calls InitState first.
		/// </summary>
		protected byte[] m_abyDataAndCrc;
		protected string m_strSpeed = "";

		public TreeNodeDataPacket(BinaryReader brNdsStream, BinaryReader brAtmStream) : 
			   base(brNdsStream, brAtmStream)
		{
		}

		/// <summary>
		/// Parses the packet's bytes only once. Later calls see m_bInitialized set and return
		/// without touching the stream.
		/// </summary>
		protected override void InitState()
		{
		  // The message stream reader is locked because the parse seeks it and then reads several
		  // messages; another node's parse interleaving here would move the shared position.
		  lock (m_brAtmStream)
		  {
			if (!m_bInitialized)
			{
				base.InitState();
				
				// The parse starts ten bytes past the node's recorded stream position.
				// base.InitState has already run at this point.
				m_brAtmStream.BaseStream.Position = m_i64NodeAtmStreamPosition + 10;

				ArrayList arrayListByte = new ArrayList();
				AnalyzerMessage newMsg = AnalyzerMessage.CreateFromStream(m_brAtmStream);
				// Consecutive Data messages make up the packet. The first message of any other
				// type ends the loop; it has been read from the stream but is discarded.
				while (newMsg.payLoadType == PayLoadType.Data)
				{
					arrayListByte.Add(newMsg.byData);
					newMsg = AnalyzerMessage.CreateFromStream(m_brAtmStream);
				}

				// ToArray(typeof(byte)) needs every element to be a byte, so byData must be a byte
				// for this conversion to succeed.
				m_abyDataAndCrc = (byte[])arrayListByte.ToArray(typeof(byte));
				m_bInitialized = true;
			}
		  }
		}

        #region IMPLEMENTATION OF ABSTRACT BASE CLASS FUNCTIONS

		public override string Payload
		{
			get
			{
				InitState();

				StringBuilder sb = new StringBuilder();

				// The two CRC bytes are excluded. For example, 5 collected bytes give iDataLength
				// 3, and a packet of 0 or 1 bytes gives 0 and the "No data" text.
				int iDataLength = (m_abyDataAndCrc.Length >= 2)?m_abyDataAndCrc.Length - 2:0;
				// Only the first 1024 data bytes are rendered as hex, but the count in the
				// returned text is always the full data length.
				int iNumBytesForDisplay = (iDataLength < 1024) ?
										   iDataLength : 1024;
				int i;
				for (i = 0; i < iNumBytesForDisplay; i++)
				{
					sb.AppendFormat("{0:X2} ", m_abyDataAndCrc[i]);
				}
				if (iDataLength > 0)
				{
					// Each byte adds "XX ", so the last space is cut. For the 3 bytes 01 02 03 the
					// text becomes "3 bytes (01 02 03)", and a single byte reads "1 byte (..)".
					sb.Length -= 1; // remove trailing space character
					return String.Format("{0} byte{1} ({2})",
										 iDataLength,
										 iDataLength == 1 ? "": "s",
										 sb);
				}
				else
				{
					return "No data";
				}
			}
		}

        public override void DisplayHexViewerPane(Panel hexViewerPanel)
        {
            // The hex viewer is given only the data bytes from GetPayLoadBytes, without the CRC,
            // along with HighlightRange.
            new HexViewerForm(hexViewerPanel, GetPayLoadBytes(), HighlightRange);
        }
        public override byte[] GetPayLoadBytes()
        {
            InitState();
            // Drops the two CRC bytes; with fewer than two bytes there is no data, as in Payload.
            int iDataLength = (m_abyDataAndCrc.Length >= 2) ? m_abyDataAndCrc.Length - 2 : 0;
            byte[] abyPayLoad = new byte[iDataLength];
            Array.Copy(m_abyDataAndCrc, abyPayLoad, iDataLength);
            return abyPayLoad;
        }
        #endregion
	}

	/// <summary>
	/// Summary description for TreeNodeData0Packet.
	/// </summary>
	public class TreeNodeData0Packet : TreeNodeDataPacket
	{
		public TreeNodeData0Packet(BinaryReader brNdsStream, BinaryReader brAtmStream) : 
			   base(brNdsStream, brAtmStream)
		{
		}

		/// <summary>
		/// Needs at least two bytes in m_abyDataAndCrc, because the last two are read as the CRC. A
		/// shorter array throws IndexOutOfRangeException here.
		/// </summary>
		public override void DisplayDetailsPane(Panel detailsPanel)
		{
			InitState();

			// The CRC is stored low byte first. If the array ends in 0x34, 0x12, the given CRC is
			// 0x1234.
			ushort ui16GivenCrc = (ushort)((m_abyDataAndCrc[m_abyDataAndCrc.Length-1] << 8) | m_abyDataAndCrc[m_abyDataAndCrc.Length-2]);
			ushort ui16Length = (ushort)m_abyDataAndCrc.Length;
			// The CRC is computed over the data bytes only (Length - 2) and compared with the
			// stored value. A mismatch still shows the row, marked "Not valid!".
			ushort ui16Crc16 = CrcCalculator.CalcCrc16ForDataPacket(m_abyDataAndCrc, (uint)m_abyDataAndCrc.Length - 2);
			bool bValidCrc = (ui16GivenCrc == ui16Crc16);

			string strBytes = ((ui16Length - 2) == 1 ? "byte" : "bytes");

			ArrayList arrayListOfRows = new ArrayList();
            arrayListOfRows.Add(new DataGridItem("PID", "DATA0", "195", "C3"));
            // ui16Length counts the CRC bytes as well, so the data count shown is ui16Length - 2.
            // For example, 66 collected bytes are shown as 64 bytes.
            arrayListOfRows.Add(new DataGridItem("Data", String.Format("{0} {1}", (ui16Length - 2), strBytes), String.Format("{0} {1}", (ui16Length - 2), strBytes), String.Format("{0:X4} {1}", (ui16Length - 2), strBytes)));
            arrayListOfRows.Add(new DataGridItem("CRC-16", (bValidCrc) ? "Valid" : "Not valid!", String.Format("{0:n0}", ui16GivenCrc), String.Format("{0:X4}", ui16GivenCrc)));
			new PacketDetailsForm(detailsPanel, arrayListOfRows, "DATA0 Packet Details");
		}

		public override string _Item
		{
			get
			{
				return "DATA0 Packet";
			}
		}

		public override string Device
		{
			get
			{
				return "";
			}
		}

		public override string Endpoint
		{
			get
			{
				return "";
			}
		}

		public override string Interface
		{
			get
			{
				return "";
			}
		}

		public override string Status
		{
			get
			{
				return "";
			}
		}
	}

	/// <summary>
	/// Summary description for TreeNodeData1Packet.
	/// </summary>
	public class TreeNodeData1Packet : TreeNodeDataPacket
	{
		public TreeNodeData1Packet(BinaryReader brNdsStream, BinaryReader brAtmStream) : 
			   base(brNdsStream, brAtmStream)
		{
		}

		public override void DisplayDetailsPane(Panel detailsPanel)
		{
			// Same steps as the DATA0 details: the bytes must exist, the last two form the
			// low-byte-first CRC, and only the PID row text differs.
			InitState();

			ushort ui16GivenCrc = (ushort)((m_abyDataAndCrc[m_abyDataAndCrc.Length-1] << 8) | m_abyDataAndCrc[m_abyDataAndCrc.Length-2]);
			ushort ui16Length = (ushort)m_abyDataAndCrc.Length;
			ushort ui16Crc16 = CrcCalculator.CalcCrc16ForDataPacket(m_abyDataAndCrc, (uint)m_abyDataAndCrc.Length - 2);
			bool bValidCrc = (ui16GivenCrc == ui16Crc16);

			string strBytes = ((ui16Length - 2) == 1 ? "byte" : "bytes");

			ArrayList arrayListOfRows = new ArrayList();
            arrayListOfRows.Add(new DataGridItem("PID", "DATA1", "75", "4B"));
            arrayListOfRows.Add(new DataGridItem("Data", String.Format("{0} {1}", (ui16Length - 2), strBytes), String.Format("{0} {1}", (ui16Length - 2), strBytes), String.Format("{0:X4} {1}", (ui16Length - 2), strBytes)));
            arrayListOfRows.Add(new DataGridItem("CRC-16", (bValidCrc) ? "Valid" : "Not valid!", String.Format("{0:n0}", ui16GivenCrc), String.Format("{0:X4}", ui16GivenCrc)));
			new PacketDetailsForm(detailsPanel, arrayListOfRows, "DATA1 Packet Details");
		}

		public override string _Item
		{
			get
			{
				return "DATA1 Packet";
			}
		}

		public override string Device
		{
			get
			{
				return "";
			}
		}

		public override string Endpoint
		{
			get
			{
				return "";
			}
		}

		public override string Interface
		{
			get
			{
				return "";
			}
		}

		public override string Status
		{
			get
			{
				return "";
			}
		}
	}

	/// <summary>
	/// Summary description for TreeNodeData2Packet.
	/// </summary>
	public class TreeNodeData2Packet : TreeNodeDataPacket
	{
		public TreeNodeData2Packet(BinaryReader brNdsStream, BinaryReader brAtmStream) : 
			   base(brNdsStream, brAtmStream)
		{
		}

		public override void DisplayDetailsPane(Panel detailsPanel)
		{
			// Same CRC read and check as the DATA0 and DATA1 details, with at least two bytes
			// required; only the PID row changes.
			InitState();

			ushort ui16GivenCrc = (ushort)((m_abyDataAndCrc[m_abyDataAndCrc.Length-1] << 8) | m_abyDataAndCrc[m_abyDataAndCrc.Length-2]);
			ushort ui16Length = (ushort)m_abyDataAndCrc.Length;
			ushort ui16Crc16 = CrcCalculator.CalcCrc16ForDataPacket(m_abyDataAndCrc, (uint)m_abyDataAndCrc.Length - 2);
			bool bValidCrc = (ui16GivenCrc == ui16Crc16);

			string strBytes = ((ui16Length - 2) == 1 ? "byte" : "bytes");

			ArrayList arrayListOfRows = new ArrayList();
            arrayListOfRows.Add(new DataGridItem("PID", "DATA2", "135", "87"));
            arrayListOfRows.Add(new DataGridItem("Data", String.Format("{0} {1}", (ui16Length - 2), strBytes), String.Format("{0} {1}", (ui16Length - 2), strBytes), String.Format("{0:X4} {1}", (ui16Length - 2), strBytes)));
            arrayListOfRows.Add(new DataGridItem("CRC-16", (bValidCrc) ? "Valid" : "Not valid!", String.Format("{0:n0}", ui16GivenCrc), String.Format("{0:X4}", ui16GivenCrc)));
			new PacketDetailsForm(detailsPanel, arrayListOfRows, "DATA2 Packet Details");
		}

		public override string _Item
		{
			get
			{
				return "DATA2 Packet";
			}
		}

		public override string Device
		{
			get
			{
				return "";
			}
		}

		public override string Endpoint
		{
			get
			{
				return "";
			}
		}

		public override string Interface
		{
			get
			{
				return "";
			}
		}

		public override string Status
		{
			get
			{
				return "";
			}
		}
	}

	/// <summary>
	/// Summary description for TreeNodeMDataPacket.
	/// </summary>
	public class TreeNodeMDataPacket : TreeNodeDataPacket
	{
		public TreeNodeMDataPacket(BinaryReader brNdsStream, BinaryReader brAtmStream) : 
			   base(brNdsStream, brAtmStream)
		{
		}

		public override void DisplayDetailsPane(Panel detailsPanel)
		{
			// Same parse and CRC check as the other data packets; only the PID row and the form
			// title differ.
			InitState();

			ushort ui16GivenCrc = (ushort)((m_abyDataAndCrc[m_abyDataAndCrc.Length-1] << 8) | m_abyDataAndCrc[m_abyDataAndCrc.Length-2]);
			ushort ui16Length = (ushort)m_abyDataAndCrc.Length;
			ushort ui16Crc16 = CrcCalculator.CalcCrc16ForDataPacket(m_abyDataAndCrc, (uint)m_abyDataAndCrc.Length - 2);
			bool bValidCrc = (ui16GivenCrc == ui16Crc16);

			string strBytes = ((ui16Length - 2) == 1 ? "byte" : "bytes");

			ArrayList arrayListOfRows = new ArrayList();
            arrayListOfRows.Add(new DataGridItem("PID", "MDATA", "15", "0F"));
            arrayListOfRows.Add(new DataGridItem("Data", String.Format("{0} {1}", (ui16Length - 2), strBytes), String.Format("{0} {1}", (ui16Length - 2), strBytes), String.Format("{0:X4} {1}", (ui16Length - 2), strBytes)));
            arrayListOfRows.Add(new DataGridItem("CRC-16", (bValidCrc) ? "Valid" : "Not valid!", String.Format("{0:n0}", ui16GivenCrc), String.Format("{0:X4}", ui16GivenCrc)));
			new PacketDetailsForm(detailsPanel, arrayListOfRows, "MDATA Packet Details");
		}

		public override string _Item
		{
			get
			{
				return "MDATA Packet";
			}
		}

		public override string Device
		{
			get
			{
				return "";
			}
		}

		public override string Endpoint
		{
			get
			{
				return "";
			}
		}

		public override string Interface
		{
			get
			{
				return "";
			}
		}

		public override string Status
		{
			get
			{
				return "";
			}
		}
	}
	/// <summary>
	/// Summary description for TreeNodePrePacket.
	/// </summary>
	public class TreeNodePrePacket : TokenPacket
	{
		public TreeNodePrePacket(BinaryReader brNdsStream, BinaryReader brAtmStream) : 
			   base(brNdsStream, brAtmStream)
		{
		}
		
		/// <summary>
		/// Only a PID row is built. No bytes are read, so InitState is not needed here.
		/// </summary>
		public override void DisplayDetailsPane(Panel detailsPanel)
		{
			ArrayList arrayListOfRows = new ArrayList();
            arrayListOfRows.Add(new DataGridItem("PID", "PRE", "60", "3C"));
            new PacketDetailsForm(detailsPanel, arrayListOfRows, "PRE Packet Details");
		}

        public override void DisplayHexViewerPane(Panel hexViewerPanel)
        {
            // The PRE packet carries no payload bytes, so the hex viewer gets null for both the
            // bytes and the highlight.
            new HexViewerForm(hexViewerPanel, null, null);
        }

		public override string _Item
		{
			get
			{
				return "PRE Packet";
			}
		}

		public override string Device
		{
			get
			{
				return "";
			}
		}

		public override string Endpoint
		{
			get
			{
				return "";
			}
		}

		public override string Interface
		{
			get
			{
				return "";
			}
		}
		
		public override string Status
		{
			get
			{
				return "";
			}
		}
		
		public override string Speed
		{
			get
			{
				// The speed column always reads "FS" for this packet, whatever was captured.
				return "FS";
			}
		}

		public override string Payload
		{
			get
			{
				return "";
			}
		}
	}
	/// <summary>
	/// Summary description for TreeNodeStreamMarker.
	/// </summary>
	public class TreeNodeStreamMarker : TreeNodeObject
	{
		public TreeNodeStreamMarker(BinaryReader brNdsStream, BinaryReader brAtmStream) : 
			   base(brNdsStream, brAtmStream)
		{
		}

		/// <summary>
		/// Codes without a case leave the details panel untouched, because the switch has no
		/// default branch.
		/// </summary>
		public override void DisplayDetailsPane(Panel detailsPanel)
		{
			switch (GetStreamMarkerCode())
			{

                case 224:
                        new RtfDetailsForm(detailsPanel, "BRIVIREN.UsbAnalyzer.Resources.CaptureStarted.rtf", "Capture Started");
                    break;

                case 208:
                    new RtfDetailsForm(detailsPanel, "BRIVIREN.UsbAnalyzer.Resources.CapturePaused.rtf", "Packet Capture Paused");
                    break;
                case 209:
                    new RtfDetailsForm(detailsPanel, "BRIVIREN.UsbAnalyzer.Resources.CaptureResumed.rtf", "Packet Capture Resumed");
                    break;

                // Both stop codes share one details page, although _Item gives them different
                // labels.
                case 240:
                case 241:
					new RtfDetailsForm(detailsPanel, "BRIVIREN.UsbAnalyzer.Resources.CaptureStopped.rtf", "Capture Stopped");
					break;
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
				// m_msg is only valid after InitState, so the marker code is read after this call.
				InitState();
				
				switch (m_msg.byData)
				{
                    case 224:
                        return "Capture Started";

                    case 208:
                        return "Packet Capture Paused";

                    case 209:
                        return "Packet Capture Resumed";
					
					case 240:
                        return "Capture Stopped (1480A FIFO Full)";

					case 241:
                        return "Capture Stopped";
				}

				// Any marker code not listed above gives an empty label.
				return "";
			}
		}

		public override string Device
		{
			get
			{
				return "";
			}
		}

		public override string Endpoint
		{
			get
			{
				return "";
			}
		}

		public override string Interface
		{
			get
			{
				return "";
			}
		}
		
		public override string Status
		{
			get
			{
				return "";
			}
		}
		
		public override string Speed
		{
			get
			{
				return "";
			}
		}

		public override string Payload
		{
			get
			{
				return "";
			}
		}

        /// <summary>
        /// Same lazy read as _Item, so callers such as DisplayDetailsPane can switch on the raw
        /// code.
        /// </summary>
        public byte GetStreamMarkerCode()
        {
            InitState();
            return m_msg.byData;
        }
	}

    class LicenseManager
    {

        /// <summary>
        /// A single process-wide flag, true unless a caller sets it to false. Every reader sees the
        /// latest assignment.
        /// </summary>
        private static bool m_bOtgFeatureEnabled = true;

        static public bool OtgFeatureEnabled
        {
            get
            {
                return m_bOtgFeatureEnabled;
            }
            set
            {
                m_bOtgFeatureEnabled = value;
            }
        }
    }

    #region ApplicationState

    /// <summary>
    /// Static holders shared by the whole application, with no locking. A value written on one
    /// thread is simply overwritten by the next assignment.
    /// </summary>
    public static class ApplicationState
    {
        #region Member Variables

        private static bool m_bLiveCapture = false;
        private static bool m_bDeviceConnected = false;
        /// <summary>
        /// The three tree-control references stay null until the owning form assigns them, so
        /// readers must check for null before that.
        /// </summary>
        private static VirtualTree m_mainTreeControl = null;
        private static VirtualTree m_markersViewTreeControl = null;
        private static VirtualTree m_messageViewTreeControl = null;

        #endregion

        #region Public Properties

        public static bool LiveCapture
        {
            set { m_bLiveCapture = value; }
            get { return m_bLiveCapture; }
        }
        public static bool DeviceConnected
        {
            set { m_bDeviceConnected = value; }
            get { return m_bDeviceConnected; }
        }
        public static VirtualTree MainTreeControl
        {
            set { m_mainTreeControl = value; }
            get { return m_mainTreeControl; }
        }
        public static VirtualTree MarkersViewTreeControl
        {
            set { m_markersViewTreeControl = value; }
            get { return m_markersViewTreeControl; }
        }
        public static VirtualTree MessageViewTreeControl
        {
            set { m_messageViewTreeControl = value; }
            get { return m_messageViewTreeControl; }
        }            

        /// <summary>
        /// Created eagerly, so AppSettings is never null unless a caller assigns null.
        /// </summary>
        static private AppSettings m_appSettings = new AppSettings();
        static public AppSettings AppSettings
        {
            set { m_appSettings = value; }
            get { return m_appSettings; }
        }

        private static bool m_bRelativeTimestamps = false;
        public static bool RelativeTimestamps
        {
            set { m_bRelativeTimestamps = value; }
            get { return m_bRelativeTimestamps; }
        }

        /// <summary>
        /// Starts at 0; this value, and RelativeTimestamps, are plain stored values with no logic
        /// applied here.
        /// </summary>
        private static Int64 m_i64TimeReference = 0;
        public static Int64 TimeReference
        {
            set { m_i64TimeReference = value; }
            get { return m_i64TimeReference; }
        }
        /// <summary>
        /// Both directories stay null until assigned at startup.
        /// </summary>
        private static string m_strInstallDirectory = null;
        public static string InstallDirectory
        {
            set { m_strInstallDirectory = value; }
            get { return m_strInstallDirectory; }
        }
        private static string m_strWorkingDirectory = null;
        public static string WorkingDirectory
        {
            set { m_strWorkingDirectory = value; }
            get { return m_strWorkingDirectory; }
        }
        



        #endregion // PUBLIC PROPERTIES
    }

    #endregion // ApplicationState

    class CrcCalculator
    {
        /// <summary>
        /// Mirrors the low len bits of input and ignores higher bits. For example, reverse8(6, 7)
        /// moves bit 1 to bit 5 and bit 2 to bit 4, giving 48.
        /// </summary>
        static byte reverse8(byte input, byte len)
        {
            //reverse bit order of byInput 
            int j;
            byte ret_byte = 0;

            for (j = 0; j < len; j++)
            {
                byte t = (byte)((input & (1 << j)) == 0 ? 0 : 1);
                ret_byte |= (byte)(t << (len - 1 - j));
            }
            return ret_byte;
        }
        /// <summary>
        /// Same mirroring over 11 bits: bit 0 goes to bit 10, and bits above 10 are dropped.
        /// </summary>
        static UInt16 reverse11(UInt16 input)
        {
            //reverse bit order of 11-bit input
            int j;
            UInt16 ret_byte = 0;

            for (j = 0; j < 11; j++)
            {
                byte t = (byte)((input & (1 << j)) == 0 ? 0 : 1);
                ret_byte |= (UInt16)(t << (10 - j));
            }
            return ret_byte;
        }

        /// <summary>
        /// Builds an 11-bit value with the reversed 7-bit address in bits 10..4 and the reversed
        /// 4-bit endpoint in bits 3..0. Address 1 with endpoint 0 gives 1024, so the address's low
        /// bit lands in bit 10, where crc5 starts.
        /// </summary>
        static UInt16 addr_endp_cat(byte addr, byte endp)
        {
            //Bitwise concatenation of the bits in byAddr, followed by the bits of byEndp
           return (UInt16)((reverse8(addr, 7) << 4) | reverse8(endp, 4));
        }

        /// <summary>
        /// Calc 5bit CRC based on USB 2.0, Sec.8.3.5
        /// https://en.wikipedia.org/wiki/Cyclic_redundancy_check
        /// </summary>
        /// <param name="data">Input data</param>
        /// <returns>Returns the 5bit CRC value</returns>
        static byte crc5(UInt16 data)
        {
            UInt16 divisorPoly = 0x5; // polynomial = x^5+x^2+1 generator polynomial for CRC-5 USB
            UInt16 crc = 0x1F; // All crc bits are set to 1 initially
            int inpShifter = 10; // starting bit position of input value (10 bits)
            int crcTopBit = 4; // starting bit position of crc value (5 bits)

            // Consumes input bits from bit 10 down to bit 0, high bit first, which means the
            // values built by reverse11 and addr_endp_cat feed each field's low bit first.
            while (inpShifter >= 0)
            {
                byte t1, t2;
                t1 = (byte)(((1 << inpShifter) & data) == 0 ? 0 : 1);
                // t2 is the register's top bit. It is cleared before the shift so the register
                // stays within 5 bits.
                t2 = (byte)(((1 << crcTopBit) & crc) == 0 ? 0 : 1);
                data ^= (UInt16)(t1 << inpShifter);
                crc ^= (UInt16)(t2 << crcTopBit);
                inpShifter--;
                crc <<= 1;
                // The polynomial is applied only when the incoming data bit differs from the bit
                // shifted out of the register.
                if (t1 != t2)
                    crc ^= divisorPoly;
            }

            // The register is inverted, then its 5 bits are mirrored so the result is in the bit
            // order returned to callers.
            crc ^= 0x1F;

            return reverse8((byte)crc, 5);
        }

        /// <summary>
        /// Calc 5bit CRC based on USB 2.0, Sec.8.3.5
        /// </summary>
        /// <param name="data">Input data</param>
        /// <returns>Returns the 5bit CRC value</returns>
        static byte crc5(UInt32 data)
        {
            //x5 + x2 + 1
            UInt32 divisorPoly = 0x5; // polynomial = x^5+x^2+1 generator polynomial for CRC-5 USB recommended
            // This 19-bit overload is chosen for UInt32 arguments (CalcCrc5ForSplitPacket). The
            // UInt16 overload above serves SOF and token packets.
            UInt32 crc = 0x1F; // All crc bits are set to 1 initially
            int inpShifter = 18; // starting bit position of input value (11 bits for Start-Split and 8 bits for eSS = 19 bits)
            int crcTopBit = 4; // starting bit position of crc value (5 bits)

            while (inpShifter >= 0)
            {
                byte t1, t2;
                t1 = (byte)(((UInt32)(1 << inpShifter) & data) == 0 ? 0 : 1);
                t2 = (byte)(((UInt32)(1 << crcTopBit) & crc) == 0 ? 0 : 1);
                data ^= (UInt32)t1 << inpShifter;
                crc ^= (UInt32)t2 << crcTopBit;
                inpShifter--;
                crc <<= 1;
                if (t1 != t2)
                    crc ^= divisorPoly;
            }

            crc ^= 0x1F; //USB2.0, Sec.5.7.2 CRC5 Final XOR

            // Same final mirroring of the 5 CRC bits as the 11-bit overload.
            return reverse8((byte)crc, 5);
        }

        /// <summary>
        /// Calc 16bit CRC based on USB 2.0, Sec.8.3.5
        /// https://en.wikipedia.org/wiki/Cyclic_redundancy_check
        /// </summary>
        /// <param name="buffer">Input data</param>
        /// <param name="count">Number of bytes to include</param>
        /// <returns>Returns the 16bit CRC value</returns>
        static UInt16 CRC16(byte[] buffer, UInt32 count)
        {
            // Perform the CRC calcualtion. 
            UInt32 byte_loop;
            UInt32 divisorPoly = 0x8005; // needed for CRC-16 USB recommended (CRC-16 = x^16+x^15+x^2+1 reverse 8005)

            UInt32 crc = 0xFFFF; // All crc bits are set to 1 initially
            byte_loop = 0;

            // Reads count bytes from index 0, so count must not exceed buffer.Length. With count 0
            // the result is reverse16(0xFFFF ^ 0xFFFF), which is 0.
            while (count-- > 0)
            {
                UInt32 byte_val = buffer[byte_loop++];

                //
                // Clock the bit.
                //

                for (uint bit_count = 0; bit_count < 8; bit_count++)
                {
                    //
                    // Left-shift the shift register by one.
                    //
                    UInt32 add_poly, carry;
                    crc <<= 1;

                    //
                    // Check the low order bit of the data stream against the
                    // MSB of the shift register.  If true, set the flag to
                    // indicate we are to recompute the CRC.
                    //

                    add_poly = byte_val & 0x1;
                    // Data bits are taken low bit first within each byte.
                    byte_val >>= 1;

                    //
                    // Extract the high order bit.  If it does not match the
                    // incoming data bit we need to recompute.
                    //

                    carry = crc >> 16;

                    //
                    // Decide whether we need to add the input polynomial to
                    // generate a new CRC value.
                    //

                    if (add_poly != carry)
                    {
                        crc ^= divisorPoly;
                    }
                    // After the left shift the register can reach bit 16, so it is masked back to
                    // 16 bits on each step.
                    crc &= 0xFFFF;
                }
            }
            crc ^= 0xFFFF; //USB2.0, Sec.5.5.2 CRC16 Final XOR
            // The inverted register is bit-mirrored to match the low-byte-first CRC that the data
            // packets read from their last two bytes.
            return reverse16((UInt16)crc);
        }
        
        /// <summary>
        /// Full 16-bit mirror; for example 0x0001 becomes 0x8000 and 0x00FF becomes 0xFF00.
        /// </summary>
        static UInt16 reverse16(UInt16 input)
        {
            //reverse bit order of 16-bit input
            int j;
            UInt16 ret_byte = 0;

            for (j = 0; j < 16; j++)
            {
                byte t = (byte)((input & (1 << j)) == 0 ? 0 : 1);
                ret_byte |= (UInt16)(t << (15 - j));
            }
            return ret_byte;
        }
       
        #region -Public methods-------------------
        /// <summary>
        /// Only the low 11 bits of the frame number count, because reverse11 drops the rest. The
        /// reversal makes crc5 read the frame number's bit 0 first.
        /// </summary>
        public static byte CalcCrc5ForSofPacket(UInt16 ui16FrameNumber)
        {
            return crc5(reverse11(ui16FrameNumber));
        }

        /// <summary>
        /// Packs 19 bits: byte 0 reversed in bits 18..11, byte 1 reversed in bits 10..3, and the
        /// low 3 bits of byte 2 reversed in bits 2..0. The result is a UInt32, so the 19-bit crc5
        /// overload is used.
        /// </summary>
        public static byte CalcCrc5ForSplitPacket(byte byByte0, byte byByte1, byte byByte2)
        {
            // When using the 32 bit wide version used for SPLIT and eSS packets need to reverse bits
            UInt32 data = ((UInt32)(reverse8(byByte0, 8))<<11 | 
                           (UInt32)(reverse8(byByte1, 8))<<3 | 
                           (UInt32)(reverse8(byByte2, 3)));

            return crc5(data);
        }

        public static byte CalcCrc5ForTokenPacket(byte byAddr, byte byEndp)
        {
            // The address keeps only its low 7 bits and the endpoint its low 4, so bits above
            // those are ignored.
            return crc5(addr_endp_cat(byAddr, byEndp));
        }

        public static UInt16 CalcCrc16ForDataPacket(byte[] byBuffer, UInt32 count)
        {
            // count is the number of leading bytes covered. The data packets pass Length - 2 so
            // that the stored CRC bytes are excluded.
            return CRC16(byBuffer, count);
        }
        #endregion
    }
    //
    // Class to represent an item in the temporary file containing TreeNode search information ( .tnp file).
    // we use this to locate a timestamp in the TreeNode timestamp tree using a summary tree, this is used
    // mainly to find found items and their location in the tree.
    //
    #region  TreeNodePathItem

    public class TreeNodePathItem
    {
        /// <summary>
        /// The timestamp is the search key. TreeNodePathRetriever compares it with the requested
        /// value.
        /// </summary>
        public Int64 i64Timestamp;

        // A treenode path is the array of indices to
        // traverse, starting from the root of the tree.
        //
        // The TreeNodeType is the type of TreeNode formerly held
        // at the end of the treenode path.
        //
        private int[] m_ai32TreeNodePath = new int[4];
        private TreeNodeType m_treeNodeType;



        public TreeNodePathItem()
        {
        }

        /// <summary>
        /// Reads one 25-byte .tnp record: an 8-byte timestamp, a 1-byte node type and four 4-byte
        /// indices (8 + 1 + 16 = 25). This is the stride TreeNodePathRetriever uses to seek.
        /// </summary>
        public static TreeNodePathItem CreateFromTnpStream(BinaryReader brTnpStream)
        {
            TreeNodePathItem newTreeNodePathItem = new TreeNodePathItem();
            
            try
            {
                newTreeNodePathItem.i64Timestamp = brTnpStream.ReadInt64();
                newTreeNodePathItem.m_treeNodeType = (TreeNodeType)(brTnpStream.ReadByte());
                newTreeNodePathItem.m_ai32TreeNodePath[0] = brTnpStream.ReadInt32();
                newTreeNodePathItem.m_ai32TreeNodePath[1] = brTnpStream.ReadInt32();
                newTreeNodePathItem.m_ai32TreeNodePath[2] = brTnpStream.ReadInt32();
                newTreeNodePathItem.m_ai32TreeNodePath[3] = brTnpStream.ReadInt32();
            }
            catch(Exception)
            { }

            return newTreeNodePathItem;
        }
        
        /// <summary>
        /// A .dtp record holds only the four indices (16 bytes). The timestamp and node type are
        /// left at their defaults.
        /// </summary>
        public static TreeNodePathItem CreateFromDtpStream(BinaryReader brDtpStream)
        {
            TreeNodePathItem newTreeNodePathItem = new TreeNodePathItem();
            
            try
            { 
                newTreeNodePathItem.m_ai32TreeNodePath[0] = brDtpStream.ReadInt32();
                newTreeNodePathItem.m_ai32TreeNodePath[1] = brDtpStream.ReadInt32();
                newTreeNodePathItem.m_ai32TreeNodePath[2] = brDtpStream.ReadInt32();
                newTreeNodePathItem.m_ai32TreeNodePath[3] = brDtpStream.ReadInt32();
            }
            catch(Exception)
            { }

            return newTreeNodePathItem;
        }

        /// <summary>
        /// Only the node types listed here count as leaves. Every other type, including any
        /// unlisted grouping type, returns false, so the search skips such records even when their
        /// timestamp matches.
        /// </summary>
        public bool IsLeafNode()
        {
            switch (m_treeNodeType)
            {
                case TreeNodeType.TreeNodeAckPacket:
                case TreeNodeType.TreeNodeData0Packet:
                case TreeNodeType.TreeNodeData1Packet:
                case TreeNodeType.TreeNodeData2Packet:
                case TreeNodeType.TreeNodeDeviceChirp:
                case TreeNodeType.TreeNodeDeviceDisconnected:
                case TreeNodeType.TreeNodeFsOrHsDeviceConnection:
                case TreeNodeType.TreeNodeHostChirp:
                case TreeNodeType.TreeNodeHsIdle:
                case TreeNodeType.TreeNodeInPacket:
                case TreeNodeType.TreeNodeInvalidPacket:
                case TreeNodeType.TreeNodeLsDeviceConnection:
                case TreeNodeType.TreeNodeMDataPacket:
                case TreeNodeType.TreeNodeNakPacket:
                case TreeNodeType.TreeNodeNyetPacket:
                case TreeNodeType.TreeNodeOutPacket:
                case TreeNodeType.TreeNodePingPacket:
                case TreeNodeType.TreeNodePrePacket:
                case TreeNodeType.TreeNodeSe0Object:
                case TreeNodeType.TreeNodeKeepAlive:
                case TreeNodeType.TreeNodeDeviceReset:
                case TreeNodeType.TreeNodeSetupPacket:
                case TreeNodeType.TreeNodeSofPacket:
                case TreeNodeType.TreeNodeSplitPacket:
                case TreeNodeType.TreeNodeStallPacket:
                case TreeNodeType.TreeNodeOtgVBusChange:
                case TreeNodeType.TreeNodeOtgSrpEvent:
                case TreeNodeType.TreeNodeOtgHnpEvent:
                case TreeNodeType.TreeNodeStreamMarker:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Cuts the path at the first -1 from index 1 onward; index 0 is always kept. For example,
        /// {5, 2, -1, -1} gives {5, 2}, and a path with no -1 keeps all four entries.
        /// </summary>
        public int[] GetTrimmedTreeNodePath()
        { 
            int iLevels = (m_ai32TreeNodePath[1] == -1) ? 1 :
                         ((m_ai32TreeNodePath[2] == -1) ? 2 :
                         ((m_ai32TreeNodePath[3] == -1) ? 3 : 4));
                          
            int[] ai32TrimmedPath = new int[iLevels];

            for (int i = 0; i < iLevels; i++)
            {
                ai32TrimmedPath[i] = m_ai32TreeNodePath[i];
            }
            return ai32TrimmedPath;
        }
    }
    #endregion

    #region TreeNodePathRetriever

    class TreeNodePathRetriever
    {
        /// <summary>
        /// The reader stays open for the retriever's lifetime. Close must be called to release the
        /// file, and Find must not be used after Close.
        /// </summary>
        private BinaryReader m_brTnpStream;

        public TreeNodePathRetriever()
        {
            // Opens Temp.tnp relative to the current working directory, read-only, with ReadWrite
            // sharing so that another handle writing the file does not block this one. A missing
            // file throws here.
            Stream tempTnpFileStream = new FileStream("Temp.tnp", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            m_brTnpStream = new BinaryReader(tempTnpFileStream);
        }

        public int[] Find(Int64 i64Timestamp)
        {
            int iLowerSearchLimit = 0;
            // The upper limit is the record count, not the last index. For a 250-byte file the
            // search runs over 0..10.
            int iUpperSearchLimit = (int)(m_brTnpStream.BaseStream.Length / 25);

            return m_GetPathFromStream(i64Timestamp, iLowerSearchLimit, iUpperSearchLimit);
        }

        /// <summary>
        /// Closes the path file.
        /// </summary>
        public void Close()
        {
            m_brTnpStream.Close();
        }

        /// <summary>
        /// Recursive binary search that relies on records being sorted by ascending timestamp. It
        /// returns the trimmed path of a leaf record with an exactly equal timestamp, or null.
        /// </summary>
        private int[] m_GetPathFromStream(Int64 i64Timestamp, int iLowerSearchLimit, int iUpperSearchLimit)
        {
            // Not found
            if (iLowerSearchLimit > iUpperSearchLimit)
            {
                // An empty interval means the timestamp is not present.
                return null;
            }

            // Switch to exhaustive search when we have search interval
            // reduced to two items
            if (iLowerSearchLimit + 1 == iUpperSearchLimit)
            {
                // Perform exhaustive check
                for (int i = iLowerSearchLimit; i <= iUpperSearchLimit; i++)
                {
                    m_brTnpStream.BaseStream.Position = (25L * i );
                    TreeNodePathItem currTnpItem = TreeNodePathItem.CreateFromTnpStream(m_brTnpStream);
                    // Only match leaf nodes (no point in matching parents of one OutTransaction, etc.
                    if ( (currTnpItem.i64Timestamp == i64Timestamp) && 
                         (currTnpItem.IsLeafNode() == true) )
                    {
                        return currTnpItem.GetTrimmedTreeNodePath();
                    }
                }
                // item not found
                return null;
            }

            // Bisect
            int iBisectionPoint = iLowerSearchLimit + 
                                    ((iUpperSearchLimit - iLowerSearchLimit) / 2);

            // Seeks to the middle record. For limits 0..10 this is record 5, at byte offset 125.
            m_brTnpStream.BaseStream.Position = (25L * iBisectionPoint);
            TreeNodePathItem tnpi = TreeNodePathItem.CreateFromTnpStream(m_brTnpStream);

            // item is a match and is a leaf node
            if ( (tnpi.i64Timestamp == i64Timestamp) && 
                 (tnpi.IsLeafNode() == true) )
            {
                return tnpi.GetTrimmedTreeNodePath();
            }

            // item not a match, bisect again
            if (tnpi.i64Timestamp > i64Timestamp)
            {
                // Here's why we should not just return m_GetPathFromStream:
                // m_GetPathFromStream is a recursive function.  If we did not check
                // the result of the call, then its possible that
                // m_GetPathFromStream would return while we are still down the stack. 
                // Subsequent calls to m_GetPathFromStream would cause bugs.

                // had a case where this iBisectionPoint 0, causing subsequent 
                // negative. do not go beyond this.
                if (iBisectionPoint == 0)
                    return null;

                // With the middle record later than the target, the search continues below it.
                // From 0..10 with midpoint 5 this becomes 0..4.
                iUpperSearchLimit = iBisectionPoint - 1;
                return m_GetPathFromStream(i64Timestamp, iLowerSearchLimit, iUpperSearchLimit);
            }

            // had a case where this iBisection + 1 is the size of the stream, causing memory violation
            // do not go beyond this.
            if (iBisectionPoint == (int)(m_brTnpStream.BaseStream.Length / 25))
                return null;

            // Reached when the middle record is earlier than the target, or has an equal timestamp
            // but is not a leaf. Either way the search moves to higher indices, so an
            // equal-timestamp leaf stored before a non-leaf is not reached.
            iLowerSearchLimit = iBisectionPoint + 1;
            return m_GetPathFromStream(i64Timestamp, iLowerSearchLimit, iUpperSearchLimit);
        }
    }
    #endregion
}

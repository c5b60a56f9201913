using System;
using System.IO;
using System.Windows.Forms;

namespace BRIVIREN.UsbAnalyzer
{
	/*******************************************************
	*  CLASS **************** TreeNodeOutTransaction ********
	********************************************************/
	public class TreeNodeOutTransaction : Transaction
	{
		protected Boolean m_bContainsAckPacket = false;		//Indicates the transaction contains an Ack packet
		protected Boolean m_bContainsStallPacket = false;	//Indicates the transaction contains a Stall packet

		/*******************************************************
		*  CONSTRUCTOR ********** TreeNodeOutTransaction ********
		********************************************************/
		public TreeNodeOutTransaction(BinaryReader brNdsStream, BinaryReader brAtmStream)
			: base(brNdsStream, brAtmStream)	//Constructor
		{}

		//Return the raw timestamp of the node
		public override Int64 GetRawTimestamp()
		{
			// Assumes at least one child packet; an empty transaction throws here, and the first
			// packet's timestamp stands for the whole transaction.
			TreeNodeObject tnoFirstChildNode = (TreeNodeObject)ChildTreeNodes[0];
			return tnoFirstChildNode.GetRawTimestamp();
		}

		//Return the ATM stream position of the node
		public override Int64 GetNodeAtmStreamPosition()
		{
			// The ATM position of the first child packet is used so that selecting the transaction
			// seeks to where it begins.
			TreeNodeObject tnoFirstChildNode = (TreeNodeObject)ChildTreeNodes[0];
			return tnoFirstChildNode.GetNodeAtmStreamPosition();
		}

		//Display the details of the transaction in the supplied panel
		public override void DisplayDetailsPane(Panel detailsPanel)
		{
			String strResource;									//Name of the embedded file to display
			// Status strings not listed here, including "Incomplete" and any unexpected value,
			// fall to the Incomplete resource.
			switch (Status)										//Select resource using status
			{
				case "OK":
					strResource = "BRIVIREN.UsbAnalyzer.Resources.OutTransactionOk.rtf";
					break;
				case "ACK":
					strResource = "BRIVIREN.UsbAnalyzer.Resources.OutTransactionAck.rtf";
					break;
				case "NYET":
					strResource = "BRIVIREN.UsbAnalyzer.Resources.OutTransactionNyet.rtf";
					break;
				case "NAK":
					strResource = "BRIVIREN.UsbAnalyzer.Resources.OutTransactionNak.rtf";
					break;
				case "STALL":
					strResource = "BRIVIREN.UsbAnalyzer.Resources.OutTransactionStall.rtf";
					break;
				default:
					strResource = "BRIVIREN.UsbAnalyzer.Resources.OutTransactionIncomplete.rtf";
					break;
			}
			new RtfDetailsForm(detailsPanel, strResource, "OUT Transaction");
		}

		//Display the payload of the transaction in the supplied hex viewer panel
		public override void DisplayHexViewerPane(Panel hexViewerPanel)
		{
			// GetPayLoadBytes returns null when there is no DATA packet, so the viewer must accept
			// a null array.
			new HexViewerForm(hexViewerPanel, GetPayLoadBytes(), null);		//Pass the array of payload bytes
		}

		//Return true if the transaction contains an Ack packet, otherwise false
		public Boolean ContainsAckPacket()
		{
			return m_bContainsAckPacket;
		}

		//Return true if the transaction contains a Stall packet, otherwise false
		public Boolean ContainsStallPacket()
		{
			return m_bContainsStallPacket;
		}

		//_Item property										//As it appears in the tree view
		public override String _Item
		{
			get
			{
				return "OUT Transaction ";
			}
		}

		//Device property
		public override String Device
		{
			get
			{
				// Device, Endpoint and Interface come only from the OUT token; DATA and handshake
				// packets are skipped.
				foreach (TreeNodeObject tnoChildNode in ChildTreeNodes)
				{												//Loop thru' all child nodes
					if (tnoChildNode is TreeNodeOutPacket)		//If reached the OUT packet...
					{
						return tnoChildNode.Device;				//Return its Device property
					}
				}
				return "";
			}
		}

		//Endpoint property
		public override String Endpoint
		{
			get
			{
				foreach (TreeNodeObject tnoChildNode in ChildTreeNodes)
				{												//Loop thru' all child nodes
					if (tnoChildNode is TreeNodeOutPacket)		//If reached the OUT packet...
					{
						return tnoChildNode.Endpoint;			//Return its Endpoint property
					}
				}
				return "";
			}
		}

		//Interface property
		public override String Interface
		{
			get
			{
				foreach (TreeNodeObject tnoChildNode in ChildTreeNodes)
				{												//Loop thru' all child nodes
					if (tnoChildNode is TreeNodeOutPacket)		//If reached the OUT packet...
					{
						return tnoChildNode.Interface;			//Return its Interface property
					}
				}
				return "";										//No OUT packet, return nothing
			}
		}

		//Status property
		public override String Status
		{
			get
			{
				// The first matching child wins, so a handshake placed before the DATA packet
				// decides the status even in an isochronous transaction.
				foreach (TreeNodeObject tnoChildNode in ChildTreeNodes)
				{	//Iterate thru' child nodes
					if (tnoChildNode is TreeNodeAckPacket || tnoChildNode is TreeNodeNyetPacket || tnoChildNode is TreeNodeNakPacket || tnoChildNode is TreeNodeStallPacket)
					{
						return tnoChildNode.Status;				//Acknowledge, Nak or Stall packet so return its status
					}
					else if (tnoChildNode is TreeNodeDataPacket && this.Endpoint != "0" && m_bIsoTransaction)
					{
						return "OK";							//Isochronous data packet so return "OK"
					}
				}
				// Reached when there are no children, or no handshake and the isochronous rule did
				// not apply.
				return "Incomplete";							//No acknowledgement packet received
			}
		}

		//Speed property
		public override String Speed
		{
			get
			{
				// Order matters: a PRE packet ahead of the OUT token forces "LS" regardless of the
				// token's own speed.
				foreach (TreeNodeObject tnoChildNode in ChildTreeNodes)
				{	//Iterate thru' child nodes
					if (tnoChildNode is TreeNodePrePacket)
					{
						return "LS";							//PRE packets are used only in low speed transactions
					}
					else if (tnoChildNode is TreeNodeOutPacket)
					{
						return tnoChildNode.Speed;				//End of the search
					}
				}
				return "";
			}
		}

		//Payload property
		public override String Payload
		{
			get
			{
				// Only the first DATA packet is reported; any later DATA packets are ignored.
				foreach (Object objChildNode in ChildTreeNodes)
				{												//Loop thru' the child nodes
					if (objChildNode is TreeNodeDataPacket)		//If reached the Data packet...
					{
						TreeNodeDataPacket tndpChildNode = (TreeNodeDataPacket)objChildNode;
						return tndpChildNode.Payload;			//Return its Payload property
					}
				}
				return "No data";
			}
		}

		//Time property
		public override String Time
		{
			get
			{
				// Throws on an empty child list, like the timestamp getter.
				TreeNodeObject tnoFirstChildNode = (TreeNodeObject)ChildTreeNodes[0];
				return tnoFirstChildNode.Time;
			}
		}

		//Return the payload in a byte array, used for the Hex Viewer Tab
		public override Byte[] GetPayLoadBytes()
		{
			// Must agree with Payload, which reads the same first DATA packet.
			foreach (Object objChildNode in ChildTreeNodes)
			{												//Loop thru' the child nodes
				if (objChildNode is TreeNodeDataPacket)		//If reached the Data packet...
				{
					TreeNodeDataPacket tndpChildNode = (TreeNodeDataPacket)objChildNode;
					return tndpChildNode.GetPayLoadBytes();	//Return its Payload property
				}
			}
			return null;
		}
	}
}

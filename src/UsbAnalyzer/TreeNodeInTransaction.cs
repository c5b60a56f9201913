using System;
using System.IO;
using System.Windows.Forms;

namespace BRIVIREN.UsbAnalyzer
{
	/*******************************************************
	*  CLASS **************** TreeNodeInTransaction *********
	********************************************************/
	public class TreeNodeInTransaction : Transaction
	{
		protected Boolean m_bContainsAckPacket = false;		//Indicates the transaction contains an Ack packet
		protected Boolean m_bContainsStallPacket = false;	//Indicates the transaction contains a Stall packet

		/*******************************************************
		*  CONSTRUCTOR *********** TreeNodeInTransaction *******
		********************************************************/
		public TreeNodeInTransaction(BinaryReader brNdsStream, BinaryReader brAtmStream)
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

		//Display the details of the transaction in the supplied panel
		public override void DisplayDetailsPane(Panel detailsPanel)
		{
			String strResource;									//Name of the embedded file to display
			// Unlike the OUT case there is no NYET branch, so a NYET status shows the Incomplete
			// resource.
			switch (Status)										//Select resource using status
			{
				case "OK":
					strResource = "BRIVIREN.UsbAnalyzer.Resources.InTransactionOk.rtf";
					break;
				case "ACK":
					strResource = "BRIVIREN.UsbAnalyzer.Resources.InTransactionAck.rtf";
					break;
				case "NAK":
					strResource = "BRIVIREN.UsbAnalyzer.Resources.InTransactionNak.rtf";
					break;
				case "STALL":
					strResource = "BRIVIREN.UsbAnalyzer.Resources.InTransactionStall.rtf";
					break;
				default:
					strResource = "BRIVIREN.UsbAnalyzer.Resources.InTransactionIncomplete.rtf";
					break;
			}
			new RtfDetailsForm(detailsPanel, strResource, "IN Transaction");
		}

		//Display the payload of the transaction in the supplied hex viewer panel
		public override void DisplayHexViewerPane(Panel hexViewerPanel)
		{
			// GetPayLoadBytes returns null when there is no DATA packet, so the viewer must accept
			// a null array.
			new HexViewerForm(hexViewerPanel, GetPayLoadBytes(), null);		//Pass the array of payload bytes
		}

		//_Item property										//As it appears in the tree view
		public override String _Item
		{
			get
			{
				return "IN Transaction ";
			}
		}

		//Device property
		public override String Device
		{
			get
			{
				// Device, Endpoint and Interface come only from the IN token; DATA and handshake
				// packets are skipped.
				foreach (TreeNodeObject tnoChildNode in ChildTreeNodes)
				{												//Loop thru' all child nodes
					if (tnoChildNode is TreeNodeInPacket)		//If reached the IN packet...
						return tnoChildNode.Device;				//Return its Device property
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
					if (tnoChildNode is TreeNodeInPacket)		//If reached the IN packet...
						return tnoChildNode.Endpoint;			//Return its Endpoint property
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
					if (tnoChildNode is TreeNodeInPacket)		//If reached the IN packet...
						return tnoChildNode.Interface;			//Return its Interface property
				}
				return "";
			}
		}

		//Status property
		public override String Status
		{
			get
			{
				// NYET packets are not matched here, so the first ACK, NAK or STALL child decides
				// the status.
				foreach (TreeNodeObject tnoChildNode in ChildTreeNodes)
				{													//Iterate thru' child nodes
					if (tnoChildNode is TreeNodeAckPacket || tnoChildNode is TreeNodeNakPacket || tnoChildNode is TreeNodeStallPacket)
						return tnoChildNode.Status;					//Acknowledge, Nak or Stall packet so return its status
					else if (tnoChildNode is TreeNodeDataPacket && this.Endpoint != "0" && m_bIsoTransaction)
						return "OK";								//Isochronous data packet so return "OK"
				}
				return "Incomplete";								//No acknowledgement packet received
			}
		}

		//Speed property
		public override String Speed
		{
			get
			{
				// A PRE packet seen before the IN token forces "LS" regardless of the token's own
				// speed.
				foreach (TreeNodeObject tnoChildNode in ChildTreeNodes)
				{												//Iterate thru' child nodes
					if (tnoChildNode is TreeNodePrePacket)		//Test for low speed transaction
						return "LS";							//PRE packets used in low speed transactions
					else if (tnoChildNode is TreeNodeInPacket)
						return tnoChildNode.Speed;				//End of the search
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
				// Throws on an empty child list.
				TreeNodeObject tnoFirstChildNode = (TreeNodeObject)ChildTreeNodes[0];
				return tnoFirstChildNode.Time;
			}
		}

		//Return the payload as a byte array, used for the Hex Viewer Tab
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

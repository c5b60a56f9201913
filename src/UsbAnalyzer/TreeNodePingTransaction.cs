using System;
using System.IO;
using System.Windows.Forms;

namespace BRIVIREN.UsbAnalyzer
{
	/*******************************************************
	*  CLASS **************** TreeNodePingTransaction *******
	********************************************************/
	public class TreeNodePingTransaction : Transaction
	{
		/*******************************************************
		*  CONSTRUCTOR *********** TreeNodePingTransaction *****
		********************************************************/
		public TreeNodePingTransaction(BinaryReader brNdsStream, BinaryReader brAtmStream)
			: base(brNdsStream, brAtmStream)	//Constructor
		{}
		//Return the raw timestamp of the node
		public override Int64 GetRawTimestamp()
		{
			// Assumes at least one child; the first child's timestamp stands for the whole
			// transaction.
			TreeNodeObject tnoFirstChildNode = (TreeNodeObject)ChildTreeNodes[0];
			return tnoFirstChildNode.GetRawTimestamp();
		}

		//Return the ATM stream position of the node
		public override Int64 GetNodeAtmStreamPosition()
		{
			TreeNodeObject tnoFirstChildNode = (TreeNodeObject)ChildTreeNodes[0];
			return tnoFirstChildNode.GetNodeAtmStreamPosition();
		}

		//Display the details of the transaction in the supplied panel
		public override void DisplayDetailsPane(Panel detailsPanel)
		{
			String strResource;									//Name of the embedded file to display
			switch (Status)										//Select resource using status
			{
				case "ACK":
					strResource = "BRIVIREN.UsbAnalyzer.Resources.PingTransactionAck.rtf";
					break;
				case "NAK":
					strResource = "BRIVIREN.UsbAnalyzer.Resources.PingTransactionNak.rtf";
					break;
				case "STALL":
					strResource = "BRIVIREN.UsbAnalyzer.Resources.PingTransactionStall.rtf";
					break;
				default:
					strResource = "BRIVIREN.UsbAnalyzer.Resources.PingTransactionIncomplete.rtf";
					break;
			}
			new RtfDetailsForm(detailsPanel, strResource, "PING Transaction");
		}

		//Display the payload of the transaction in the supplied hex viewer panel
		public override void DisplayHexViewerPane(Panel hexViewerPanel)
		{
			new HexViewerForm(hexViewerPanel, null, null);		//There is no payload for ping transactions
		}

		//_Item property										//As it appears in the tree view
		public override String _Item
		{
			get
			{
				return "PING Transaction ";
			}
		}

		//Device property
		public override String Device
		{
			get
			{
				// The cast requires the first child to be a TreeNodePingPacket; any other type
				// throws InvalidCastException.
				return ((TreeNodePingPacket)ChildTreeNodes[0]).Device;
			}
		}

		//Endpoint property
		public override String Endpoint
		{
			get
			{
				return ((TreeNodePingPacket)ChildTreeNodes[0]).Endpoint;
			}
		}

		//Interface property
		public override String Interface
		{
			get
			{
				return ((TreeNodePingPacket)ChildTreeNodes[0]).Interface;
			}
		}

		//Status property
		public override String Status
		{
			get
			{
				foreach (TreeNodeObject tnoChildNode in ChildTreeNodes)
				{
					// The first handshake child decides the status; with none the result is
					// "Incomplete".
					if (tnoChildNode is TreeNodeAckPacket || tnoChildNode is TreeNodeNakPacket || tnoChildNode is TreeNodeStallPacket)
						return tnoChildNode.Status;		//Acknowledge, Nak or Stall packet so return its status
				}
				return "Incomplete";					//No acknowledgement packet received
			}
		}

		//Speed property
		public override String Speed
		{
			get
			{
				return ((TreeNodePingPacket)ChildTreeNodes[0]).Speed;
			}
		}

		//Payload property
		public override String Payload
		{
			get
			{
				return "No data";
			}
		}

		//Time property
		public override String Time
		{
			get
			{
				// Same cast requirement as Device: the first child must be the PING packet.
				return ((TreeNodePingPacket)ChildTreeNodes[0]).Time;
			}
		}
	}
}

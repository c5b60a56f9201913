using System;
using System.IO;
using System.Windows.Forms;

namespace BRIVIREN.UsbAnalyzer
{
	/*******************************************************
	*  CLASS **************** TreeNodeSplitTransaction ******
	********************************************************/
	public class TreeNodeSplitTransaction : Transaction
	{
		/*******************************************************
		*  CONSTRUCTOR *********** TreeNodeSplitTransaction ****
		********************************************************/
		public TreeNodeSplitTransaction(BinaryReader brNdsStream, BinaryReader brAtmStream)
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
			new RtfDetailsForm(detailsPanel, "BRIVIREN.UsbAnalyzer.Resources.SplitTransaction.rtf", "SPLIT Transaction");
		}

		//Display the payload of the transaction in the supplied hex viewer panel
		public override void DisplayHexViewerPane(Panel hexViewerPanel)
		{
			new HexViewerForm(hexViewerPanel, null, null);		//There is no payload for split transactions
		}

		//_Item property										//As it appears in the tree view
		public override String _Item
		{
			get
			{
				// The first child must be a TreeNodeSplitPacket with at least one raw byte, or
				// this throws.
				Byte[] rawData = ((TreeNodeSplitPacket)ChildTreeNodes[0]).GetRawData();
				// Only the top bit of the first byte is used: for example 0x80 gives 1 (Complete
				// Split) and 0x7F gives 0 (Start Split).
				Byte SC = (Byte)(rawData[0] >> 7);
				return String.Format("SPLIT Transaction ({0})", (SC == 1) ? "Complete Split" : "Start Split");
			}
		}

		//Device property
		public override String Device
		{
			get
			{
				// The second child supplies the addressing; with only the SPLIT packet present, an
				// empty string is returned.
				return (ChildTreeNodes.Count > 1) ? ((TreeNodeObject)ChildTreeNodes[1]).Device : "";
			}
		}

		//Endpoint property
		public override String Endpoint
		{
			get
			{
				return (ChildTreeNodes.Count > 1) ? ((TreeNodeObject)ChildTreeNodes[1]).Endpoint : "";
			}
		}

		//Interface property
		public override String Interface
		{
			get
			{
				return (ChildTreeNodes.Count > 1) ? ((TreeNodeObject)ChildTreeNodes[1]).Interface : "";
			}
		}

		//Status property
		public override String Status
		{
			get
			{
				// An empty status on the last child is shown as "OK".
				String strLastChildStatus = GetLastChildNodeInTreeFragment().Status;
				return (strLastChildStatus != "") ? strLastChildStatus : "OK";
			}
		}

		//Speed property
		public override String Speed
		{
			get
			{
				//HS is assumed for split transactions
				return "HS";
			}
		}

		//Payload property
		public override String Payload
		{
			get
			{
				return "";				//No payload
			}
		}

		//Time property
		public override String Time
		{
			get
			{
				return ((TreeNodeObject)ChildTreeNodes[0]).Time;
			}
		}
	}
}

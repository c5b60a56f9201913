/*
 * Groups a run of consecutive PING transactions under one tree node shown as a single row. The
 * timestamp, stream position and the Device, Endpoint, Interface, Status, Speed and Time columns
 * are all taken from the first child, so the container assumes it has at least one child and that
 * this child is a TreeNodePingTransaction. Only the item label looks at the whole run, by showing
 * the child count.
 */
namespace BRIVIREN.UsbAnalyzer
{
	using System;
	using System.Windows.Forms;
	using System.IO;

	using Infralution.Controls.VirtualTree;

	
	/// <summary>
	/// Summary description for TreeNodePingTransactionContainer.
	/// </summary>
	public class TreeNodePingTransactionContainer : TreeNodeObject
	{
		public TreeNodePingTransactionContainer(BinaryReader brNdsStream,BinaryReader brAtmStream) 
			: base (brNdsStream,brAtmStream)
		{
		}
		/// <summary>
		/// Reports the first child's raw timestamp as the group's own.
		/// </summary>
		public override long GetRawTimestamp()
		{
			TreeNodeObject theFirstTreeNodeChild = (TreeNodeObject)ChildTreeNodes[0] ;
			return theFirstTreeNodeChild.GetRawTimestamp();
		}
		public override long GetNodeAtmStreamPosition()
		{
			TreeNodeObject theFirstTreeNodeChild = (TreeNodeObject)ChildTreeNodes[0] ;
			return theFirstTreeNodeChild.GetNodeAtmStreamPosition();
		}
		/// <summary>
		/// Shows fixed RTF text chosen by resource name instead of fields decoded from any packet.
		/// </summary>
		public override void DisplayDetailsPane(Panel detailsPanel)
		{
			string resourceName = "BRIVIREN.UsbAnalyzer.Resources.PingTransactionContainer.rtf" ;

			new RtfDetailsForm(detailsPanel,resourceName,"Consecutive PING Transactions");
		}
		public override void DisplayHexViewerPane(Panel hexViewerPanel)
		{		
			new HexViewerForm(hexViewerPanel,null,null);
		}
		public override string _Item
		{
			get
			{
				// The n0 format adds group separators, so 1234 children show as "PING Transactions
				// (1,234)" under an English culture.
				return string.Format("PING Transactions ({0:n0})",ChildTreeNodes.Count);
			}
		} 
		public override string Device
		{
			get
			{
				return ((TreeNodePingTransaction)ChildTreeNodes[0]).Device;
			}
		}
		public override string Endpoint
		{
			get
			{
				return ((TreeNodePingTransaction)ChildTreeNodes[0]).Endpoint;
			}
		}
		public override string Interface
		{
			get
			{
				return ((TreeNodePingTransaction)ChildTreeNodes[0]).Interface;
			}
		}
		public override string Status
		{
			get
			{
				return ((TreeNodePingTransaction)ChildTreeNodes[0]).Status;
			}
		}
		public override string Speed
		{
			get
			{
				return ((TreeNodePingTransaction)ChildTreeNodes[0]).Speed;
			}
		}
		public override string Payload
		{
			get
			{
				return "No data";
			}
		}
		public override string Time
		{
			get
			{
				return ((TreeNodePingTransaction)ChildTreeNodes[0]).Time;
			}
		}
	}

} // end of namespace

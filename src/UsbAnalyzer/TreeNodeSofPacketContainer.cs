/*
 * Collapses a run of consecutive Start of Frame packets into one tree node. The container has no
 * device, endpoint, interface or status of its own, so those columns are blank. Its timestamp,
 * stream position, speed and time come from the first child. The payload column sums up the run as
 * the first SOF packet's payload and the last SOF packet's payload, joined by an arrow.
 */
namespace BRIVIREN.UsbAnalyzer
{
	using System;
	using System.Windows.Forms;
	using System.IO;

	using Infralution.Controls.VirtualTree;

	
	/// <summary>
	/// Summary description for TreeNodeSofPacketContainer.
	/// </summary>
	public class TreeNodeSofPacketContainer : TreeNodeObject
	{
		public TreeNodeSofPacketContainer(BinaryReader brNdsStream,BinaryReader brAtmStream) 
			: base (brNdsStream,brAtmStream)
		{
		}
		/// <summary>
		/// Delegates to the first child, so the group is placed by its first packet.
		/// </summary>
		public override long GetRawTimestamp()
		{
			TreeNodeObject theFirstSofTreeNode = (TreeNodeObject)( ChildTreeNodes[0]);
			return theFirstSofTreeNode.GetRawTimestamp();
		}
		public override long GetNodeAtmStreamPosition()
		{
			TreeNodeObject theFirstSofTreeNode = (TreeNodeObject)( ChildTreeNodes[0]);
			return theFirstSofTreeNode.GetNodeAtmStreamPosition();
		}
		public override void DisplayDetailsPane(Panel detailsPanel)
		{
			string resourceName = "BRIVIREN.UsbAnalyzer.Resources.SofPacketContainer.rtf" ;

			new RtfDetailsForm(detailsPanel,resourceName,"Consecutive SOF Packets");

		}
		public override void DisplayHexViewerPane(Panel hexViewerPanel)
		{		
			new HexViewerForm(hexViewerPanel,null,null);

		}
		public override string _Item
		{
			get
			{
				return string.Format("Start of Frame Packets ({0:n0})",ChildTreeNodes.Count) ;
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
				return ((TreeNodeObject) ChildTreeNodes[0]).Speed ;
			}
		}
		public override string Payload
		{
			get
			{
				// Assumes the first child is a TreeNodeSofPacket. The end of the range is found by
				// stepping back from the last child until a TreeNodeSofPacket turns up, so
				// trailing children of other types are skipped.
				TreeNodeSofPacket theFirstChildTreeNode = (TreeNodeSofPacket) ChildTreeNodes[0] ;
				TreeNodeObject lastDecodableChildTreeNode = (TreeNodeObject) ChildTreeNodes[ ChildTreeNodes.Count - 1] ;

				int i = this.ChildTreeNodes.Count - 1; 
				// Example: with five children where only index 4 is not an SOF packet, i starts at
				// 4 and the loop loads index 3. That child is an SOF packet, so the loop stops and
				// the result is "first -> payload of index 3".
				while (!(lastDecodableChildTreeNode is TreeNodeSofPacket) && i >= 0)
				{
					lastDecodableChildTreeNode = (TreeNodeObject) ChildTreeNodes[--i] ;
				}
				TreeNodeSofPacket theLastChildTreeNode = (TreeNodeSofPacket) lastDecodableChildTreeNode ;
			
				return String.Format("{0} -> {1}",theFirstChildTreeNode.Payload,theLastChildTreeNode.Payload );
			}
		}
		public override string Time
		{
			get
			{
				return ((TreeNodeSofPacket) ChildTreeNodes[0]).Time;
			}
		}
	}		
} // end of namespace

/*
 * Models one node of a protocol tree whose structure lives in one binary stream (nds) and whose
 * message data lives in another (atm). CreateFromStream reads a type byte and builds the matching
 * subclass, whose base constructor reads speed, interface, isochronous flag, microframe, atm
 * position and child offsets. The node is a read-only IList over those offsets: indexing seeks to
 * a child's offset and builds a fresh child, recording its index and parent. The atm message is
 * read lazily by InitState, and relative times walk parents and siblings back to the previous
 * leaf.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Collections;

namespace BRIVIREN.UsbAnalyzer
{
	//================================================================================================
	//================================================================================================
	abstract public class TreeNodeObject : IList
	{
		/// <summary>
		/// Holds the nds stream offset of each child as a boxed long, not child objects; children
		/// are rebuilt on every index access.
		/// </summary>
		private ArrayList m_alChildTreeNodes = new ArrayList();

		// This is set in the accessor (set property). This allows for positive identification
		// of this object's index in its parent's list when the parent is doing things like 
		// enumeration and needs to know each child's index.
		private int m_i32ChildNodeIndex = -1; 

		//--------------------------------------------------------------------------------------------
		//
		//--------------------------------------------------------------------------------------------
		public TreeNodeObject(BinaryReader brNdsStream, BinaryReader brAtmStream)
		{
			m_brNdsStream = brNdsStream;
			m_brAtmStream = brAtmStream;

			//------------------------------------------
			// This code must match what the analyzer is
			// doing in the NodeObject constructor. It's
			// assumed that the reader is positioned at
			// the first byte.
			//------------------------------------------
			m_linkSpeed = (LinkSpeed)(brNdsStream.ReadByte());
			m_byInterface = brNdsStream.ReadByte();
			m_bIsoTransaction = (brNdsStream.ReadByte() == 1);
			m_byMicroFrameNo = brNdsStream.ReadByte();

			// Offset of this node's message in the atm stream, used later by InitState; nothing is
			// read from the atm stream during construction.
			m_i64NodeAtmStreamPosition = brNdsStream.ReadInt64();

			// Read the child node offsets into the array list.
			// The child nodes are not fetched at this point.
			int i32ChildTreeNodeCount = brNdsStream.ReadInt32();
			for (int i = 0; i < i32ChildTreeNodeCount; i++)
			{
				m_alChildTreeNodes.Add(brNdsStream.ReadInt64());
			}
		}
		//--------------------------------------------------------
		// Initialize the internal state of this object, specifically
		// the AnalyzerMessage and any other derived class variable.
		// Do NOT do this in the constructor as it it is a memory and
		// time hit that should only occur when thr view requests info
		// on this object.
		//--------------------------------------------------------
		protected virtual void InitState()
		{
			// The lock keeps the seek and the read together when other nodes share the same atm
			// reader, and m_bInitialized is checked inside it so the message is read at most once
			// per object. Because the indexer builds a new child object on each access, each such
			// object reads its message again on first use.
			lock (m_brAtmStream)
			{
				if (m_bInitialized == false)
				{
					m_brAtmStream.BaseStream.Position = m_i64NodeAtmStreamPosition;
					m_msg = AnalyzerMessage.CreateFromStream(m_brAtmStream);
					m_bInitialized = true;
				}
			}
		}
		//--------------------------------------------------------
		//--------------------------------------------------------
		public virtual string Interface
		{
			get	{ return m_byInterface.ToString(); }
		}
		//--------------------------------------------------------
		//--------------------------------------------------------
		public virtual string Speed
		{
			get 
			{
				// Link speed values other than the three named ones give an empty string.
				switch (m_linkSpeed)
				{
					case LinkSpeed.LowSpeed:  return "LS";
					case LinkSpeed.FullSpeed: return "FS";
					case LinkSpeed.HighSpeed: return "HS";
					default:                  return "";
				}
			} 
		}
		//--------------------------------------------------------
		// Get the time string.
		//--------------------------------------------------------
		public virtual string Time
		{
			get	
			{
				InitState();

				// In relative mode the shown time is the gap since the previous leaf node in tree
				// order, and the first leaf shows zero; raw stamps of 1500 here and 1200 on the
				// previous leaf give a delta of 300 ticks. Otherwise it is this message's absolute
				// stamp minus ApplicationState.TimeReference.
				if (ApplicationState.RelativeTimestamps)
				{
					TreeNodeObject objPrevLeafNode = this.GetPreviousLeafNode();
					if (objPrevLeafNode == null)
					{
						UsbTimestamp usbTimestamp = new UsbTimestamp(0);
						return usbTimestamp.Formatted;
					}
					else
					{
						long i64ThisTimestamp = this.GetRawTimestamp();
						long i64PrevTimestamp = objPrevLeafNode.GetRawTimestamp();
						long i64TimestampDelta = i64ThisTimestamp - i64PrevTimestamp;
						
						UsbTimestamp usbTimestamp = new UsbTimestamp(i64TimestampDelta);
						return usbTimestamp.Formatted;
					}
				}
				else
				{
					long i64TimestampDelta = m_msg.i64AbsoluteTimeStampTicks - ApplicationState.TimeReference;
					
					UsbTimestamp usbTimestamp = new UsbTimestamp(i64TimestampDelta);
					return usbTimestamp.Formatted;
				}
			}
		}
		//--------------------------------------------------------
		// Get the previous leaf node
		//--------------------------------------------------------
		private TreeNodeObject GetPreviousLeafNode()
		{
			// Under the root, the previous leaf is the deepest last descendant of the previous
			// top-level node; the first top-level node has none.
			if (this.ParentNode is ProtocolViewRootNode)
			{
				if (this.ChildNodeIndex > 0)
				{
					ProtocolViewRootNode node = this.ParentNode as ProtocolViewRootNode;
					TreeNodeObject objPrevNode = (TreeNodeObject)(node.ChildTreeNodes[this.ChildNodeIndex -1]);
					return objPrevNode.GetLastChildNodeInTreeFragment();
				}
				else
				{
					return null;
				}
			}
			else
			{
				// Inside a subtree, a node with an earlier sibling takes that sibling's last
				// descendant. For the child at index 3 the result is the deepest last node under
				// the child at index 2, or that child itself if it has no children.
				if (this.ChildNodeIndex > 0)
				{
					TreeNodeObject node = this.ParentNode as TreeNodeObject;
					TreeNodeObject objPrevNode = (TreeNodeObject)(node.ChildTreeNodes[this.ChildNodeIndex -1]);
					return objPrevNode.GetLastChildNodeInTreeFragment();
				}
				else
				{
					///////////////////////////////////////////////////
					// The first child of this parent. To find the 
					// previous leaf node, navigate up to the first 
					// parent that has a peer sitting before it.
					///////////////////////////////////////////////////
					TreeNodeObject node = this;
					// Climbs while the current node is a first child and stops at the first
					// ancestor that has an earlier sibling. It returns null when a first child's
					// parent is not a TreeNodeObject, since nothing precedes it under the root.
					while (node.ChildNodeIndex == 0)
					{
						if (!(node.ParentNode is TreeNodeObject))
						{
							return null;
						}
						node = node.ParentNode as TreeNodeObject;
					}
					
					// The ancestor found may sit directly under the root, so both parent kinds are
					// handled to reach its earlier sibling.
					if (node.ParentNode is TreeNodeObject)
					{
						TreeNodeObject parentNode = node.ParentNode as TreeNodeObject;
						TreeNodeObject objPrevNode = (TreeNodeObject)(parentNode.ChildTreeNodes[node.ChildNodeIndex - 1]);
						return objPrevNode.GetLastChildNodeInTreeFragment();
					}
					else
					{
						ProtocolViewRootNode parentNode = node.ParentNode as ProtocolViewRootNode;
						TreeNodeObject objPrevNode = (TreeNodeObject)(parentNode.ChildTreeNodes[node.ChildNodeIndex - 1]);
						return objPrevNode.GetLastChildNodeInTreeFragment();
					}
				}
			}
		}
		//--------------------------------------------------------
		//--------------------------------------------------------
		public virtual byte[] GetPayLoadBytes()
		{
			// Base nodes carry no payload and return an empty array rather than null.
			return new byte[0];
		}
		//--------------------------------------------------------
		//--------------------------------------------------------
		public virtual long GetRawTimestamp()
		{
			InitState();
			// Triggers the lazy atm read, so the first call on each object seeks the shared atm
			// reader.
			return m_msg.i64AbsoluteTimeStampTicks;
		}

		//--------------------------------------------------------
		//--------------------------------------------------------
		public int ChildNodeIndex
		{
			get { return m_i32ChildNodeIndex; }
			set { m_i32ChildNodeIndex = value; }
		}
		//--------------------------------------------------------
		//--------------------------------------------------------
		public object ParentNode
		{
			get { return m_parentNode; }
			set { m_parentNode = value; }
		}
		//--------------------------------------------------------
		//--------------------------------------------------------
		public IList ChildTreeNodes
		{
			// The node is its own child list, so indexing ChildTreeNodes goes through the indexer
			// below.
			get { return this; }
		}
		//--------------------------------------------------------
		//--------------------------------------------------------
		public TreeNodeObject GetLastChildNodeInTreeFragment()
		{
			// Descends through the last child at each level until it reaches a node with no
			// children. Each step builds a new child object by reading the nds stream, so the cost
			// grows with depth.
			int i32ChildNodeCount = this.ChildTreeNodes.Count;
			if (i32ChildNodeCount == 0)
			{
				return this;
			}
			else
			{
				return ((TreeNodeObject)(this.ChildTreeNodes[i32ChildNodeCount - 1])).GetLastChildNodeInTreeFragment();
			}
		}
		//--------------------------------------------------------
		// The data for this object is read from a *.atm file.
		// The position of the data for this specific object must 
		// be known in order for this object to parse and display
		// its data. This function returns the position of the 
		// atm file data for this object.
		//--------------------------------------------------------
		public virtual long GetNodeAtmStreamPosition()
		{
			return m_i64NodeAtmStreamPosition;
		}
		//--------------------------------------------------------
		//--------------------------------------------------------
		public static TreeNodeObject CreateFromStream(BinaryReader brNdsStream, BinaryReader brAtmStream)
		{
			//------------------------------------------
			// This code assumes the specified stream
			// is at the correct position.
			//------------------------------------------
			byte byNodeType = brNdsStream.ReadByte();
			// The type byte is consumed here, so the nds reader must sit on it; the chosen
			// constructor then reads the rest of the record from the next byte.
			TreeNodeType nodeType = (TreeNodeType)byNodeType;
			
			switch (nodeType)
			{
				case TreeNodeType.TreeNodeAckPacket:               return new TreeNodeAckPacket(brNdsStream, brAtmStream);
				case TreeNodeType.TreeNodeData0Packet:             return new TreeNodeData0Packet(brNdsStream, brAtmStream);
				case TreeNodeType.TreeNodeData1Packet:             return new TreeNodeData1Packet(brNdsStream, brAtmStream);
				case TreeNodeType.TreeNodeData2Packet:             return new TreeNodeData2Packet(brNdsStream, brAtmStream);
				case TreeNodeType.TreeNodeDeviceChirp:             return new TreeNodeDeviceChirp(brNdsStream, brAtmStream);
				case TreeNodeType.TreeNodeDeviceDisconnected:      return new TreeNodeDeviceDisconnected(brNdsStream, brAtmStream);
				case TreeNodeType.TreeNodeDeviceRequest:           return new TreeNodeDeviceRequest(brNdsStream, brAtmStream);
				case TreeNodeType.TreeNodeFsOrHsDeviceConnection:  return new TreeNodeFsOrHsDeviceConnection(brNdsStream, brAtmStream);
				case TreeNodeType.TreeNodeHostChirp:               return new TreeNodeHostChirp(brNdsStream, brAtmStream);
				case TreeNodeType.TreeNodeHsIdle:                  return new TreeNodeHsIdle(brNdsStream, brAtmStream);
				case TreeNodeType.TreeNodeInPacket:                return new TreeNodeInPacket(brNdsStream, brAtmStream);
				case TreeNodeType.TreeNodeInTransaction:           return new TreeNodeInTransaction(brNdsStream, brAtmStream);
				case TreeNodeType.TreeNodeInTransactionContainer:  return new TreeNodeInTransactionContainer(brNdsStream, brAtmStream);
				case TreeNodeType.TreeNodeInvalidPacket:           return new TreeNodeInvalidPacket(brNdsStream, brAtmStream);
				case TreeNodeType.TreeNodeLsDeviceConnection:      return new TreeNodeLsDeviceConnection(brNdsStream, brAtmStream);
				case TreeNodeType.TreeNodeMDataPacket:             return new TreeNodeMDataPacket(brNdsStream, brAtmStream);
				case TreeNodeType.TreeNodeNakPacket:               return new TreeNodeNakPacket(brNdsStream, brAtmStream);
				case TreeNodeType.TreeNodeNyetPacket:              return new TreeNodeNyetPacket(brNdsStream, brAtmStream);
				case TreeNodeType.TreeNodeOutPacket:               return new TreeNodeOutPacket(brNdsStream, brAtmStream);
				case TreeNodeType.TreeNodeOutTransaction:          return new TreeNodeOutTransaction(brNdsStream, brAtmStream);
				case TreeNodeType.TreeNodeOutTransactionContainer: return new TreeNodeOutTransactionContainer(brNdsStream, brAtmStream);
				case TreeNodeType.TreeNodePingPacket:              return new TreeNodePingPacket(brNdsStream, brAtmStream);
				case TreeNodeType.TreeNodePingTransaction:         return new TreeNodePingTransaction(brNdsStream, brAtmStream);
				case TreeNodeType.TreeNodePingTransactionContainer: return new TreeNodePingTransactionContainer(brNdsStream, brAtmStream);
				case TreeNodeType.TreeNodePrePacket:               return new TreeNodePrePacket(brNdsStream, brAtmStream);
				case TreeNodeType.TreeNodeSe0Container:            return new TreeNodeSe0Container(brNdsStream, brAtmStream);
				// The Se0, keep-alive and device-reset types share one class, which receives the
				// type to tell them apart.
				case TreeNodeType.TreeNodeSe0Object:               return new TreeNodeSe0Object(brNdsStream, brAtmStream, nodeType);
				case TreeNodeType.TreeNodeKeepAlive:               return new TreeNodeSe0Object(brNdsStream, brAtmStream, nodeType);
				case TreeNodeType.TreeNodeDeviceReset:             return new TreeNodeSe0Object(brNdsStream, brAtmStream, nodeType);
				case TreeNodeType.TreeNodeSetupPacket:             return new TreeNodeSetupPacket(brNdsStream, brAtmStream);
				case TreeNodeType.TreeNodeSetupTransaction:        return new TreeNodeSetupTransaction(brNdsStream, brAtmStream);
				case TreeNodeType.TreeNodeSofPacket:               return new TreeNodeSofPacket(brNdsStream, brAtmStream);
				case TreeNodeType.TreeNodeSofPacketContainer:      return new TreeNodeSofPacketContainer(brNdsStream, brAtmStream);
				case TreeNodeType.TreeNodeSplitPacket:             return new TreeNodeSplitPacket(brNdsStream, brAtmStream);
				case TreeNodeType.TreeNodeSplitTransaction:        return new TreeNodeSplitTransaction(brNdsStream, brAtmStream);
				case TreeNodeType.TreeNodeStallPacket:             return new TreeNodeStallPacket(brNdsStream, brAtmStream);
				case TreeNodeType.TreeNodeOtgVBusChange:           return new TreeNodeOtgVBusChange(brNdsStream, brAtmStream);
				case TreeNodeType.TreeNodeOtgSrpEvent:             return new TreeNodeOtgSrpEvent(brNdsStream, brAtmStream);
				case TreeNodeType.TreeNodeOtgHnpEvent:             return new TreeNodeOtgHnpEvent(brNdsStream, brAtmStream);
				case TreeNodeType.TreeNodeStreamMarker:            return new TreeNodeStreamMarker(brNdsStream, brAtmStream);
				// An unrecognized type byte gives null and leaves the reader just past that byte.
				default:                                           return null;
			}
		}
		//--------------------------------------------------------
		//--------------------------------------------------------
		public int Add(object value)
		{
			// Children come only from the nds record read in the constructor, so Add, Clear,
			// Insert, Remove, RemoveAt and the indexer setter all throw NotSupportedException.
			throw new NotSupportedException();
		}
		//--------------------------------------------------------
		//--------------------------------------------------------
		public void Clear()
		{
			throw new NotSupportedException();
		}
		//--------------------------------------------------------
		//--------------------------------------------------------
		public bool Contains(object value)
		{
			return false;
		}
		//--------------------------------------------------------
		//--------------------------------------------------------
		public int IndexOf(object value)
		{
			// Returns the index the indexer stored on the child instead of searching the offset
			// list; a node not obtained through an indexer reports -1.
			TreeNodeObject node = value as TreeNodeObject;
			return node.ChildNodeIndex;
		}
		//--------------------------------------------------------
		//--------------------------------------------------------
		public void Insert(int index, object value)
		{
			throw new NotSupportedException();
		}
		//--------------------------------------------------------
		//--------------------------------------------------------
		public void Remove(object value)
		{
			throw new NotSupportedException();
		}
		//--------------------------------------------------------
		//--------------------------------------------------------
		public void RemoveAt(int index)
		{
			throw new NotSupportedException();
		}
		//--------------------------------------------------------
		//--------------------------------------------------------
		public bool IsFixedSize
		{
			get { return true;	}	
		}
		//--------------------------------------------------------
		//--------------------------------------------------------
		public bool IsReadOnly
		{
			get { return true; } 
		}
		//--------------------------------------------------------
		//--------------------------------------------------------
		public object this[int index]
		{
			get
			{
				// The lock keeps the seek and the record read together, because the nds reader is
				// shared by every node built from it.
				lock (m_brNdsStream)
				{
					// Each access reads and builds a new child object, so two reads of the same
					// index give distinct objects with separate lazily loaded state.
					m_brNdsStream.BaseStream.Position = (long)m_alChildTreeNodes[index];
					TreeNodeObject childNode = CreateFromStream(m_brNdsStream, m_brAtmStream);
					// Recording the index and parent here is what lets IndexOf,
					// GetPreviousLeafNode and the relative Time walk the tree.
					childNode.ChildNodeIndex = index;
					childNode.ParentNode = this;
					return childNode;
				}
			}
			set
			{
				throw new NotSupportedException();
			}
		}
		//--------------------------------------------------------
		//--------------------------------------------------------
		public void CopyTo(Array array, int index)
		{
		}
		//--------------------------------------------------------
		//--------------------------------------------------------
		public int Count
		{
			// The count comes from the stored offsets and needs no stream access.
			get { return m_alChildTreeNodes.Count; }
		}
		//--------------------------------------------------------
		//--------------------------------------------------------
		public bool IsSynchronized
		{
			get { return true; } 
		}
		//--------------------------------------------------------
		//--------------------------------------------------------
		public object SyncRoot
		{
			get { return this; }
		}
		//--------------------------------------------------------
		//--------------------------------------------------------
		public IEnumerator GetEnumerator()
		{
			// Enumeration is delegated to ChildTreeNodeEnumerator, constructed over this node.
			return new ChildTreeNodeEnumerator(this);
		}

		abstract public void DisplayDetailsPane(Panel detailsPanel);
		abstract public void DisplayHexViewerPane(Panel hexViewerPanel);

		abstract public string _Item { get; } // appease FxCop
		abstract public string Device { get; }
		abstract public string Endpoint { get; }
		abstract public string Status { get; }
		abstract public string Payload { get; }

		public OffsetAndLength HighlightRange
		{
			get { return m_highlightRange;  }
			set { m_highlightRange = value; }
		}

		public Marker Marker 
		{
			get { return m_marker;  }
			set { m_marker = value; }
		}

		public Image Image
		{
			get { return m_image;  }
			set { m_image = value; }
		}

		//--------------------------------------------------------
		// Bind the data sources for this object.
		//--------------------------------------------------------
		private BinaryReader m_brNdsStream;     
		/// <summary>
		/// Protected so derived classes can read their own data from the atm stream; the nds reader
		/// stays private to this class.
		/// </summary>
		protected BinaryReader m_brAtmStream;   
		protected LinkSpeed m_linkSpeed;
		protected byte m_byInterface;
		protected bool m_bIsoTransaction;
		protected byte m_byMicroFrameNo;
		protected long m_i64NodeAtmStreamPosition;
		/// <summary>
		/// Set by InitState once m_msg has been read, and false until Time, GetRawTimestamp or a
		/// derived caller runs it.
		/// </summary>
		protected bool m_bInitialized;
		/// <summary>
		/// Holds the parent set through ParentNode; GetPreviousLeafNode treats it as either a
		/// TreeNodeObject or a ProtocolViewRootNode.
		/// </summary>
		private   object m_parentNode;

		// Only initialized when needed, see InitState().
		protected AnalyzerMessage m_msg;

		// This is the range of data in the hex viewer control that is to be highlighted according
		// to the function of this object. This is used to highlight the protocol bytes, e.g. 
		// SYNC, PID, CRC5, etc.
		OffsetAndLength m_highlightRange;
		Marker m_marker;
		Image m_image;
	}
}

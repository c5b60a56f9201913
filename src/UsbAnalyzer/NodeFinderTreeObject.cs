/*
 * Steps the main tree control through stored lists of matches, one list per category such as data
 * packets, token packets or device requests. The categories form a fixed tree that the
 * constructors build. Each category node reads an index file of 8-byte offsets, where each offset
 * locates a path record in temp.tnp, and that path picks the row to select and scroll into view.
 * Start opens the index files of the node it is called on and of every node beneath it, and Stop
 * closes them and rewinds each cursor. Between the two, the previous, next and set-index calls
 * move a zero-based cursor and re-navigate, while Count and Current report the list size and the
 * one-based position as text.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using Infralution.Controls.VirtualTree;

namespace BRIVIREN.UsbAnalyzer
{
	public abstract class NodeFinderTreeObject
	{
		/// <summary>
		/// Child nodes in the order they were added; Start and Stop visit them in this order, after
		/// handling this node itself.
		/// </summary>
		private ArrayList m_alChildStatNodes = new ArrayList();
		/// <summary>
		/// True only after this node's index file opened; while false the node reports zero entries
		/// and every navigation call does nothing.
		/// </summary>
		private bool m_bStarted = false;
		/// <summary>
		/// Index file path, which the subclasses give as a bare name, so FileStream resolves it
		/// against the current directory; null for the root.
		/// </summary>
		private string m_strNpiFileName;
		/// <summary>
		/// Reader over the index file, replaced on each successful Start.
		/// </summary>
		private BinaryReader m_brNpiStream;
		/// <summary>
		/// Zero-based cursor into the index file's entries; the select methods keep it between 0
		/// and the count minus 1, and Stop resets it to 0.
		/// </summary>
		private int m_i32CurrentLinkedTreeNodeObjectIndex;

		/// <summary>
		/// Only stores the path; no file is touched until Start.
		/// </summary>
		public NodeFinderTreeObject( string strNpiFileName )
		{
			m_strNpiFileName = strNpiFileName;
		}

		/// <summary>
		/// Subclasses fill this in their constructors; it is the live list, so anything a caller
		/// adds also takes part in Start and Stop.
		/// </summary>
		public IList ChildStatNodes { get { return m_alChildStatNodes; } }

		/// <summary>
		/// Display label of the category, fixed per subclass.
		/// </summary>
		public abstract string Item { get; }

		/// <summary>
		/// Opens this node's index file read-only, then starts every child whatever the outcome
		/// here. The share mode still lets others open the file for reading or writing while this
		/// reader holds it. A failure to open, such as a missing file, is swallowed and leaves
		/// m_bStarted false, so that node simply reports zero entries. The root ends up in that
		/// state because FileStream throws for its null path.
		/// </summary>
		public virtual void Start()
		{
			try
			{
				Stream strmNpiStream = new FileStream( m_strNpiFileName, FileMode.Open,
					FileAccess.Read, FileShare.ReadWrite );
				m_brNpiStream = new BinaryReader( strmNpiStream );
				// Set only after both the stream and the reader exist, so a started node always
				// has a reader to seek and read.
				m_bStarted = true;
			}
			catch( Exception )
			{
			}

			// Children start even when this node failed, so one missing file does not disable its
			// subtree.
			foreach( NodeFinderTreeObject child in m_alChildStatNodes )
			{
				child.Start();
			}
		}

		/// <summary>
		/// Closes this node's reader and rewinds the cursor, then stops each child. The child loop
		/// sits outside the try, so children are stopped even if closing this node's reader throws.
		/// </summary>
		public virtual void Stop()
		{
			try
			{
				// Null when Start never succeeded on this node, as for the root.
				if( m_brNpiStream != null ) { m_brNpiStream.Close(); }
				// Rewinding here makes the next Start begin at the first entry, because Start
				// itself leaves the cursor alone.
				m_i32CurrentLinkedTreeNodeObjectIndex = 0;
				m_bStarted = false;
			}
			catch( Exception )
			{
			}

			foreach( NodeFinderTreeObject child in m_alChildStatNodes )
			{
				child.Stop();
			}
		}

		/// <summary>
		/// Navigates the main tree to the entry under the cursor. It reads the cursor's 8-byte
		/// offset from the index file, opens temp.tnp at that offset to rebuild a path record,
		/// finds the row that path names and selects it. It then scrolls so the row sits near the
		/// middle of the view. Does nothing while the node has no entries or is not started.
		/// </summary>
		public void SelectCurrentTreeNode()
		{
			if( NumLinkedTreeNodeObjects > 0 )
			{
				// Entries are 8 bytes each, so entry 3 starts at byte 24; the multiplication is
				// done in long, so large indexes cannot overflow int.
				m_brNpiStream.BaseStream.Position = m_i32CurrentLinkedTreeNodeObjectIndex * 8L;
				long i64TnpItemPosition = m_brNpiStream.ReadInt64();

				// The path file is opened by a fixed relative name for each selection and closed
				// again as soon as the record is read.
				Stream strmTnpStream = new FileStream( "temp.tnp", FileMode.Open, FileAccess.Read, FileShare.ReadWrite );
				BinaryReader brTnpStream = new BinaryReader( strmTnpStream );
				brTnpStream.BaseStream.Position = i64TnpItemPosition;

				// The record is parsed before the reader is closed, since CreateFromTnpStream
				// reads from the position just set.
				TreeNodePathItem tnpiTnpItem = TreeNodePathItem.CreateFromTnpStream( brTnpStream );
				brTnpStream.Close();

				VirtualTree vstcMainTreeControl = ApplicationState.MainTreeControl;
				// Layout is suspended across the select and the scroll, so the control lays out
				// once at ResumeLayout rather than in between.
				vstcMainTreeControl.SuspendLayout();

				// FindRowByIndex resolves the record's trimmed path to a row, and assigning that
				// row's Item moves the control's selection to it.
				Row rowRowToNavigateTo = vstcMainTreeControl.FindRowByIndex( tnpiTnpItem.GetTrimmedTreeNodePath() );
				vstcMainTreeControl.SelectedItem = rowRowToNavigateTo.Item;

				// Read back from the control rather than reusing the found row, so scrolling
				// follows whatever the control actually selected; the null check covers no
				// selection.
				Row rowSelectedRow = vstcMainTreeControl.SelectedRow;
				if( rowSelectedRow != null )
				{
					// Places the selected row half a page below the top: with the row at index 120
					// and 30 visible rows, the new top row is 120 - 15 = 105.
					int i32NewFirstRowIndex = rowSelectedRow.RowIndex - vstcMainTreeControl.NumVisibleRows / 2;
					// Near the start of the tree the subtraction goes below the first row; for
					// example, row 5 with 30 visible rows gives -10, so the top is clamped to
					// FirstRowIndex.
					if( i32NewFirstRowIndex < vstcMainTreeControl.FirstRowIndex )
					{
						i32NewFirstRowIndex = vstcMainTreeControl.FirstRowIndex;
					}
					vstcMainTreeControl.TopRowIndex = i32NewFirstRowIndex;
				}

				vstcMainTreeControl.ResumeLayout();
			}
		}

		/// <summary>
		/// Moves the cursor back one entry and navigates. At the first entry it stays put but still
		/// re-selects that entry, so the tree returns there after the user has moved elsewhere.
		/// </summary>
		public void SelectPreviousTreeNode()
		{
			if( NumLinkedTreeNodeObjects > 0 )
			{
				if( m_i32CurrentLinkedTreeNodeObjectIndex > 0 )
				{
					m_i32CurrentLinkedTreeNodeObjectIndex--;
				}

				SelectCurrentTreeNode();
			}
		}

		/// <summary>
		/// Moves the cursor forward one entry and navigates. At the last entry it stays there and
		/// re-selects it, mirroring SelectPreviousTreeNode.
		/// </summary>
		public void SelectNextTreeNode()
		{
			if( NumLinkedTreeNodeObjects > 0 )
			{
				// With 10 entries the cursor stops at 9, the last valid zero-based index.
				if( m_i32CurrentLinkedTreeNodeObjectIndex < NumLinkedTreeNodeObjects - 1 )
				{
					m_i32CurrentLinkedTreeNodeObjectIndex++;
				}

				SelectCurrentTreeNode();
			}
		}

		/// <summary>
		/// Takes a one-based position, clamps it into the range 1 to the entry count, stores it
		/// zero-based and navigates there. Returns the position actually used, so a caller can show
		/// the corrected value: with 10 entries, 0 becomes 1 (cursor 0) and 25 becomes 10 (cursor
		/// 9). Returns 0 without navigating when the node has no entries.
		/// </summary>
		public int SetCurrentIndex( int i32NewCurrentIndex )
		{
			if( NumLinkedTreeNodeObjects == 0 ) { return 0; }

			if( i32NewCurrentIndex < 1 ) { i32NewCurrentIndex = 1; }
			else if( i32NewCurrentIndex > NumLinkedTreeNodeObjects ) { i32NewCurrentIndex = NumLinkedTreeNodeObjects; }
			// Stored zero-based to match the index-file layout that SelectCurrentTreeNode reads.
			m_i32CurrentLinkedTreeNodeObjectIndex = i32NewCurrentIndex - 1;

			SelectCurrentTreeNode();

			return i32NewCurrentIndex;
		}

		/// <summary>
		/// Entry count as text, using the current culture's group separators; for example, 12345
		/// shows as 12,345 under a culture that uses commas. A node that is not started shows 0.
		/// </summary>
		public virtual string Count { get { return String.Format( "{0:N0}", NumLinkedTreeNodeObjects ); } }

		/// <summary>
		/// One-based position of the cursor, so cursor 0 shows as 1. Shows 0 when there are no
		/// entries, so an empty list does not report position 1.
		/// </summary>
		public virtual string Current { get { return ( NumLinkedTreeNodeObjects == 0 ) ? "0" : String.Format( "{0:N0}", m_i32CurrentLinkedTreeNodeObjectIndex + 1 ); } }

		/// <summary>
		/// Fixed label text, the same for every node and independent of the cursor.
		/// </summary>
		public virtual string Previous { get { return "Goto Previous"; } }

		public virtual string Next { get { return "Goto Next"; } }

		/// <summary>
		/// Number of whole 8-byte entries in the index file, taken from the stream's length on each
		/// read rather than cached at Start. Integer division drops a trailing partial entry: 8,004
		/// bytes gives 1,000 entries.
		/// </summary>
		private int NumLinkedTreeNodeObjects
		{
			get
			{
				if( m_bStarted )
				{
					// Only read while started, because otherwise the reader is absent or closed.
					return (int)(m_brNpiStream.BaseStream.Length / 8L);
				}
				else
				{
					return 0;
				}
			}
		}
	}

	/// <summary>
	/// Top of the category tree. It has no index file of its own, so it reports zero entries and
	/// serves only to hold, start and stop the nine category groups.
	/// </summary>
	public class NodeFinderRootNode : NodeFinderTreeObject
	{
		private StatDataPackets m_statDataPackets = new StatDataPackets();
		private StatTokenPackets m_statTokenPackets = new StatTokenPackets();
		private StatBusEvents m_statBusEvents = new StatBusEvents();
		private StatHandshakePackets m_statHandshakePackets = new StatHandshakePackets();
		private StatTransactions m_statTransactions = new StatTransactions();
		private StatDeviceRequests m_statDeviceRequests = new StatDeviceRequests();
		private StatInvalidPackets m_statInvalidPackets = new StatInvalidPackets();
		private StatOtgEvents m_statOtgEvents = new StatOtgEvents();
		private StatStreamMarkers m_statStreamMarkers = new StatStreamMarkers();

		public NodeFinderRootNode()
			:
			base( null )
		{
			// Field initializers run before this constructor body, so each group already exists
			// here; the Add order is the order in which Start and Stop reach the groups.
			ChildStatNodes.Add( m_statDataPackets );
			ChildStatNodes.Add( m_statTokenPackets );
			ChildStatNodes.Add( m_statBusEvents );
			ChildStatNodes.Add( m_statHandshakePackets );
			ChildStatNodes.Add( m_statTransactions );
			ChildStatNodes.Add( m_statDeviceRequests );
			ChildStatNodes.Add( m_statInvalidPackets );
			ChildStatNodes.Add( m_statOtgEvents );
			ChildStatNodes.Add( m_statStreamMarkers );
		}

		public override string Item { get { return "Node Finder Root Node"; } }
	}

	/// <summary>
	/// Category group with its own index file, nodfnd0.npi, and four sub-categories that each have
	/// their own file; a group and its children start and stop together through the base class.
	/// </summary>
	public class StatDataPackets : NodeFinderTreeObject
	{
		private StatData0Packets m_statData0Packets = new StatData0Packets();
		private StatData1Packets m_statData1Packets = new StatData1Packets();
		private StatData2Packets m_statData2Packets = new StatData2Packets();
		private StatMDataPackets m_statMDataPackets = new StatMDataPackets();

		public StatDataPackets()
			:
			base( "nodfnd0.npi" )
		{
			ChildStatNodes.Add( m_statData0Packets );
			ChildStatNodes.Add( m_statData1Packets );
			ChildStatNodes.Add( m_statData2Packets );
			ChildStatNodes.Add( m_statMDataPackets );
		}

		public override string Item { get { return "Data Packets"; } }
	}

	/// <summary>
	/// Leaf category with no children, just an index file and a label; the other leaf classes
	/// follow the same pattern with their own file number.
	/// </summary>
	public class StatData0Packets : NodeFinderTreeObject
	{
		public StatData0Packets()
			:
			base( "nodfnd1.npi" )
		{
		}

		public override string Item { get { return "DATA0 Packets"; } }
	}

	public class StatData1Packets : NodeFinderTreeObject
	{
		public StatData1Packets()
			:
			base( "nodfnd2.npi" )
		{
		}

		public override string Item { get { return "DATA1 Packets"; } }
	}

	public class StatData2Packets : NodeFinderTreeObject
	{
		public StatData2Packets()
			:
			base( "nodfnd3.npi" )
		{
		}

		public override string Item { get { return "DATA2 Packets"; } }
	}

	public class StatMDataPackets : NodeFinderTreeObject
	{
		public StatMDataPackets()
			:
			base( "nodfnd4.npi" )
		{
		}

		public override string Item { get { return "MDATA Packets"; } }
	}

	/// <summary>
	/// Token packet group with seven children; the group's own file is separate from its children's
	/// files and numbered just before them.
	/// </summary>
	public class StatTokenPackets : NodeFinderTreeObject
	{
		private StatInPackets m_statInPackets = new StatInPackets();
		private StatOutPackets m_statOutPackets = new StatOutPackets();
		private StatPingPackets m_statPingPackets = new StatPingPackets();
		private StatSetupPackets m_statSetupPackets = new StatSetupPackets();
		private StatSofPackets m_statSofPackets = new StatSofPackets();
		private StatSplitPackets m_statSplitPackets = new StatSplitPackets();
		private StatPrePackets m_statPrePackets = new StatPrePackets();

		public StatTokenPackets()
			:
			base( "nodfnd5.npi" )
		{
			ChildStatNodes.Add( m_statInPackets );
			ChildStatNodes.Add( m_statOutPackets );
			ChildStatNodes.Add( m_statPingPackets );
			ChildStatNodes.Add( m_statSetupPackets );
			ChildStatNodes.Add( m_statSofPackets );
			ChildStatNodes.Add( m_statSplitPackets );
			ChildStatNodes.Add( m_statPrePackets );
		}

		public override string Item { get { return "Token Packets"; } }
	}

	public class StatInPackets : NodeFinderTreeObject
	{
		public StatInPackets()
			:
			base( "nodfnd6.npi" )
		{
		}

		public override string Item { get { return "IN Packets"; } }
	}

	public class StatOutPackets : NodeFinderTreeObject
	{
		public StatOutPackets()
			:
			base( "nodfnd7.npi" )
		{
		}

		public override string Item { get { return "OUT Packets"; } }
	}

	public class StatPingPackets : NodeFinderTreeObject
	{
		public StatPingPackets()
			:
			base( "nodfnd8.npi" )
		{
		}

		public override string Item { get { return "PING Packets"; } }
	}

	public class StatSetupPackets : NodeFinderTreeObject
	{
		public StatSetupPackets()
			:
			base( "nodfnd9.npi" )
		{
		}

		public override string Item { get { return "SETUP Packets"; } }
	}

	public class StatSofPackets : NodeFinderTreeObject
	{
		public StatSofPackets()
			:
			base( "nodfnd10.npi" )
		{
		}

		public override string Item { get { return "SOF Packets"; } }
	}

	public class StatSplitPackets : NodeFinderTreeObject
	{
		public StatSplitPackets()
			:
			base( "nodfnd11.npi" )
		{
		}

		public override string Item { get { return "SPLIT Packets"; } }
	}

	public class StatPrePackets : NodeFinderTreeObject
	{
		public StatPrePackets()
			:
			base( "nodfnd12.npi" )
		{
		}

		public override string Item { get { return "PRE Packets"; } }
	}

	/// <summary>
	/// Bus event group whose six children cover connections, disconnections, chirps, keep-alives
	/// and resets, each read from its own file.
	/// </summary>
	public class StatBusEvents : NodeFinderTreeObject
	{
		private StatDeviceConnections m_statDeviceConnections = new StatDeviceConnections();
		private StatDeviceDisconnections m_statDeviceDisconnections = new StatDeviceDisconnections();
		private StatDeviceChirps m_statDeviceChirps = new StatDeviceChirps();
		private StatHostChirps m_statHostChirps = new StatHostChirps();
		private StatKeepAlives m_statKeepAlives = new StatKeepAlives();
		private StatDeviceResets m_statDeviceResets = new StatDeviceResets();

		public StatBusEvents()
			:
			base( "nodfnd13.npi" )
		{
			ChildStatNodes.Add( m_statDeviceConnections );
			ChildStatNodes.Add( m_statDeviceDisconnections );
			ChildStatNodes.Add( m_statDeviceChirps );
			ChildStatNodes.Add( m_statHostChirps );
			ChildStatNodes.Add( m_statKeepAlives );
			ChildStatNodes.Add( m_statDeviceResets );
		}

		public override string Item { get { return "Bus Events"; } }
	}

	public class StatDeviceConnections : NodeFinderTreeObject
	{
		public StatDeviceConnections()
			:
			base( "nodfnd14.npi" )
		{
		}

		public override string Item { get { return "Device Connections"; } }
	}

	public class StatDeviceDisconnections : NodeFinderTreeObject
	{
		public StatDeviceDisconnections()
			:
			base( "nodfnd15.npi" )
		{
		}

		public override string Item { get { return "Device Disconnections"; } }
	}

	public class StatDeviceChirps : NodeFinderTreeObject
	{
		public StatDeviceChirps()
			:
			base( "nodfnd16.npi" )
		{
		}

		public override string Item { get { return "Device Chirps"; } }
	}

	public class StatHostChirps : NodeFinderTreeObject
	{
		public StatHostChirps()
			:
			base( "nodfnd17.npi" )
		{
		}

		public override string Item { get { return "Host Chirps"; } }
	}

	public class StatKeepAlives : NodeFinderTreeObject
	{
		public StatKeepAlives()
			:
			base( "nodfnd18.npi" )
		{
		}

		public override string Item { get { return "Keep-Alives"; } }
	}

	public class StatDeviceResets : NodeFinderTreeObject
	{
		public StatDeviceResets()
			:
			base( "nodfnd19.npi" )
		{
		}

		public override string Item { get { return "Device Resets"; } }
	}

	/// <summary>
	/// Handshake packet group with four children, whose files are numbered directly after the
	/// group's own file.
	/// </summary>
	public class StatHandshakePackets : NodeFinderTreeObject
	{
		private StatAckPackets m_statAckPackets = new StatAckPackets();
		private StatNakPackets m_statNakPackets = new StatNakPackets();
		private StatNyetPackets m_statNyetPackets = new StatNyetPackets();
		private StatStallPackets m_statStallPackets = new StatStallPackets();

		public StatHandshakePackets()
			:
			base( "nodfnd20.npi" )
		{
			ChildStatNodes.Add( m_statAckPackets );
			ChildStatNodes.Add( m_statNakPackets );
			ChildStatNodes.Add( m_statNyetPackets );
			ChildStatNodes.Add( m_statStallPackets );
		}

		public override string Item { get { return "Handshake Packets"; } }
	}

	public class StatAckPackets : NodeFinderTreeObject
	{
		public StatAckPackets()
			:
			base( "nodfnd21.npi" )
		{
		}

		public override string Item { get { return "ACK Packets"; } }
	}

	public class StatNakPackets : NodeFinderTreeObject
	{
		public StatNakPackets()
			:
			base( "nodfnd22.npi" )
		{
		}

		public override string Item { get { return "NAK Packets"; } }
	}

	public class StatNyetPackets : NodeFinderTreeObject
	{
		public StatNyetPackets()
			:
			base( "nodfnd23.npi" )
		{
		}

		public override string Item { get { return "NYET Packets"; } }
	}

	public class StatStallPackets : NodeFinderTreeObject
	{
		public StatStallPackets()
			:
			base( "nodfnd24.npi" )
		{
		}

		public override string Item { get { return "STALL Packets"; } }
	}

	/// <summary>
	/// Transaction group with five children, one per transaction kind.
	/// </summary>
	public class StatTransactions : NodeFinderTreeObject
	{
		private StatInTransactions m_statInTransactions = new StatInTransactions();
		private StatOutTransactions m_statOutTransactions = new StatOutTransactions();
		private StatPingTransactions m_statPingTransactions = new StatPingTransactions();
		private StatSetupTransactions m_statSetupTransactions = new StatSetupTransactions();
		private StatSplitTransactions m_statSplitTransactions = new StatSplitTransactions();

		public StatTransactions()
			:
			base( "nodfnd25.npi" )
		{
			ChildStatNodes.Add( m_statInTransactions );
			ChildStatNodes.Add( m_statOutTransactions );
			ChildStatNodes.Add( m_statPingTransactions );
			ChildStatNodes.Add( m_statSetupTransactions );
			ChildStatNodes.Add( m_statSplitTransactions );
		}

		public override string Item { get { return "Transactions"; } }
	}

	public class StatInTransactions : NodeFinderTreeObject
	{
		public StatInTransactions()
			:
			base( "nodfnd26.npi" )
		{
		}

		public override string Item { get { return "IN Transactions"; } }
	}

	public class StatOutTransactions : NodeFinderTreeObject
	{
		public StatOutTransactions()
			:
			base( "nodfnd27.npi" )
		{
		}

		public override string Item { get { return "OUT Transactions"; } }
	}

	public class StatPingTransactions : NodeFinderTreeObject
	{
		public StatPingTransactions()
			:
			base( "nodfnd28.npi" )
		{
		}

		public override string Item { get { return "PING Transactions"; } }
	}

	public class StatSetupTransactions : NodeFinderTreeObject
	{
		public StatSetupTransactions()
			:
			base( "nodfnd29.npi" )
		{
		}

		public override string Item { get { return "SETUP Transactions"; } }
	}

	public class StatSplitTransactions : NodeFinderTreeObject
	{
		public StatSplitTransactions()
			:
			base( "nodfnd30.npi" )
		{
		}

		public override string Item { get { return "SPLIT Transactions"; } }
	}

	/// <summary>
	/// Device request group, the largest, with fourteen children; the Unknown category at the end
	/// has its own file like the rest.
	/// </summary>
	public class StatDeviceRequests : NodeFinderTreeObject
	{
		private StatClassSpecificDeviceRequests m_statClassSpecificDeviceRequests = new StatClassSpecificDeviceRequests();
		private StatVendorSpecificDeviceRequests m_statVendorSpecificDeviceRequests = new StatVendorSpecificDeviceRequests();
		private StatGetStatusDeviceRequests m_statGetStatusDeviceRequests = new StatGetStatusDeviceRequests();
		private StatClearFeatureDeviceRequests m_statClearFeatureDeviceRequests = new StatClearFeatureDeviceRequests();
		private StatSetFeatureDeviceRequests m_statSetFeatureDeviceRequests = new StatSetFeatureDeviceRequests();
		private StatSetAddressDeviceRequests m_statSetAddressDeviceRequests = new StatSetAddressDeviceRequests();
		private StatGetDescriptorDeviceRequests m_statGetDescriptorDeviceRequests = new StatGetDescriptorDeviceRequests();
		private StatSetDescriptorDeviceRequests m_statSetDescriptorDeviceRequests = new StatSetDescriptorDeviceRequests();
		private StatGetConfigurationDeviceRequests m_statGetConfigurationDeviceRequests = new StatGetConfigurationDeviceRequests();
		private StatSetConfigurationDeviceRequests m_statSetConfigurationDeviceRequests = new StatSetConfigurationDeviceRequests();
		private StatGetInterfaceDeviceRequests m_statGetInterfaceDeviceRequests = new StatGetInterfaceDeviceRequests();
		private StatSetInterfaceDeviceRequests m_statSetInterfaceDeviceRequests = new StatSetInterfaceDeviceRequests();
		private StatSynchFrameDeviceRequests m_statSynchFrameDeviceRequests = new StatSynchFrameDeviceRequests();
		private StatUnknownDeviceRequests m_statUnknownDeviceRequests = new StatUnknownDeviceRequests();

		public StatDeviceRequests()
			:
			base( "nodfnd31.npi" )
		{
			ChildStatNodes.Add( m_statClassSpecificDeviceRequests );
			ChildStatNodes.Add( m_statVendorSpecificDeviceRequests );
			ChildStatNodes.Add( m_statGetStatusDeviceRequests );
			ChildStatNodes.Add( m_statClearFeatureDeviceRequests );
			ChildStatNodes.Add( m_statSetFeatureDeviceRequests );
			ChildStatNodes.Add( m_statSetAddressDeviceRequests );
			ChildStatNodes.Add( m_statGetDescriptorDeviceRequests );
			ChildStatNodes.Add( m_statSetDescriptorDeviceRequests );
			ChildStatNodes.Add( m_statGetConfigurationDeviceRequests );
			ChildStatNodes.Add( m_statSetConfigurationDeviceRequests );
			ChildStatNodes.Add( m_statGetInterfaceDeviceRequests );
			ChildStatNodes.Add( m_statSetInterfaceDeviceRequests );
			ChildStatNodes.Add( m_statSynchFrameDeviceRequests );
			ChildStatNodes.Add( m_statUnknownDeviceRequests );
		}

		public override string Item { get { return "Device Requests"; } }
	}

	public class StatClassSpecificDeviceRequests : NodeFinderTreeObject
	{
		public StatClassSpecificDeviceRequests()
			:
			base( "nodfnd32.npi" )
		{
		}

		public override string Item { get { return "Class-Specific Device Requests"; } }
	}

	public class StatVendorSpecificDeviceRequests : NodeFinderTreeObject
	{
		public StatVendorSpecificDeviceRequests()
			:
			base( "nodfnd33.npi" )
		{
		}

		public override string Item { get { return "Vendor-Specific Device Requests"; } }
	}

	public class StatGetStatusDeviceRequests : NodeFinderTreeObject
	{
		public StatGetStatusDeviceRequests()
			:
			base( "nodfnd34.npi" )
		{
		}

		public override string Item { get { return "Get Status Device Requests"; } }
	}

	public class StatClearFeatureDeviceRequests : NodeFinderTreeObject
	{
		public StatClearFeatureDeviceRequests()
			:
			base( "nodfnd35.npi" )
		{
		}

		public override string Item { get { return "Clear Feature Device Requests"; } }
	}

	public class StatSetFeatureDeviceRequests : NodeFinderTreeObject
	{
		public StatSetFeatureDeviceRequests()
			:
			base( "nodfnd36.npi" )
		{
		}

		public override string Item { get { return "Set Feature Device Requests"; } }
	}

	public class StatSetAddressDeviceRequests : NodeFinderTreeObject
	{
		public StatSetAddressDeviceRequests()
			:
			base( "nodfnd37.npi" )
		{
		}

		public override string Item { get { return "Set Address Device Requests"; } }
	}

	public class StatGetDescriptorDeviceRequests : NodeFinderTreeObject
	{
		public StatGetDescriptorDeviceRequests()
			:
			base( "nodfnd38.npi" )
		{
		}

		public override string Item { get { return "Get Descriptor Device Requests"; } }
	}

	public class StatSetDescriptorDeviceRequests : NodeFinderTreeObject
	{
		public StatSetDescriptorDeviceRequests()
			:
			base( "nodfnd39.npi" )
		{
		}

		public override string Item { get { return "Set Descriptor Device Requests"; } }
	}

	public class StatGetConfigurationDeviceRequests : NodeFinderTreeObject
	{
		public StatGetConfigurationDeviceRequests()
			:
			base( "nodfnd40.npi" )
		{
		}

		public override string Item { get { return "Get Configuration Device Requests"; } }
	}

	public class StatSetConfigurationDeviceRequests : NodeFinderTreeObject
	{
		public StatSetConfigurationDeviceRequests()
			:
			base( "nodfnd41.npi" )
		{
		}

		public override string Item { get { return "Set Configuration Device Requests"; } }
	}

	public class StatGetInterfaceDeviceRequests : NodeFinderTreeObject
	{
		public StatGetInterfaceDeviceRequests()
			:
			base( "nodfnd42.npi" )
		{
		}

		public override string Item { get { return "Get Interface Device Requests"; } }
	}

	public class StatSetInterfaceDeviceRequests : NodeFinderTreeObject
	{
		public StatSetInterfaceDeviceRequests()
			:
			base( "nodfnd43.npi" )
		{
		}

		public override string Item { get { return "Set Interface Device Requests"; } }
	}

	public class StatSynchFrameDeviceRequests : NodeFinderTreeObject
	{
		public StatSynchFrameDeviceRequests()
			:
			base( "nodfnd44.npi" )
		{
		}

		public override string Item { get { return "Synch Frame Device Requests"; } }
	}

	public class StatUnknownDeviceRequests : NodeFinderTreeObject
	{
		public StatUnknownDeviceRequests()
			:
			base( "nodfnd45.npi" )
		{
		}

		public override string Item { get { return "Unknown Device Requests"; } }
	}

	/// <summary>
	/// A category at the root's level with no children, so Start and Stop handle only its own file.
	/// </summary>
	public class StatInvalidPackets : NodeFinderTreeObject
	{
		public StatInvalidPackets()
			:
			base( "nodfnd46.npi" )
		{
		}

		public override string Item { get { return "Invalid Packets"; } }
	}

	/// <summary>
	/// On-The-Go event group with three children.
	/// </summary>
	public class StatOtgEvents : NodeFinderTreeObject
	{
		private StatOtgSrpEvents m_statOtgSrpEvents = new StatOtgSrpEvents();
		private StatOtgVBusChanges m_statOtgVBusChanges = new StatOtgVBusChanges();
		private StatOtgHnpEvents m_statOtgHnpEvents = new StatOtgHnpEvents();

		public StatOtgEvents()
			:
			base( "nodfnd47.npi" )
		{
			ChildStatNodes.Add( m_statOtgSrpEvents );
			ChildStatNodes.Add( m_statOtgVBusChanges );
			ChildStatNodes.Add( m_statOtgHnpEvents );
		}

		public override string Item { get { return "On-The-Go Events"; } }
	}

	public class StatOtgSrpEvents : NodeFinderTreeObject
	{
		public StatOtgSrpEvents()
			:
			base( "nodfnd48.npi" )
		{
		}

		public override string Item { get { return "OTG SRP Events"; } }
	}

	public class StatOtgVBusChanges : NodeFinderTreeObject
	{
		public StatOtgVBusChanges()
			:
			base( "nodfnd49.npi" )
		{
		}

		public override string Item { get { return "OTG VBus Changes"; } }
	}

	public class StatOtgHnpEvents : NodeFinderTreeObject
	{
		public StatOtgHnpEvents()
			:
			base( "nodfnd50.npi" )
		{
		}

		public override string Item { get { return "OTG HNP Events"; } }
	}

	/// <summary>
	/// Last group under the root; its four children use the highest file numbers, up to
	/// nodfnd55.npi.
	/// </summary>
	public class StatStreamMarkers : NodeFinderTreeObject
	{
		private StatCaptureStarted m_statCaptureStarted = new StatCaptureStarted();
		private StatCapturePaused m_statCapturePaused = new StatCapturePaused();
		private StatCaptureResumed m_statCaptureResumed = new StatCaptureResumed();
		private StatCaptureStopped m_statCaptureStopped = new StatCaptureStopped();

		public StatStreamMarkers()
			:
			base( "nodfnd51.npi" )
		{
			ChildStatNodes.Add( m_statCaptureStarted );
			ChildStatNodes.Add( m_statCapturePaused );
			ChildStatNodes.Add( m_statCaptureResumed );
			ChildStatNodes.Add( m_statCaptureStopped );
		}

		public override string Item { get { return "Capture Start/Stop Events"; } }
	}

	public class StatCaptureStarted : NodeFinderTreeObject
	{
		public StatCaptureStarted()
			:
			base( "nodfnd52.npi" )
		{
		}

		public override string Item { get { return "Capture Started"; } }
	}

	public class StatCapturePaused : NodeFinderTreeObject
	{
		public StatCapturePaused()
			:
			base( "nodfnd53.npi" )
		{
		}

		public override string Item { get { return "Packet Capture Paused"; } }
	}

	public class StatCaptureResumed : NodeFinderTreeObject
	{
		public StatCaptureResumed()
			:
			base( "nodfnd54.npi" )
		{
		}

		public override string Item { get { return "Packet Capture Resumed"; } }
	}

	/// <summary>
	/// Final leaf; across the whole tree, each file name from nodfnd0.npi to nodfnd55.npi is used
	/// by exactly one node.
	/// </summary>
	public class StatCaptureStopped : NodeFinderTreeObject
	{
		public StatCaptureStopped()
			:
			base( "nodfnd55.npi" )
		{
		}

		public override string Item { get { return "Capture Stopped"; } }
	}
}

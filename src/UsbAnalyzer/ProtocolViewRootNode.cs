/*
 * Serves the top level of the protocol tree as a read-only IBindingList backed by three temporary
 * files. Start opens them and Stop closes them, and no row can be read outside that window.
 * Temp.tni is an index of 8-byte offsets into Temp.nds, so the count is the index length divided
 * by 8. Each requested index is decoded once by TreeNodeObject.CreateFromStream and then cached.
 * NotifyTreeOfNewTopLevelNodes raises ListChanged when the index file has grown since the last
 * check.
 */
namespace BRIVIREN.UsbAnalyzer {
	using System;
	using System.IO;
    using System.Windows.Forms;
	using System.Collections;
	using System.ComponentModel;

	public class ProtocolViewRootNode : IBindingList 
	{
		private BinaryReader m_brTniStream;
		private BinaryReader m_brNdsStream;
        private BinaryReader m_brAtmStream;
		private bool m_bStarted;


		private ListChangedEventHandler m_childNodeCollectionChangedEvent ;
		/// <summary>
		/// This holds the count last announced, so each growth of the index raises at most one
		/// event.
		/// </summary>
		private int m_i32LastTopLevelNodeCount; 

		public ProtocolViewRootNode() {
		}

		public void NotifyTreeOfNewTopLevelNodes() {
			if (m_bStarted) {
				int i32TopNodeCount = (int) (m_brTniStream.BaseStream.Length / 8);
				if (i32TopNodeCount > m_i32LastTopLevelNodeCount) {
					m_i32LastTopLevelNodeCount = i32TopNodeCount;
					if (m_childNodeCollectionChangedEvent != null) {
						// Only the last new index is reported, even if several rows arrived. For
						// example, growth from 10 to 13 reports one ItemAdded at index 12.
						m_childNodeCollectionChangedEvent(this, new ListChangedEventArgs(ListChangedType.ItemAdded, i32TopNodeCount-1));
					}
				}
			}
		}

		public void Start() {
			if (m_bStarted == false) {
				// The files are opened relative to the current directory, and Start throws if any
				// of them is missing. FileShare.ReadWrite still lets other handles write to the
				// files while these readers are open.
				Stream strmTni = new FileStream("Temp.tni", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				Stream strmNds = new FileStream("Temp.nds", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				Stream strmAtm = new FileStream("Temp.atm", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				m_brTniStream = new BinaryReader(strmTni);
				m_brNdsStream = new BinaryReader(strmNds);
				m_brAtmStream = new BinaryReader(strmAtm);
				m_i32LastTopLevelNodeCount = 0;
				m_bStarted = true;
			}
		}

		public void Stop() {
			if (m_bStarted) {
				m_bStarted = false;
				m_brTniStream.BaseStream.Close();
				m_brTniStream.BaseStream.Dispose();
				m_brTniStream.Close();
				m_brNdsStream.BaseStream.Close();
				m_brNdsStream.BaseStream.Dispose();
				m_brNdsStream.Close();
				m_brAtmStream.BaseStream.Close();
				m_brAtmStream.BaseStream.Dispose();
				m_brAtmStream.Close();

				// Clearing the cache makes a later Start decode rows again from the reopened
				// files.
				m_htTopLevelNodeCache.Clear();
			}

		}

		#region ITreeNode IMPLEMENTATION =================================================================
		public IList ChildTreeNodes {
			get { return this; }
		}
		#endregion

		#region IList IMPLEMENTATION ===========================================================================
		public int Add(Object value) {
			throw new NotSupportedException();
		}
		public void Clear() {
			throw new NotSupportedException();
		}
		public bool Contains(Object value) {
			return false;
		}
		public int IndexOf(Object value) {
			TreeNodeObject nodeValue = value as TreeNodeObject; 
			// Expects a TreeNodeObject from this list. It returns the index stored on the node
			// when it was loaded, without searching.
			return nodeValue.ChildNodeIndex;
		}
		public void Insert(int index, Object value) {
			throw new NotSupportedException();
		}
		public void Remove(Object value) {
			throw new NotSupportedException();
		}
		public void RemoveAt(int index) {
			throw new NotSupportedException();
		}
		public bool IsFixedSize {
			get { return true; }
		}
		public bool IsReadOnly {
			get { return true; }
		}

        private Hashtable m_htTopLevelNodeCache = new Hashtable();
		public object this[int index] {
			get {
                // The Hashtable indexer gives null for a key not yet cached, so the `is` test
                // fails and the row is loaded from the files.
                if (m_htTopLevelNodeCache[index] is TreeNodeObject)
                {
                    return m_htTopLevelNodeCache[index];
                }

				// The 8L keeps the product in long arithmetic; for example, index 5 reads the
				// offset stored at byte 40.
				m_brTniStream.BaseStream.Position = index * 8L;
				Int64 i64NdsOffset = m_brTniStream.ReadInt64();
				// An offset at or past the end of Temp.nds means the record has not been written;
				// the error is raised instead of decoding beyond the data.
				if (i64NdsOffset >= m_brNdsStream.BaseStream.Length) {
                    throw new Exception("Internal Error!\r\nPlease make sure you have sufficient disk space for temporary files.");
				}

                TreeNodeObject c;
                // Setting the position and reading must stay together, because the node streams
                // share one read position.
                lock (m_brNdsStream)
                {
                    m_brNdsStream.BaseStream.Position = i64NdsOffset;
                    c = TreeNodeObject.CreateFromStream(m_brNdsStream, m_brAtmStream);
                }

				// These values let IndexOf answer without a search and let the node find its
				// parent.
				c.ChildNodeIndex = index;
			    c.ParentNode     = this;


                m_htTopLevelNodeCache[index] = c;

				return c;
			}
			set {
				throw new NotSupportedException();
			}
		}

		public void CopyTo(Array array, int index) {
		}
		public int Count {
			get {
				if (m_bStarted == false) {
					return 0;
				} else {
					// The count grows as Temp.tni grows; a partial last entry of fewer than 8
					// bytes is not counted.
					return (int)(m_brTniStream.BaseStream.Length / 8);
				}
			}
		}
		public bool IsSynchronized {
			get { return true; }
		}
		public object SyncRoot {
			get { return this; }
		}
		public IEnumerator GetEnumerator() {
			return null;
		}
		#endregion IMPLEMENTATION
		#region IBindingList
		#region IMPLEMENTATION 


		public bool AllowEdit {
			get { return false; }
		}

		public bool AllowNew {
			get { return false; }
		}

		public bool AllowRemove {
			get { return false; }
		}

		/// <summary>
		/// This setting goes with the ListChanged event that NotifyTreeOfNewTopLevelNodes raises.
		/// </summary>
		public bool SupportsChangeNotification {
			get { return true; }
		}

		public bool SupportsSearching {
			get { return false; }
		}

		public bool SupportsSorting {
			get { return false; }
		}

		public event ListChangedEventHandler ListChanged {
			add { m_childNodeCollectionChangedEvent += value; }
			remove { m_childNodeCollectionChangedEvent -= value; }
		}
		#endregion IMPLEMENTATION
		#region NOT IMPLEMENTATION 
		public object AddNew() {
			throw new NotSupportedException();
		}
		public bool IsSorted {
			get { throw new NotSupportedException(); }
		}
		public ListSortDirection SortDirection {
			get { throw new NotSupportedException(); }
		}
		public PropertyDescriptor SortProperty {
			get { throw new NotSupportedException(); }
		}

		public void AddIndex(PropertyDescriptor property) {
			throw new NotSupportedException();
		}

		public void ApplySort(PropertyDescriptor property, ListSortDirection direction) {
			throw new NotSupportedException();
		}

		public int Find(PropertyDescriptor property, object key) {
			throw new NotSupportedException();
		}

		public void RemoveIndex(PropertyDescriptor property) {
			throw new NotSupportedException();
		}

		public void RemoveSort() {
			throw new NotSupportedException();
		}
		#endregion NOT IMPLEMENTATION 
		#endregion IMPLEMENTATION
	}
}

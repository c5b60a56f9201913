/*
 * Exposes Temp.atm as a read-only, virtual IList, so a list control can page through the records
 * without loading them. Count is recomputed from the file length on each read, so it grows as the
 * writer appends. The indexer seeks to a record and wraps it in a new MessageViewItem. Start must
 * run before the indexer is used; until then Count reports 0. Members that would change the list
 * throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Windows.Forms;

namespace BRIVIREN.UsbAnalyzer {
    public class MessageViewRootNode : IList {
        public MessageViewRootNode() {
        }

        private BinaryReader    m_binaryReader;
        private bool            m_bStarted;
        /// <summary>
        /// Latches after the first over-capacity warning so the message box appears once per
        /// instance.
        /// </summary>
        private bool            m_bMessageViewFull = false;

        /// <summary>
        /// FileShare.ReadWrite lets another handle keep writing the file while it is open here. A
        /// second Start before Stop does nothing.
        /// </summary>
        public void Start() {
            if (!m_bStarted) {
                // Temp file contains analyzer messages with absolute timestamps.
                Stream streamAtm = new FileStream("Temp.atm", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                m_binaryReader = new BinaryReader(streamAtm);
                m_bStarted = true;
            }
        }

        public void Stop() {
            if (m_bStarted) {
                m_bStarted = false;
                m_binaryReader.BaseStream.Close();
                m_binaryReader.BaseStream.Dispose();
                m_binaryReader.Close();
            }
        }

        public int Add(Object value) {
            throw new NotSupportedException();
        }

        public void Clear() {
            throw new NotSupportedException();
        }

        public bool Contains(Object value) {
            return false;
        }

        /// <summary>
        /// Relies on the index stored by the indexer rather than searching the file.
        /// </summary>
        public int IndexOf(Object value) {
            MessageViewItem mvi = (MessageViewItem) value;
            return mvi.ItemIndex;
        }

        public void Insert(int index, Object value) {
            throw new NotSupportedException();
        }

        public bool IsFixedSize {
            get {
                return true;
            }
        }

        public bool IsReadOnly {
            get {
                return true;
            }
        }

        public void Remove(Object value) {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index) {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Each read builds a new item; index 5 seeks to byte 50. If that record is not complete
        /// yet, CreateFromStream waits for it.
        /// </summary>
        public Object this[int index] {
            get {
                m_binaryReader.BaseStream.Position = index * 10L;
                AnalyzerMessage analyzerMessage = AnalyzerMessage.CreateFromStream(m_binaryReader);
                MessageViewItem messageViewItem = new MessageViewItem(analyzerMessage);
                messageViewItem.ItemIndex = index;
                return messageViewItem;
            }
            set {
                throw new NotSupportedException();
            }
        }

        public void CopyTo(Array array, int index) {
        }

        public int Count {
            get {
                // 21,474,836,470 bytes, the length at which the record count would exceed
                // int.MaxValue.
                const long i64MaximumCapacity = int.MaxValue * 10L;

                if ( ! m_bStarted ) {
                    return 0;
                }
                long i64BaseStreamLength = m_binaryReader.BaseStream.Length;
                if (i64BaseStreamLength > i64MaximumCapacity) {
                    if (! m_bMessageViewFull ) {
                        m_bMessageViewFull = true;

                        string strMessage = "Warning: The Message View has reached its maximum capacity of 0x7fffffff top-level items.\r\n\r\n"
                            + "Please use the Protocol View to inspect the protocol trace data at higher timestamps.\r\n";
                        string strApplicationName = "1480A USB Protocol Analyzer";
                        MessageBoxButtons messageBoxButtons = MessageBoxButtons.OK;
                        MessageBoxIcon messageBoxIcon = MessageBoxIcon.Exclamation;
                        MessageBox.Show(strMessage, strApplicationName, messageBoxButtons, messageBoxIcon);
                    }
                    return(int.MaxValue - 1000);   // Return near maximum capcity to avoid TreeView exception.
                }
                // A trailing partial record is not counted; a length of 1,000,005 gives 100,000
                // items.
                return (int) (m_binaryReader.BaseStream.Length / (8 + 1 + 1));
            }
        }

        public bool IsSynchronized {
            get {
                return true;
            }
        }

        public Object SyncRoot {
            get {
                return this;
            }
        }

        public IEnumerator GetEnumerator() {
            return null;
        }
    }
}

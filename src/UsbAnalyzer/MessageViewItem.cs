/*
 * Wraps one captured analyzer message as a row of the message view and formats its columns. The
 * timestamp column is either the gap to the previous row, found through the message view's root
 * node by ItemIndex, or the time since ApplicationState.TimeReference. DecodedInformation names a
 * few event codes, splits RxCmd bytes into their bit fields, and returns empty text for anything
 * else. SelectMainTreeNodeWithSameTimestamp takes a row in the main tree with the same timestamp
 * and selects it.
 */
namespace BRIVIREN.UsbAnalyzer {
	using System.Windows.Forms;

	public class MessageViewItem {
		private AnalyzerMessage m_msg;

		/// <summary>
		/// Callers set this through ItemIndex. GetPreviousItem relies on it to match the item's
		/// position in the message view's root node.
		/// </summary>
		private int m_i32ItemIndex;

		public MessageViewItem(AnalyzerMessage msg) {
			m_msg = msg;
		}

        public void SelectMainTreeNodeWithSameTimestamp()
        {
            long i64AbsoluteTimeStampTicks = m_msg.i64AbsoluteTimeStampTicks;
            TreeNodePathRetriever treeNodePathRetriever = new TreeNodePathRetriever();
            // Find gives the row path of the main-tree node whose timestamp matches; when it
            // returns null, the tree is left unchanged.
            int[] iRowPath = treeNodePathRetriever.Find(i64AbsoluteTimeStampTicks);
            treeNodePathRetriever.Close();
            if (iRowPath != null)
            {
                Infralution.Controls.VirtualTree.VirtualTree virtualTree = ApplicationState.MainTreeControl;

                virtualTree.SuspendLayout();

                Infralution.Controls.VirtualTree.Row row = virtualTree.FindRowByIndex(iRowPath);
                if (row != null)
                {
                    virtualTree.SelectedItem = row.Item;

                    Infralution.Controls.VirtualTree.Row selectedRow = virtualTree.SelectedRow;
                    if (selectedRow != null)
                    {
                        // This tries to centre the selection. For example, row 100 with 20 visible
                        // rows gives a top row of 90. Near the start, the result is clamped up to
                        // FirstRowIndex.
                        int i32NewTopVisibleRowIndex = selectedRow.RowIndex - virtualTree.NumVisibleRows / 2;
                        if (i32NewTopVisibleRowIndex < virtualTree.FirstRowIndex)
                        {
                            i32NewTopVisibleRowIndex = virtualTree.FirstRowIndex;
                        }
                        virtualTree.TopRowIndex = i32NewTopVisibleRowIndex;
                    }
                }

                virtualTree.ResumeLayout();
            }
        }

        public int ItemIndex
		{
			get { return m_i32ItemIndex; }
			set { m_i32ItemIndex = value; }
		}

		public long GetRawTimestamp() {
			return m_msg.i64AbsoluteTimeStampTicks;
		}

		public string Timestamp {
			get {
				if (ApplicationState.RelativeTimestamps) {
					MessageViewItem previousItem = GetPreviousItem();
					if (previousItem == null) {
						// The first row has no predecessor, so it shows a zero gap.
						return new UsbTimestamp(0).Formatted;
					} else {
						long currTimestamp = GetRawTimestamp();
						long prevTimestamp = previousItem.GetRawTimestamp();
						// The gap may be negative if the rows are not in time order; UsbTimestamp
						// then prints a minus sign.
						long timeDelta = currTimestamp - prevTimestamp;

						return new UsbTimestamp(timeDelta).Formatted;
					}
				} else {
					long timeDelta = m_msg.i64AbsoluteTimeStampTicks - ApplicationState.TimeReference;

					return new UsbTimestamp(timeDelta).Formatted;
				}
			}
		}

		private MessageViewItem GetPreviousItem() {
            if (m_i32ItemIndex == 0)
            {
                return null;
            }
            else
            {
                MessageViewRootNode messageViewRootNode = (MessageViewRootNode)ApplicationState.MessageViewTreeControl.RootItem;
                // The cast expects every item under the message view root to be a MessageViewItem.
                return (MessageViewItem)messageViewRootNode[m_i32ItemIndex - 1];
            }
		}

		public string Item {
			get { return "" + m_msg.payLoadType; }
		}

		public string Data {
			get { return string.Format("{0:X2}", m_msg.byData); }
		}

		public string DecodedInformation {
			get {
				// Event codes not listed here fall through. Because the payload is not RxCmd, they
				// then return an empty string.
				if (m_msg.payLoadType == PayLoadType.Event) {
					switch (m_msg.byData) {
						case 11 : return "LS Device Connection";
						case 15 : return "FS Device Connection";
						case 21 : return "Device Chirp";
						case 24 : return "Host Chirp";
						case 36 : return "HS Idle";
					}
				}

				string strRetVal = "";
				if (m_msg.payLoadType == PayLoadType.RxCmd) {
					// RxEvent1
					if ((m_msg.byData & 0x80) != 0) {
						strRetVal += "ALT_INT   ";
					}

					if ((m_msg.byData & 0x40) != 0) {
						strRetVal += "reserved   ";
					}

					// Bits 5 and 4 give RxEvent1. For example, 0x1A gives 1 here (RxActive), 2 for
					// bits 3 and 2 (SESS_VLD), and 2 for bits 1 and 0 (DATA1), so the result is
					// "RxActive   SESS_VLD   DATA1   ".
					int nRxEvent1 = (m_msg.byData >> 4) & 0x03;
					switch(nRxEvent1) {
						case 0:
							strRetVal += "";
							break;
						case 1:
							strRetVal += "RxActive   ";
							break;
						case 2:
							strRetVal += "HostDisconnect   ";
							break;
						case 3:
							strRetVal += "RxActive + RxError   ";
							break;
					}

					// RxEvent0
					int nRxEvent0 = (m_msg.byData >> 2) & 0x03;
					switch(nRxEvent0) {
						case 0:
							// In this field, 0 adds text and 1 adds none, the reverse of the other
							// two fields.
							strRetVal += "SESS_END   ";
							break;
						case 1:
							strRetVal += "";
							break;
						case 2:
							strRetVal += "SESS_VLD   ";
							break;
						case 3:
							strRetVal += "A_VBUS_VLD   ";
							break;
					}

					// RxData
					switch(m_msg.byData & 0x03) {
						case 0:
							strRetVal += "";
							break;
						case 1:
							strRetVal += "DATA0   ";
							break;
						case 2:
							strRetVal += "DATA1   ";
							break;
						case 3:
							strRetVal += "DATA1 + DATA0   ";
							break;
					}
					return strRetVal;
				}
				return "";
			}
		}
	}
}

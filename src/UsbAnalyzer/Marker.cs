/*
 * Pairs a protocol tree node with a user comment. Timestamp and Item read through to the node, so
 * they always reflect its current text. Ordering for sorting is chosen by one static SortType
 * shared by every marker; set it before sorting, and it applies to every marker list.
 */
using System;

namespace BRIVIREN.UsbAnalyzer {    
    public class Marker : IComparable {
        private TreeNodeObject      m_treeNodeObject;
        private string              m_strComment;
        /// <summary>
        /// Static, so changing it changes how every Marker compares.
        /// </summary>
        private static MarkerSortType       m_MarkerSortType;

        public static MarkerSortType SortType {
            get { return m_MarkerSortType; }
            set { m_MarkerSortType = value; }
        }

        public Marker(TreeNodeObject treeNodeObject, string strComment) {
            m_treeNodeObject = treeNodeObject;
            m_strComment = strComment;
        }

        public string Timestamp {
            get { return m_treeNodeObject.Time;}
        }

        public string Item {
            get { return m_treeNodeObject._Item; }
        }

        public string Comment {
            get { return m_strComment; }
            set { m_strComment = value; }
        }

        public TreeNodeObject TreeNodeObject {
            get { return m_treeNodeObject; }
        }

        /// <summary>
        /// Time sorts compare the node's raw timestamp, not the display string. Descending cases
        /// swap the operands, and an unknown sort type ranks everything equal. A non-Marker
        /// argument throws InvalidCastException.
        /// </summary>
        public int CompareTo(Object objRight) {
            Marker other = (Marker) objRight;
            switch (m_MarkerSortType) {
                case MarkerSortType.TimeAsc:
                    return m_treeNodeObject.GetRawTimestamp().CompareTo(other.TreeNodeObject.GetRawTimestamp());
                case MarkerSortType.TimeDesc:
                    return other.TreeNodeObject.GetRawTimestamp().CompareTo(m_treeNodeObject.GetRawTimestamp());
                case MarkerSortType.ItemAsc:
                    return m_treeNodeObject._Item.CompareTo(other.TreeNodeObject._Item);
                case MarkerSortType.ItemDesc:
                    return other.TreeNodeObject._Item.CompareTo(m_treeNodeObject._Item);
                case MarkerSortType.CommentAsc:
                    return m_strComment.CompareTo(other.m_strComment);
                case MarkerSortType.CommentDesc:
                    return other.m_strComment.CompareTo(m_strComment);
                default:
                    return 0;
            }

        }
    }
}

/*
 * Walks an IList by index: the position starts before the first item, MoveNext steps forward and
 * reports whether the position is still in range, and Current turns any indexing failure into
 * InvalidOperationException.
 */
namespace BRIVIREN.UsbAnalyzer {
	using System;
	using System.Collections;

	internal class ChildTreeNodeEnumerator : IEnumerator {
		private IList m_childTreeNodes;
		int m_iPosition = -1;

		public ChildTreeNodeEnumerator(IList childTreeNodes) {
			m_childTreeNodes = childTreeNodes;
		}

		public bool MoveNext() {
			m_iPosition++;
			return (m_iPosition < m_childTreeNodes.Count);
		}

		public void Reset() {
			m_iPosition = -1;
		}

		public Object Current {
			get {
				try {
					return m_childTreeNodes[m_iPosition];
				} catch(Exception ) {
					throw new InvalidOperationException();
				}
			}
		}
	}
}

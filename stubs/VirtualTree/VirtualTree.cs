// Stand-in written for this project, replacing the Infralution VirtualTree control.
// This part: properties, the row model (rows cached per parent and child index, expansion,
// flat row indexes), selection and data binding. Layout, painting and input are in VirtualTree.View.cs.
//
// Row model: every Row caches the children it has handed out (by child index), its child count
// and the list of its expanded children. "Descendants" is the number of rows shown below an
// expanded row, so the flat index of a row is found from the expanded rows only and the lists are
// never enumerated: only Count and the items of the rows asked for are read.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Infralution.Controls;

namespace Infralution.Controls.VirtualTree
{
    /// <summary>A tree-grid control showing a hierarchy of items in rows and columns.</summary>
    public partial class VirtualTree : WidgetControl, ISupportInitialize
    {
        private const int MaxCachedChildren = 5000;

        private object _dataSource;
        private Row _root;
        private Row _selected;
        private Row _lastFound;
        private int _generation;
        private int _dataVersion;
        private bool _showRootRow = true;
        private bool _initializing;
        private readonly HashSet<Row> _oversizedRows = new HashSet<Row>();
        private readonly Dictionary<Type, RowBinding> _bindingCache = new Dictionary<Type, RowBinding>();
        private int _bindingCacheVersion = -1;

        #region Designer properties

        public bool AllowIndividualRowResize { get; set; }
        public bool AllowMultiSelect { get; set; }
        public bool AllowRowResize { get; set; }
        public bool AllowUserPinnedColumns { get; set; }
        public StyleTemplate StyleTemplate { get; set; }
        public ColumnList Columns { get; private set; }
        public CellEditorList Editors { get; private set; }
        public RowBindingList RowBindings { get; private set; }

        /// <summary>When false the DataSource itself is not shown: its children are the top-level rows.</summary>
        public bool ShowRootRow
        {
            get { return _showRootRow; }
            set
            {
                _showRootRow = value;
                if (_root != null && !value) ExpandRow(_root);
                MarkChanged();
            }
        }

        #endregion

        #region Data

        /// <summary>The root item: a list whose items are the top-level rows, or an object bound by a row binding.</summary>
        public object DataSource
        {
            get { return _dataSource; }
            set
            {
                if (ReferenceEquals(value, _dataSource))
                {
                    UpdateRows();
                    return;
                }
                IBindingList oldList = _dataSource as IBindingList;
                if (oldList != null) oldList.ListChanged -= OnDataSourceListChanged;
                EndEdit(false);
                bool hadSelection = _selected != null;
                _dataSource = value;
                _selected = null;
                _lastFound = null;
                _oversizedRows.Clear();
                _topRow = 0;
                _root = value == null ? null : new Row(this, null, -1, value) { IsExpanded = true };
                if (_root != null)
                {
                    _generation++;
                    SyncRow(_root);
                }
                IBindingList newList = value as IBindingList;
                if (newList != null) newList.ListChanged += OnDataSourceListChanged;
                MarkChanged();
                if (hadSelection) OnSelectionChanged(EventArgs.Empty);
            }
        }

        /// <summary>The item of the root row (the DataSource).</summary>
        public object RootItem => _dataSource;

        private void OnDataSourceListChanged(object sender, ListChangedEventArgs e)
        {
            if (InvokeRequired)
            {
                if (IsHandleCreated) BeginInvoke((MethodInvoker)UpdateRows);
                return;
            }
            UpdateRows();
        }

        /// <summary>
        /// Re-reads the child counts of the root and of the expanded rows and keeps the expansion
        /// state and the selection. Read-only lists are taken as growing lists whose items do not
        /// change; for other lists the cached rows are matched with the list items again.
        /// </summary>
        public void UpdateRows()
        {
            _dataVersion++;
            if (_root != null)
            {
                _generation++;
                SyncRow(_root);
                if (_selected != null && _selected != _root && GetRowIndex(_selected) < 0)
                {
                    _selected = null;
                    OnSelectionChanged(EventArgs.Empty);
                }
            }
            MarkChanged();
        }

        /// <summary>Re-reads and repaints the cell data of all shown rows.</summary>
        public void UpdateRowData()
        {
            _dataVersion++;
            MarkChanged();
        }

        /// <summary>Re-reads and repaints the cell data of the given row.</summary>
        public void UpdateRowData(Row row)
        {
            UpdateRowData();
        }

        /// <summary>
        /// Returns the row binding for the row's item: a binding whose TypeName is the full name of
        /// the item's type, or else of its nearest base type. Null if none matches.
        /// </summary>
        public RowBinding GetRowBinding(Row row)
        {
            if (row == null || row.Item == null) return null;
            if (_bindingCacheVersion != RowBindings.Version)
            {
                _bindingCache.Clear();
                _bindingCacheVersion = RowBindings.Version;
            }
            Type itemType = row.Item.GetType();
            RowBinding result;
            if (_bindingCache.TryGetValue(itemType, out result)) return result;
            for (Type type = itemType; type != null && result == null; type = type.BaseType)
            {
                foreach (RowBinding binding in RowBindings)
                {
                    ObjectRowBinding objectBinding = binding as ObjectRowBinding;
                    if (objectBinding != null && objectBinding.TypeName == type.FullName)
                    {
                        result = binding;
                        break;
                    }
                }
            }
            _bindingCache[itemType] = result;
            return result;
        }

        /// <summary>
        /// The children of a row: the list named by the binding's ChildProperty, or else the item
        /// itself when it is a list.
        /// </summary>
        protected IList GetChildrenForRow(Row row)
        {
            RowBinding binding = GetRowBinding(row);
            IList children = binding != null ? binding.GetChildren(row) : null;
            return children ?? row.Item as IList;
        }

        internal CellData GetCellDataFor(Row row, Column column)
        {
            CellData cellData = new CellData();
            try
            {
                if (GetCellData != null)
                {
                    GetCellData(this, new GetCellDataEventArgs(row, column, cellData));
                }
                else
                {
                    RowBinding binding = GetRowBinding(row);
                    if (binding != null) binding.GetCellData(row, column, cellData);
                    else cellData.Value = MemberReader.Read(row.Item, column.DataField);
                }
            }
            catch (Exception)
            {
                cellData.Value = null;
            }
            return cellData;
        }

        internal RowData GetRowDataFor(Row row)
        {
            RowData rowData = new RowData();
            try
            {
                if (GetRowData != null) GetRowData(this, new GetRowDataEventArgs(row, rowData));
            }
            catch (Exception)
            {
            }
            return rowData;
        }

        #endregion

        #region Row model

        private static bool Same(object a, object b)
        {
            return ReferenceEquals(a, b) || (a != null && a.Equals(b));
        }

        private static object ItemAt(IList list, int index)
        {
            try { return list[index]; }
            catch (Exception) { return null; }
        }

        private static int IndexIn(IList list, object item)
        {
            try { return list.IndexOf(item); }
            catch (Exception) { return -1; }
        }

        private void ReadChildList(Row row)
        {
            IList list = null;
            int count = 0;
            try
            {
                list = GetChildrenForRow(row);
                count = list != null ? list.Count : 0;
            }
            catch (Exception)
            {
            }
            row.ChildList = list;
            row.ChildCount = count;
            row.ChildGeneration = _generation;
        }

        /// <summary>Makes sure the child count of a row is read (for expanded rows only SyncRow re-reads it).</summary>
        private void EnsureChildList(Row row)
        {
            if (row.ChildGeneration < 0 || (!row.IsExpanded && row.ChildGeneration != _generation))
                ReadChildList(row);
        }

        internal bool RowHasChildren(Row row)
        {
            EnsureChildList(row);
            return row.ChildCount > 0;
        }

        /// <summary>Re-reads the children of an expanded row and, recursively, of its expanded children.</summary>
        private void SyncRow(Row row)
        {
            ReadChildList(row);
            IList list = row.ChildList;
            int count = row.ChildCount;
            List<Row> cached = new List<Row>(row.Children.Values);
            row.Children.Clear();
            row.ExpandedChildren.Clear();
            bool mutable = list != null && !list.IsReadOnly;
            foreach (Row child in cached)
            {
                int index = -1;
                if (!mutable)
                    index = child.ChildIndex < count ? child.ChildIndex : -1;
                else if (child.ChildIndex < count && Same(ItemAt(list, child.ChildIndex), child.Item))
                    index = child.ChildIndex;
                else if (child.IsExpanded || child == _selected)
                    index = IndexIn(list, child.Item);
                if (index < 0 || index >= count || row.Children.ContainsKey(index)) continue;
                child.ChildIndex = index;
                row.Children[index] = child;
                if (child.IsExpanded) InsertExpanded(row, child);
            }
            foreach (Row child in row.ExpandedChildren.ToArray())
                SyncRow(child);
            RecalcDescendants(row);
        }

        private static void InsertExpanded(Row parent, Row child)
        {
            int position = 0;
            while (position < parent.ExpandedChildren.Count && parent.ExpandedChildren[position].ChildIndex < child.ChildIndex)
                position++;
            parent.ExpandedChildren.Insert(position, child);
        }

        private static void RecalcDescendants(Row row)
        {
            int count = row.ChildCount;
            foreach (Row child in row.ExpandedChildren) count += child.Descendants;
            row.Descendants = count;
        }

        private static void RecalcUp(Row row)
        {
            for (; row != null; row = row.ParentRow) RecalcDescendants(row);
        }

        /// <summary>Returns the cached row for a child index, creating it (and reading the item) if needed.</summary>
        private Row GetChild(Row parent, int index, object knownItem = null)
        {
            EnsureChildList(parent);
            if (index < 0 || index >= parent.ChildCount) return null;
            Row child;
            if (parent.Children.TryGetValue(index, out child)) return child;
            child = new Row(this, parent, index, knownItem ?? ItemAt(parent.ChildList, index));
            parent.Children[index] = child;
            if (parent.Children.Count > MaxCachedChildren) _oversizedRows.Add(parent);
            return child;
        }

        /// <summary>Forgets cached rows of very long lists that are not shown, expanded or selected.</summary>
        private void TrimCache(ICollection<Row> keep)
        {
            foreach (Row parent in _oversizedRows)
            {
                List<int> remove = new List<int>();
                foreach (KeyValuePair<int, Row> pair in parent.Children)
                {
                    Row row = pair.Value;
                    if (!row.IsExpanded && row != _selected && row != _lastFound && row.Children.Count == 0 && !keep.Contains(row))
                        remove.Add(pair.Key);
                }
                foreach (int key in remove) parent.Children.Remove(key);
            }
            _oversizedRows.Clear();
        }

        private int TotalRows
        {
            get
            {
                if (_root == null) return 0;
                if (!_showRootRow) return _root.Descendants;
                return 1 + (_root.IsExpanded ? _root.Descendants : 0);
            }
        }

        /// <summary>The row shown at a flat row index, or null.</summary>
        internal Row RowAt(int index)
        {
            if (index < 0 || index >= TotalRows) return null;
            if (_showRootRow)
            {
                if (index == 0) return _root;
                index--;
            }
            return RowAtIn(_root, index);
        }

        private Row RowAtIn(Row node, int position)
        {
            int extra = 0;
            foreach (Row expanded in node.ExpandedChildren)
            {
                int start = expanded.ChildIndex + extra;
                if (position < start) break;
                if (position == start) return expanded;
                if (position <= start + expanded.Descendants) return RowAtIn(expanded, position - start - 1);
                extra += expanded.Descendants;
            }
            return GetChild(node, position - extra);
        }

        internal int GetRowIndex(Row row)
        {
            if (row == null || row.Tree != this || _root == null) return -1;
            if (row == _root) return _showRootRow ? 0 : -1;
            Row parent = row.ParentRow;
            Row cached;
            if (!parent.IsExpanded || !parent.Children.TryGetValue(row.ChildIndex, out cached) || cached != row)
                return -1;
            int start;
            if (parent == _root) start = _showRootRow ? 1 : 0;
            else
            {
                int parentIndex = GetRowIndex(parent);
                if (parentIndex < 0) return -1;
                start = parentIndex + 1;
            }
            int index = row.ChildIndex;
            foreach (Row expanded in parent.ExpandedChildren)
            {
                if (expanded.ChildIndex >= row.ChildIndex) break;
                index += expanded.Descendants;
            }
            return start + index;
        }

        internal void ExpandRow(Row row)
        {
            if (row == null || row.IsExpanded) return;
            row.IsExpanded = true;
            SyncRow(row);
            if (row.ChildCount == 0 && row != _root)
            {
                row.IsExpanded = false;
                return;
            }
            if (row.ParentRow != null) InsertExpanded(row.ParentRow, row);
            RecalcUp(row.ParentRow);
            MarkChanged();
        }

        internal void CollapseRow(Row row)
        {
            if (row == null || !row.IsExpanded || (row == _root && !_showRootRow)) return;
            EndEdit(true);
            row.IsExpanded = false;
            if (row.ParentRow != null)
            {
                row.ParentRow.ExpandedChildren.Remove(row);
                RecalcUp(row.ParentRow);
            }
            MarkChanged();
            for (Row r = _selected; r != null; r = r.ParentRow)
            {
                if (r.ParentRow == row)
                {
                    SelectedRow = row;
                    break;
                }
            }
        }

        internal void ToggleRow(Row row)
        {
            if (row.IsExpanded) CollapseRow(row);
            else ExpandRow(row);
        }

        /// <summary>Expands the ancestors of a row so that it is shown.</summary>
        private void Reveal(Row row)
        {
            List<Row> ancestors = new List<Row>();
            for (Row r = row.ParentRow; r != null; r = r.ParentRow) ancestors.Insert(0, r);
            foreach (Row ancestor in ancestors) ExpandRow(ancestor);
        }

        /// <summary>
        /// Finds a row by the child indexes from the top level down (a root row is not counted) and
        /// expands its ancestors so that it is shown. Returns null if an index is out of range.
        /// </summary>
        public Row FindRowByIndex(int[] path)
        {
            if (_root == null || path == null || path.Length == 0) return null;
            Row row = _root;
            foreach (int index in path)
            {
                ExpandRow(row);
                if (index >= row.ChildCount && row.IsExpanded)
                {
                    SyncRow(row);
                    RecalcUp(row.ParentRow);
                }
                Row child = GetChild(row, index);
                if (child == null) return null;
                row = child;
            }
            _lastFound = row;
            MarkChanged();
            return row;
        }

        /// <summary>Finds the row of an item: among the known rows, else through its ParentNode chain and IndexOf.</summary>
        private Row FindRowForItem(object item, int depth)
        {
            if (_root == null || item == null || depth > 32) return null;
            if (Same(_root.Item, item)) return _root;
            if (_selected != null && Same(_selected.Item, item)) return _selected;
            for (Row r = _lastFound; r != null; r = r.ParentRow)
                if (Same(r.Item, item)) return r;
            foreach (RowWidget widget in _rowWidgets)
                if (Same(widget.Row.Item, item)) return widget.Row;
            Row found = SearchCached(_root, item);
            if (found != null) return found;

            object parentItem = null;
            try { parentItem = MemberReader.Read(item, "ParentNode"); }
            catch (Exception) { }
            Row parentRow = parentItem == null ? _root : FindRowForItem(parentItem, depth + 1);
            if (parentRow == null) return null;
            EnsureChildList(parentRow);
            if (parentRow.ChildList == null) return null;
            int index = IndexIn(parentRow.ChildList, item);
            if (index < 0 || index >= parentRow.ChildCount)
            {
                // the list may have grown since the last UpdateRows
                if (parentRow.IsExpanded) { SyncRow(parentRow); RecalcUp(parentRow.ParentRow); }
                if (index < 0 || index >= parentRow.ChildCount) return null;
            }
            return GetChild(parentRow, index, item);
        }

        private static Row SearchCached(Row node, object item)
        {
            foreach (Row child in node.Children.Values)
            {
                if (Same(child.Item, item)) return child;
                if (child.Children.Count > 0)
                {
                    Row found = SearchCached(child, item);
                    if (found != null) return found;
                }
            }
            return null;
        }

        #endregion

        #region Selection

        /// <summary>Raised when the selected row changes.</summary>
        public event EventHandler SelectionChanged;

        /// <summary>Raised for each shown row to get its icon.</summary>
        public event GetRowDataHandler GetRowData;

        /// <summary>Raised for each shown cell; when handled, the row binding is not used directly.</summary>
        public event GetCellDataHandler GetCellData;

        protected virtual void OnSelectionChanged(EventArgs e)
        {
            if (SelectionChanged != null) SelectionChanged(this, e);
        }

        /// <summary>The selected row. Setting a row expands its ancestors and scrolls it into view.</summary>
        public Row SelectedRow
        {
            get { return _selected; }
            set
            {
                if (value != null && value.Tree != this) return;
                if (value != null && GetRowIndex(value) < 0) Reveal(value);
                if (value != null && GetRowIndex(value) < 0) return;
                if (value == _selected)
                {
                    EnsureVisible(value);
                    return;
                }
                EndEdit(true);
                _selected = value;
                EnsureVisible(value);
                MarkChanged();
                OnSelectionChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// The item of the selected row. Setting an item selects its row (see FindRowForItem);
        /// an item that cannot be found leaves the selection unchanged. Null clears the selection.
        /// </summary>
        public object SelectedItem
        {
            get { return _selected != null ? _selected.Item : null; }
            set
            {
                if (value == null)
                {
                    SelectedRow = null;
                    return;
                }
                Row row = FindRowForItem(value, 0);
                if (row != null) SelectedRow = row;
            }
        }

        public virtual bool ShowFocusIndicator { get; set; } = true;

        #endregion

        #region ISupportInitialize

        public void BeginInit()
        {
            _initializing = true;
        }

        public void EndInit()
        {
            _initializing = false;
            MarkChanged();
        }

        #endregion
    }
}

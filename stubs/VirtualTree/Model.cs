// Stand-in written for this project, replacing the Infralution VirtualTree control.
// Columns, styles, row and cell bindings, rows and the event argument types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Infralution.Controls.VirtualTree
{
    public enum StyleTemplate { Default = 0, WindowsXP = 2 }

    /// <summary>Appearance settings of cells or headers.</summary>
    public class Style
    {
        public Border3DSide BorderSide { get; set; } = Border3DSide.All;
        public Border3DStyle BorderStyle { get; set; } = Border3DStyle.Flat;
        public int BorderWidth { get; set; }
        public StringAlignment HorzAlignment { get; set; } = StringAlignment.Near;
        public Padding Padding { get; set; }
    }

    /// <summary>A column of the tree.</summary>
    public class Column
    {
        private int _width = 100;
        private int _minWidth;
        internal VirtualTree Tree;

        public string Name { get; set; }
        public string Caption { get; set; }
        public string DataField { get; set; }
        public string ToolTip { get; set; }
        public bool Movable { get; set; }
        public bool Sortable { get; set; }
        public CellEditor CellEditor { get; set; }
        public Style CellStyle { get; } = new Style();

        public int Width
        {
            get { return Math.Max(_width, _minWidth); }
            set { _width = Math.Max(0, value); if (Tree != null) Tree.OnColumnsChanged(); }
        }

        public int MinWidth
        {
            get { return _minWidth; }
            set { _minWidth = Math.Max(0, value); if (Tree != null) Tree.OnColumnsChanged(); }
        }
    }

    public class ColumnList : Collection<Column>
    {
        private readonly VirtualTree _tree;

        internal ColumnList(VirtualTree tree) { _tree = tree; }

        protected override void InsertItem(int index, Column item)
        {
            base.InsertItem(index, item);
            item.Tree = _tree;
            _tree.OnColumnsChanged();
        }

        protected override void RemoveItem(int index)
        {
            this[index].Tree = null;
            base.RemoveItem(index);
            _tree.OnColumnsChanged();
        }
    }

    /// <summary>Maps a column to a source of cell values.</summary>
    public abstract class CellBinding
    {
        public Column Column { get; set; }
    }

    /// <summary>Cell binding that reads a property (or field) of the row's item.</summary>
    public class ObjectCellBinding : CellBinding
    {
        public string Field { get; set; }
    }

    public class CellBindingList : Collection<CellBinding> { }

    /// <summary>Says how the rows of some items are shown.</summary>
    public class RowBinding
    {
        public string Name { get; set; }

        /// <summary>The children of the row, or null to use the item itself when it is a list.</summary>
        internal virtual IList GetChildren(Row row)
        {
            return null;
        }

        /// <summary>Fills the cell data for the given row and column (default: the column's DataField).</summary>
        public virtual void GetCellData(Row row, Column column, CellData cellData)
        {
            cellData.Value = MemberReader.Read(row.Item, column.DataField);
        }
    }

    /// <summary>
    /// Binds items whose type has the full name <see cref="TypeName"/> (or derives from that type
    /// when no binding names the exact type). Cells are read by reflection.
    /// </summary>
    public class ObjectRowBinding : RowBinding
    {
        public string TypeName { get; set; }
        public string ChildProperty { get; set; }
        public CellBindingList CellBindings { get; } = new CellBindingList();

        internal override IList GetChildren(Row row)
        {
            if (string.IsNullOrEmpty(ChildProperty)) return null;
            return MemberReader.Read(row.Item, ChildProperty) as IList;
        }

        public override void GetCellData(Row row, Column column, CellData cellData)
        {
            foreach (CellBinding binding in CellBindings)
            {
                ObjectCellBinding objectBinding = binding as ObjectCellBinding;
                if (objectBinding != null && binding.Column == column)
                {
                    cellData.Value = MemberReader.Read(row.Item, objectBinding.Field);
                    return;
                }
            }
            base.GetCellData(row, column, cellData);
        }
    }

    public class RowBindingList : Collection<RowBinding>
    {
        internal int Version;

        protected override void InsertItem(int index, RowBinding item) { base.InsertItem(index, item); Version++; }
        protected override void RemoveItem(int index) { base.RemoveItem(index); Version++; }
        protected override void SetItem(int index, RowBinding item) { base.SetItem(index, item); Version++; }
        protected override void ClearItems() { base.ClearItems(); Version++; }
    }

    /// <summary>Reads public properties or fields by name, caching the lookups.</summary>
    internal static class MemberReader
    {
        private static readonly Dictionary<Tuple<Type, string>, MemberInfo> Cache =
            new Dictionary<Tuple<Type, string>, MemberInfo>();

        public static object Read(object item, string name)
        {
            if (item == null || string.IsNullOrEmpty(name)) return null;
            Tuple<Type, string> key = Tuple.Create(item.GetType(), name);
            MemberInfo member;
            if (!Cache.TryGetValue(key, out member))
            {
                const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
                member = (MemberInfo)key.Item1.GetProperty(name, flags) ?? key.Item1.GetField(name, flags);
                Cache[key] = member;
            }
            PropertyInfo property = member as PropertyInfo;
            if (property != null) return property.GetValue(item, null);
            FieldInfo field = member as FieldInfo;
            return field != null ? field.GetValue(item) : null;
        }
    }

    /// <summary>
    /// A row of the tree: one item at one place of the hierarchy. Rows are cached by the tree
    /// (per parent and child index), so the same Row and item are returned while the row exists.
    /// </summary>
    public class Row
    {
        internal readonly VirtualTree Tree;
        internal readonly Dictionary<int, Row> Children = new Dictionary<int, Row>();
        internal readonly List<Row> ExpandedChildren = new List<Row>(); // sorted by ChildIndex
        internal IList ChildList;
        internal int ChildCount;
        internal int ChildGeneration = -1;   // UpdateRows generation ChildCount was read in
        internal int Descendants;            // rows shown below this row when it is expanded
        internal bool IsExpanded;

        internal Row(VirtualTree tree, Row parent, int childIndex, object item)
        {
            Tree = tree;
            ParentRow = parent;
            ChildIndex = childIndex;
            Item = item;
            Level = parent == null ? 0 : parent.Level + 1;
        }

        /// <summary>The item shown by this row.</summary>
        public object Item { get; internal set; }

        /// <summary>The parent row (null for the root row).</summary>
        public Row ParentRow { get; private set; }

        /// <summary>Index of the item in its parent's list of children.</summary>
        public int ChildIndex { get; internal set; }

        /// <summary>Depth of the row: 0 for the root row, 1 for the top-level rows.</summary>
        public int Level { get; private set; }

        /// <summary>Index of the row in the list of shown rows, or -1 if it is not shown.</summary>
        public int RowIndex => Tree.GetRowIndex(this);

        public bool Expanded
        {
            get { return IsExpanded; }
            set { if (value) Tree.ExpandRow(this); else Tree.CollapseRow(this); }
        }
    }

    /// <summary>Data of a row, filled by the GetRowData event.</summary>
    public class RowData
    {
        /// <summary>Icon drawn left of the text of the first column.</summary>
        public Icon Icon { get; set; }
    }

    /// <summary>Data of a cell, filled by the binding or the GetCellData event.</summary>
    public class CellData
    {
        private string _text;

        public object Value { get; set; }

        /// <summary>The text drawn in the cell (the value as text unless set).</summary>
        public string Text
        {
            get { return _text ?? (Value == null ? string.Empty : Convert.ToString(Value)); }
            set { _text = value; }
        }
    }

    public class GetRowDataEventArgs : EventArgs
    {
        public GetRowDataEventArgs(Row row, RowData rowData) { Row = row; RowData = rowData; }
        public Row Row { get; private set; }
        public RowData RowData { get; private set; }
    }

    public class GetCellDataEventArgs : EventArgs
    {
        public GetCellDataEventArgs(Row row, Column column, CellData cellData)
        {
            Row = row; Column = column; CellData = cellData;
        }
        public Row Row { get; private set; }
        public Column Column { get; private set; }
        public CellData CellData { get; private set; }
    }

    public delegate void GetRowDataHandler(object sender, GetRowDataEventArgs e);
    public delegate void GetCellDataHandler(object sender, GetCellDataEventArgs e);
}

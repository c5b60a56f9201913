// Stand-in written for this project, replacing the Infralution VirtualTree control.
// The widgets the tree is drawn with: rows, cells, column headers and column dividers.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Infralution.Controls;

namespace Infralution.Controls.VirtualTree
{
    /// <summary>One shown row; holds the cell widgets made by VirtualTree.CreateCellWidget.</summary>
    public class RowWidget : Widget
    {
        private readonly List<CellWidget> _cells = new List<CellWidget>();

        public RowWidget(VirtualTree tree, Row row) : base(tree)
        {
            Row = row;
            RowData = tree.GetRowDataFor(row);
        }

        public Row Row { get; private set; }
        public RowData RowData { get; private set; }
        public VirtualTree Tree { get { return (VirtualTree)WidgetControl; } }
        public bool Selected { get { return Tree.SelectedRow == Row; } }
        internal List<CellWidget> Cells { get { return _cells; } }

        internal Color BackColor => Selected ? SystemColors.Highlight : Tree.BackColor;

        internal CellWidget GetCellAt(Point point)
        {
            foreach (CellWidget cell in _cells)
                if (cell.Bounds.Contains(point)) return cell;
            return null;
        }

        public override void OnPaint(Graphics graphics)
        {
            using (SolidBrush brush = new SolidBrush(BackColor))
                graphics.FillRectangle(brush, Bounds);
            foreach (CellWidget cell in _cells) cell.OnPaint(graphics);
            if (Selected && Tree.Focused && Tree.ShowFocusIndicator)
                ControlPaint.DrawFocusRectangle(graphics, Bounds);
        }

        public override void OnMouseDown(MouseEventArgs e)
        {
            Tree.OnRowMouseDown(this, null, e);
        }
    }

    /// <summary>
    /// One cell. OnPaint draws the grid lines, in the first column the indent, the expand glyph
    /// and the row icon, and then calls DrawText with the remaining area.
    /// </summary>
    public class CellWidget : Widget
    {
        private CellData _cellData;

        public CellWidget(RowWidget rowWidget, Column column) : base(rowWidget.WidgetControl)
        {
            RowWidget = rowWidget;
            Column = column;
        }

        public RowWidget RowWidget { get; private set; }
        public Column Column { get; private set; }
        public Row Row { get { return RowWidget.Row; } }
        public VirtualTree Tree { get { return RowWidget.Tree; } }

        /// <summary>The cell's value and text (read when first asked for).</summary>
        public CellData CellData => _cellData ?? (_cellData = Tree.GetCellDataFor(Row, Column));

        /// <summary>Area of the expand / collapse glyph (empty if not the first column).</summary>
        internal Rectangle GlyphBounds { get; set; }

        protected Font TextFont { get { return Tree.Font; } }
        protected Color TextColor { get { return RowWidget.Selected ? SystemColors.HighlightText : Tree.ForeColor; } }

        /// <summary>The format the cell text is drawn with (alignment from Column.CellStyle).</summary>
        protected StringFormat TextFormat
        {
            get
            {
                StringFormat format = new StringFormat(StringFormatFlags.NoWrap);
                format.Alignment = Column.CellStyle.HorzAlignment;
                format.LineAlignment = StringAlignment.Center;
                format.Trimming = StringTrimming.EllipsisCharacter;
                return format;
            }
        }

        public override void OnPaint(Graphics graphics)
        {
            Rectangle bounds = Bounds;
            Style style = Column.CellStyle;
            if (style.BorderWidth > 0) Tree.DrawBorder(graphics, bounds, style, SystemColors.ControlLight);
            Rectangle content = bounds;
            if (GlyphBounds.Width > 0)
            {
                if (Tree.RowHasChildren(Row)) DrawGlyph(graphics, GlyphBounds, Row.Expanded);
                content = new Rectangle(GlyphBounds.Right, bounds.Y, bounds.Right - GlyphBounds.Right, bounds.Height);
            }
            if (Column == Tree.FirstColumn && RowWidget.RowData.Icon != null)
            {
                int size = System.Math.Min(16, bounds.Height - 2);
                graphics.DrawIcon(RowWidget.RowData.Icon, new Rectangle(content.X + 1, bounds.Y + (bounds.Height - size) / 2, size, size));
                content = new Rectangle(content.X + size + 3, content.Y, content.Width - size - 3, content.Height);
            }
            if (Tree.HostsAlwaysEditor(Column)) return;
            Padding padding = style.Padding;
            content = new Rectangle(content.X + padding.Left + 2, content.Y + padding.Top,
                                    content.Width - padding.Horizontal - 4, content.Height - padding.Vertical);
            if (content.Width > 0 && content.Height > 0)
                DrawText(graphics, content);
        }

        /// <summary>Draws CellData.Text within the given area.</summary>
        protected virtual void DrawText(Graphics graphics, Rectangle textBounds)
        {
            using (StringFormat format = TextFormat)
            using (SolidBrush brush = new SolidBrush(TextColor))
                graphics.DrawString(CellData.Text, TextFont, brush, textBounds, format);
        }

        private static void DrawGlyph(Graphics graphics, Rectangle area, bool expanded)
        {
            int size = 8;
            Rectangle box = new Rectangle(area.X + (area.Width - size) / 2, area.Y + (area.Height - size) / 2, size, size);
            graphics.FillRectangle(SystemBrushes.Window, box);
            graphics.DrawRectangle(SystemPens.ControlDark, box);
            int middle = box.Y + size / 2;
            graphics.DrawLine(SystemPens.ControlText, box.X + 2, middle, box.Right - 2, middle);
            if (!expanded)
            {
                int center = box.X + size / 2;
                graphics.DrawLine(SystemPens.ControlText, center, box.Y + 2, center, box.Bottom - 2);
            }
        }

        public override void OnMouseDown(MouseEventArgs e)
        {
            Tree.OnRowMouseDown(RowWidget, this, e);
        }

        public override void OnDoubleClick(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && !GlyphBounds.Contains(e.Location)) Tree.ToggleRow(Row);
        }
    }

    /// <summary>The header of a column: caption, tooltip and the header context menu.</summary>
    public class ColumnHeaderWidget : Widget
    {
        public ColumnHeaderWidget(VirtualTree tree, Column column) : base(tree)
        {
            Column = column;
        }

        public Column Column { get; private set; }
        public VirtualTree Tree { get { return (VirtualTree)WidgetControl; } }

        public override void OnPaint(Graphics graphics)
        {
            Style style = Tree.HeaderStyle;
            graphics.FillRectangle(SystemBrushes.Control, Bounds);
            Tree.DrawBorder(graphics, Bounds, style, SystemColors.ControlDark);
            Padding padding = style.Padding;
            Rectangle text = new Rectangle(Bounds.X + padding.Left + 3, Bounds.Y + padding.Top,
                                           Bounds.Width - padding.Horizontal - 6, Bounds.Height - padding.Vertical);
            using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap))
            {
                format.Alignment = style.HorzAlignment;
                format.LineAlignment = StringAlignment.Center;
                format.Trimming = StringTrimming.EllipsisCharacter;
                graphics.DrawString(Column.Caption ?? string.Empty, Tree.Font, SystemBrushes.ControlText, text, format);
            }
        }

        public override void OnMouseEnter(MouseEventArgs e)
        {
            Tree.ShowToolTip(Column.ToolTip);
        }

        public override void OnMouseLeave(MouseEventArgs e)
        {
            Tree.ShowToolTip(null);
        }
    }

    /// <summary>The divider at the right edge of a column header; dragging it resizes the column.</summary>
    public class ColumnDividerWidget : Widget
    {
        private int _dragStartX = -1;
        private int _dragStartWidth;

        public ColumnDividerWidget(ColumnHeaderWidget columnHeaderWidget) : base(columnHeaderWidget.WidgetControl)
        {
            ColumnHeaderWidget = columnHeaderWidget;
        }

        public ColumnHeaderWidget ColumnHeaderWidget { get; private set; }

        public override void OnMouseEnter(MouseEventArgs e)
        {
            WidgetControl.Cursor = Cursors.SizeWE;
        }

        public override void OnMouseLeave(MouseEventArgs e)
        {
            if (_dragStartX < 0) WidgetControl.Cursor = Cursors.Default;
        }

        public override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;
            _dragStartX = e.X;
            _dragStartWidth = ColumnHeaderWidget.Bounds.Width;
            ColumnHeaderWidget.Tree.BeginColumnResize();
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            if (_dragStartX >= 0)
                ColumnHeaderWidget.Column.Width = System.Math.Max(4, _dragStartWidth + e.X - _dragStartX);
        }

        public override void OnMouseUp(MouseEventArgs e)
        {
            _dragStartX = -1;
            if (!Bounds.Contains(e.Location)) WidgetControl.Cursor = Cursors.Default;
        }
    }
}

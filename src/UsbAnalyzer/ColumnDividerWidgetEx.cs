/*
 * Extends the virtual tree's column divider so the cursor turns into the left-right resize arrow
 * whenever the mouse enters the divider.
 */
using System.Windows.Forms;
using Infralution.Controls.VirtualTree;

namespace BRIVIREN.UsbAnalyzer
{
    public class ColumnDividerWidgetEx : ColumnDividerWidget
    {
        public ColumnDividerWidgetEx(ColumnHeaderWidget columnHeaderWidget)
            : base(columnHeaderWidget)
        { }

        
        /// <summary>
        /// Only the cursor is set here; the base class's enter handling is not called.
        /// </summary>
        public override void OnMouseEnter(System.Windows.Forms.MouseEventArgs e)
        {
            WidgetControl.Cursor = Cursors.SizeWE;
        }
    }
}

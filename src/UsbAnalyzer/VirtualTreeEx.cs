using System.Collections.Generic;
using Infralution.Controls.VirtualTree;
using System.Collections;
using System.Windows.Forms;

namespace BRIVIREN.UsbAnalyzer
{
#pragma warning disable 618 // disable warning about function calls to obsolete methods
#pragma warning disable 659 // disable warning about Equals() without GetHashCode()
#pragma warning disable 661 // disable warning about GetHashCode() without Equals()

    #region VirtualTreeEx

    /// <summary>
    /// Extension of the VirtualTree control as required for the USB Data Collector software
    /// </summary>
    class VirtualTreeEx : VirtualTree
    {
        #region Public Overridden Functions

        /// <summary>
        /// Per derived cell widget extension for the USB Protocol Analyzer
        /// </summary>
        protected override CellWidget CreateCellWidget(RowWidget rowWidget, Column column)
        {
            // Every cell in this tree is built as CellWidgetEx, so per-cell drawing behaviour for
            // the analyzer is set up here.
            return new CellWidgetEx(
                rowWidget,
                column);
        }

        /// <summary>
        /// Create derived ColumnDividerWidget class
        /// </summary>
        protected override ColumnDividerWidget CreateColumnDividerWidget(ColumnHeaderWidget columnHeaderWidget)
        {
            // Column dividers are built as ColumnDividerWidgetEx, so changes to divider behaviour
            // belong in that class.
            return new ColumnDividerWidgetEx(
                columnHeaderWidget);
        }

        /// <summary>
        /// Property for showing the cell focus indicator
        /// </summary>
        public override bool ShowFocusIndicator
        {
            get
            {
                // The focus rectangle is never drawn, whatever the base setting, so the only
                // marking on a selected packet is the selection and any payload highlight.
                return false;
            }
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Exposure of baseclass function GetChildrenForRow
        /// </summary>
        public IList GetChildrenForRowEx(Row row)
        {
            // This makes the protected base method callable from outside the control; it returns
            // whatever the base returns for the row.
            return GetChildrenForRow(row);
        }

        #endregion
    }

    #endregion
}

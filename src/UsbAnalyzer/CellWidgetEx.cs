using System;
using System.Drawing;
using Infralution.Controls.VirtualTree;

namespace BRIVIREN.UsbAnalyzer
{
    #region CellWidgetEx

    /// <summary>
    /// Cell widget of the analyzer's trees. In the Payload column of a tree node whose
    /// HighlightRange is set (a payload search hit), the characters of the highlighted bytes are
    /// drawn on a highlight background; every other cell is drawn as the base widget draws it.
    /// </summary>
    class CellWidgetEx : CellWidget
    {
        #region Constructors

        /// <summary>
        /// New cell widget for the given row widget and column
        /// </summary>
        public CellWidgetEx(RowWidget rowWidget, Column column)
            : base(rowWidget, column)
        {
        }

        #endregion

        #region Protected Overridden Functions

        /// <summary>
        /// Draws the cell text, with the highlighted payload bytes marked
        /// </summary>
        protected override void DrawText(Graphics graphics, Rectangle textBounds)
        {
            string text = CellData.Text;
            CharacterRange range;
            if (!GetHighlightedCharacters(text, out range))
            {
                base.DrawText(graphics, textBounds);
                return;
            }

            using (StringFormat format = TextFormat)
            {
                // Find where the highlighted characters are drawn, with the same font and format
                // as the base uses, so the marking lines up with the text.
                format.SetMeasurableCharacterRanges(new CharacterRange[] { range });
                Region[] regions = graphics.MeasureCharacterRanges(text, TextFont, textBounds, format);
                using (Region highlight = regions[0])
                {
                    highlight.Intersect(textBounds);
                    graphics.FillRegion(Brushes.Yellow, highlight);
                    base.DrawText(graphics, textBounds);

                    // Redraw the highlighted characters in black, so they stay readable on the
                    // yellow background when the row is selected (white selection text).
                    Region oldClip = graphics.Clip;
                    graphics.IntersectClip(highlight);
                    graphics.DrawString(text, TextFont, Brushes.Black, textBounds, format);
                    graphics.Clip = oldClip;
                }
            }
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Works out which characters of the payload text show the highlighted bytes. The payload
        /// text is "N bytes (XX XX XX)": each byte takes three characters after the '('. The text
        /// may show fewer bytes than the payload has, so the range is cut at the closing ')'.
        /// </summary>
        private bool GetHighlightedCharacters(string text, out CharacterRange range)
        {
            range = new CharacterRange();
            if (Column.DataField != "Payload")
            {
                return false;
            }
            TreeNodeObject treeNodeObject = Row.Item as TreeNodeObject;
            if (treeNodeObject == null || treeNodeObject.HighlightRange == null || string.IsNullOrEmpty(text))
            {
                return false;
            }
            OffsetAndLength highlightRange = treeNodeObject.HighlightRange;
            int hexStart = text.IndexOf('(');
            if (hexStart < 0 || highlightRange.i32Offset < 0 || highlightRange.i32Length <= 0)
            {
                return false;
            }
            hexStart++;
            int hexEnd = text.LastIndexOf(')');
            if (hexEnd < hexStart)
            {
                hexEnd = text.Length;
            }
            int first = hexStart + 3 * highlightRange.i32Offset;
            int last = Math.Min(hexEnd, first + 3 * highlightRange.i32Length - 1);
            if (first >= last)
            {
                return false;
            }
            range = new CharacterRange(first, last - first);
            return true;
        }

        #endregion
    }

    #endregion
}

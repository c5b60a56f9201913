namespace BRIVIREN.UsbAnalyzer
{
    /// <summary>
    /// Values correspond to the items in the dropdown to sort markers in the marker list.
    /// </summary>
    public enum MarkerSortType
    {
        /// <summary>
        /// The order must match the dropdown items, since the selected index maps onto these
        /// values.
        /// </summary>
        TimeAsc,
        TimeDesc,
        ItemAsc,
        ItemDesc,
        CommentAsc,
        CommentDesc
    }
}

namespace BRIVIREN.UsbAnalyzer
{
    /// <summary>
    /// Values correspond to the search type number passed to PayloadSearch.exe on its command line.
    /// </summary>
    public enum SearchType
    {
        /// <summary>
        /// The numbers are part of the command line of the search process and must stay in step
        /// with it.
        /// </summary>
        Unicode = 0,
        Ascii = 1,
        Hex = 2,
    }
}

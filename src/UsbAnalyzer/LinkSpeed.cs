namespace BRIVIREN.UsbAnalyzer
{
    /// <summary>
    /// Values correspond to the 2-bit Link-Speed field contained in the fourth byte of a
    /// status payload, indicating a USB device's link speed.
    /// </summary>
    public enum LinkSpeed
    {
        /// <summary>
        /// Two bits allow a fourth value, 3, which has no name here.
        /// </summary>
        LowSpeed = 0,
        FullSpeed = 1,
        HighSpeed = 2,
    }
}

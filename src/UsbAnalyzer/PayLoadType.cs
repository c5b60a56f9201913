namespace BRIVIREN.UsbAnalyzer
{
    /// <summary>
    /// Values correspond to the 3 high bits of the first byte of a packet's payload,
    /// indicating the payload type.
    /// </summary>
    public enum PayLoadType
    {
        /// <summary>
        /// The payload type is in three bits, so values 4 to 7 can occur but have no name here.
        /// </summary>
        LoneTimestamp = 0,
        Event = 1,
        Data = 2,
        RxCmd = 3,
    }
}

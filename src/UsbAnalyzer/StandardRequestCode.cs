namespace BRIVIREN.UsbAnalyzer
{
    /// <summary>
    /// Values correspond to bRequest field in USB 8 byte Setup packet payload.
    /// </summary>
    public enum StandardRequestCode
    {
        /// <summary>
        /// Codes 2 and 4 are reserved by USB but named here so each code from 0 to 12 maps to a
        /// name.
        /// </summary>
        GetStatus = 0x00,
        ClearFeature = 0x01,
        Reserved2 = 0x02,
        SetFeature = 0x03,
        Reserved4 = 0x04,
        SetAddress = 0x05,
        GetDescriptor = 0x06,
        SetDescriptor = 0x07,
        GetConfiguration = 0x08,
        SetConfiguration = 0x09,
        GetInterface = 0x0A,
        SetInterface = 0x0B,
        SynchFrame = 0x0C,
    }
}

namespace BRIVIREN.UsbAnalyzer
{
    /// <summary>
    /// Values correspond to the lower two bits of the fourth byte of a USB endpoint
    /// descriptor, indicating the endpoint's transfer type.
    /// </summary>
    public enum EndpointTransferType
    {
        /// <summary>
        /// These match the two-bit field in the endpoint descriptor; mask that byte with 0x03
        /// before casting.
        /// </summary>
        Control = 0,
        Isochronous = 1,
        Bulk = 2,
        Interrupt = 3,
    }
}

namespace BRIVIREN.UsbAnalyzer
{
    /// <summary>
    /// Values correspond to the 2-bit Recipient field in the D6..D5 bits of an
    /// in-memory Setup packet. Note that these values are the same as the 2-bit
    /// Recipient code specified in the bRequestType field of a USB Setup packet's
    /// 8 byte data payload--but those are left-shifted 5 bits in the Analyzer to
    /// get the Recipient field.
    /// </summary>
    public enum Recipient
    {
        /// <summary>
        /// Value 3 (Other) is not named here; shift the field right 5 bits and mask with 0x03
        /// before casting.
        /// </summary>
        Device = 0,
        Interface = 1,
        Endpoint = 2,
    }
}

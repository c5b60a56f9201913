namespace BRIVIREN.UsbAnalyzer
{
    /// <summary>
    /// Values correspond to the 2-bit Request Type field in the D6..D5 bits of an
    /// in-memory Setup packet. Note that these values are the same as the 2-bit 
    /// Request Type code specified in the bRequestType field of a USB Setup packet's
    /// 8 byte data payload--but those are left-shifted 5 bits in the Analyzer to
    /// get the Request Type.
    /// </summary>
    public enum RequestType
    {
        /// <summary>
        /// Implicit values 0, 1 and 2 line up with the USB codes, so reordering these names would
        /// change the decoding.
        /// </summary>
        Standard,
        Class,
        Vendor
    }
}

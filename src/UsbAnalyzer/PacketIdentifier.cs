namespace BRIVIREN.UsbAnalyzer
{
    /// <summary>
    /// Values correspond to the valid PIDs defined in the USB specification.
    /// (See Section 8.3.1, Packet Identifier Field).
    /// </summary>
    enum PacketIdentifier
    {
        /// <summary>
        /// Each byte is the 4-bit PID followed by its one's complement, so 0xE1 holds 1 and its
        /// inverse E.
        /// </summary>
        OUT   = 0xE1,
        IN    = 0x69,
        SOF   = 0xA5,
        SETUP = 0x2D,
        DATA0 = 0xC3,
        DATA1 = 0x4B,
        DATA2 = 0x87,
        MDATA = 0x0F,
        ACK   = 0xD2,
        NAK   = 0x5A,
        STALL = 0x1E,
        NYET  = 0x96,
        /// <summary>
        /// One code is shared by PRE and ERR; only the context of the packet tells them apart.
        /// </summary>
        PRE_or_ERR = 0x3C,
        SPLIT = 0x78,
        PING  = 0xB4
    }
}

namespace BRIVIREN.UsbAnalyzer
{
    /// <summary>
    /// Values correspond to values of the first byte of a USB descriptor for all standard
    /// USB descriptor types.
    /// </summary>
    public enum DescriptorType
    {
        /// <summary>
        /// The numbers are the bDescriptorType codes fixed by USB; changing any one would mislabel
        /// captured descriptors.
        /// </summary>
        Device = 0x01,
        Configuration = 0x02,
        String = 0x03,
        Interface = 0x04,
        Endpoint = 0x05,
        DeviceQualifier = 0x06,
        OtherSpeedConfiguration = 0x07,
        InterfacePower = 0x08,
        Otg = 0x09,
    }
}

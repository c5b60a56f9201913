namespace BRIVIREN.UsbAnalyzer
{
    /// <summary>
    /// Values to indicate the transfer direction of an analyzer tree node.
    /// </summary>
    public enum TransferDirection
    {
        /// <summary>
        /// None is for nodes that carry no transfer direction.
        /// </summary>
        None,
        HostToDevice,
        DeviceToHost,
    }
}

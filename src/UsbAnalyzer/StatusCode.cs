namespace BRIVIREN.UsbAnalyzer
{
    /// <summary>
    /// Values correspond to values of "Status Code" passed to analyzer from firmware,
    /// in response to issuing command to get analyzer status.
    /// </summary>
    public enum StatusCode
    {
        /// <summary>
        /// Values come from the firmware's status reply and must stay in step with it.
        /// </summary>
        Recording = 0,
        Stopped = 1,
    }
}

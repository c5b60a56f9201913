namespace BRIVIREN.UsbAnalyzer
{
    /// <summary>
    /// Values correspond to Command Type (CmdType) field in Command-word passed to the firmware. 
    /// (See Analyzer Hardware Interface document for more information.)
    /// </summary>
    public enum CommandType
    {
        /// <summary>
        /// These numbers are sent in the command word to the firmware and must match what the
        /// hardware expects.
        /// </summary>
        LoadFpga = 0,
        StopRecording = 1,
        GetStatus = 2,
        PauseResumeRecording = 3,
        DisablePulldownsBeforeChirp = 4,
    }
}

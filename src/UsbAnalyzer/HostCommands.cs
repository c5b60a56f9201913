/*
 * Sends commands to the analyzer hardware over CyUSB. Each command is a 64-byte buffer with the
 * CommandType in byte 0 and, where the command takes one, a 0/1 flag in byte 1; all other bytes
 * are zero. The buffer goes to the OUT endpoint at address 0x01. GetStatus then reads the reply
 * from endpoint 0x81 into the same buffer.
 */
using CyUSB;

namespace BRIVIREN.UsbAnalyzer {
    public class HostCommands {
        /// <summary>
        /// Linear search by address; returns null when no endpoint matches. The cast throws
        /// InvalidCastException if the matching endpoint is not a bulk endpoint.
        /// </summary>
        static CyBulkEndPoint FindEndpoint(CyUSBDevice myDevice, byte byAddress) {
            foreach (CyUSBEndPoint ep in myDevice.EndPoints) {
                if (ep.Address == byAddress) {
                    return (CyBulkEndPoint)ep;
                }
            }
            return null;
        }

        public static void ExecutePauseResumeRecordingCommand(CyUSBDevice myDevice, bool bPause) {
            CyBulkEndPoint epOut = FindEndpoint(myDevice, 0x01);

            byte[] abyBuffer = new byte[64];
            abyBuffer[0] = (byte) CommandType.PauseResumeRecording;
            abyBuffer[1] = (byte) (bPause ? 1 : 0);

            int i32Length = abyBuffer.Length;
            epOut.XferData(ref abyBuffer, ref i32Length);
        }

        public static void ExecuteStopRecordingCommand(CyUSBDevice myDevice) {
            CyBulkEndPoint epOut = FindEndpoint(myDevice, 0x01);

            byte[] abyBuffer = new byte[64];
            abyBuffer[0] = (byte) CommandType.StopRecording;

            int i32Length = abyBuffer.Length;
            epOut.XferData(ref abyBuffer, ref i32Length);
        }

        /// <summary>
        /// The reply overwrites the command buffer, and its byte 1 is returned as the status.
        /// </summary>
        public static StatusCode ExecuteGetStatusCommand(CyUSBDevice myDevice) {
            CyBulkEndPoint epOut = FindEndpoint(myDevice, 0x01);
            CyBulkEndPoint epIn = FindEndpoint(myDevice, 0x81);

            byte[] abyBuffer = new byte[64];
            abyBuffer[0] = (byte) CommandType.GetStatus;

            int i32Length = abyBuffer.Length;
            epOut.XferData(ref abyBuffer, ref i32Length);
            epIn.XferData(ref abyBuffer, ref i32Length);

            return (StatusCode) abyBuffer[1];
        }

        public static void ExecuteDisablePulldownsBeforeChirpCommand(CyUSBDevice myDevice, bool bDisable) {
            CyBulkEndPoint epOut = FindEndpoint(myDevice, 0x01);

            byte[] abyBuffer = new byte[64];
            abyBuffer[0] = (byte) CommandType.DisablePulldownsBeforeChirp;
            abyBuffer[1] = (byte)(bDisable ? 1 : 0);

            int i32Length = abyBuffer.Length;
            epOut.XferData(ref abyBuffer, ref i32Length);
        }
    }
}

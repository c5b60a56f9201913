// Stand-in for the Cypress CyUSB library, written for this project: the analyzer as a USB device.
// The device is present only while the environment variable USBANALYZER_CAPTURE_FILE names an
// existing raw capture file (temp.usb format), which it then plays back as its capture.
using System;
using System.IO;

namespace CyUSB
{
    public class CyUSBDevice
    {
        /// <summary>
        /// The environment variable that names the raw capture file the stand-in plays back.
        /// </summary>
        public const string CaptureFileVariable = "USBANALYZER_CAPTURE_FILE";

        private readonly CyUSBEndPoint[] m_endPoints;

        private CyUSBDevice(string strCaptureFile)
        {
            AnalyzerDevice analyzer = new AnalyzerDevice(strCaptureFile);
            m_endPoints = new CyUSBEndPoint[]
            {
                new CyBulkEndPoint(analyzer, AnalyzerDevice.CommandOutAddress),
                new CyBulkEndPoint(analyzer, AnalyzerDevice.StatusInAddress),
                new CyBulkEndPoint(analyzer, AnalyzerDevice.DataInAddress),
            };
        }

        /// <summary>
        /// Command OUT 0x01, status IN 0x81 and capture data IN 0x82, all bulk.
        /// </summary>
        public CyUSBEndPoint[] EndPoints
        {
            get { return m_endPoints; }
        }

        /// <summary>
        /// Returns the analyzer, or null when it is absent. Each call returns a new device that is
        /// recording from the start of the capture file until it is told to stop, so one capture
        /// must use one returned device for its data and its commands alike.
        /// </summary>
        public static CyUSBDevice Find()
        {
            string strCaptureFile = Environment.GetEnvironmentVariable(CaptureFileVariable);
            if (string.IsNullOrEmpty(strCaptureFile) || !File.Exists(strCaptureFile))
            {
                return null;
            }
            return new CyUSBDevice(strCaptureFile);
        }
    }
}

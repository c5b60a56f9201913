/*
 * Carries no data; UsbToAtmFileCreator logs it to ApplicationLog.txt.
 */
using System;

namespace BRIVIREN.UsbAnalyzer {
    public class ProtocolException : Exception {
        public ProtocolException() {
        }
    }
}

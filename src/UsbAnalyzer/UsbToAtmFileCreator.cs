/*
 * Runs UsbStreamReader.WriteRelMessagesToAbsMessages on a worker thread, turning the raw capture
 * stream into the 10-byte record file that MessageViewRootNode reads. Start clears the quit flag
 * and launches the worker. Stop sets the flag, closes the input to break a pending read, joins the
 * worker, then closes the output, so this object closes both streams it was given. The worker
 * appends any ProtocolException to ApplicationLog.txt and swallows every other exception.
 */
using System;
using System.Threading;
using System.IO;
using System.Diagnostics;

namespace BRIVIREN.UsbAnalyzer {
    public class UsbToAtmFileCreator {
        private Stream m_inputStream;
        private Stream m_outputStream;
        private Thread m_workerThread;
        private bool   m_bQuitUsbToAtmFileCreatorWorkerThread;

        public UsbToAtmFileCreator(Stream inputStream, Stream outputStream) {
            m_inputStream = inputStream;
            m_outputStream = outputStream;
        }

        public void Start() {
            m_bQuitUsbToAtmFileCreatorWorkerThread = false;
            m_workerThread = new Thread(WorkerThreadMethod);
            m_workerThread.Start();
        }

        /// <summary>
        /// The flag must be set before the input closes, so the worker leaves whether it is between
        /// records or stuck waiting for input.
        /// </summary>
        public void Stop() {
            // throw thread ta walkies. 
            m_bQuitUsbToAtmFileCreatorWorkerThread = true;
            // close file interface so that binaryReader quits
            m_inputStream.Close();
            m_inputStream.Dispose();

            // The output is closed only once the worker has left, so the records it wrote reach
            // the file.
            m_workerThread.Join();
            m_outputStream.Close();
            m_outputStream.Dispose();
        }

        private void WorkerThreadMethod() {
            try {
                UsbStreamReader.WriteRelMessagesToAbsMessages(m_inputStream, m_outputStream, ref m_bQuitUsbToAtmFileCreatorWorkerThread);
            } catch (ProtocolException e) {
                // Appends rather than overwrites, so earlier entries are kept; each entry gets the
                // current local time.
                StreamWriter sw = new StreamWriter("ApplicationLog.txt", true);
                sw.WriteLine("***** Protocol Exception start *****");
                sw.WriteLine(DateTime.Now.ToString());
                sw.WriteLine(e.ToString());
                sw.WriteLine("***** Protocol Exception end *****");
                sw.Dispose();
            } catch (Exception ) {
            } finally {
                Trace.WriteLine("UsbToAtmFileCreator.WorkerThread setting 'ApplicationState.Parsing = false'");
            }
        }
    }
}

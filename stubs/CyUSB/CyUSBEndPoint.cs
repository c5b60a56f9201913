// Stand-in for the Cypress CyUSB library, written for this project: the endpoints of the analyzer.
// They hand every transfer to the stand-in analyzer device (AnalyzerDevice.cs).
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace CyUSB
{
    public class CyUSBEndPoint
    {
        private readonly AnalyzerDevice m_analyzer;
        private readonly byte m_byAddress;

        internal CyUSBEndPoint(AnalyzerDevice analyzer, byte byAddress)
        {
            m_analyzer = analyzer;
            m_byAddress = byAddress;
        }

        /// <summary>
        /// Bit 7 set for IN endpoints.
        /// </summary>
        public byte Address
        {
            get { return m_byAddress; }
        }

        /// <summary>
        /// The size of the overlapped buffer that BeginDataXfer, FinishDataXfer and WaitForXfer
        /// take; it holds an OVERLAPPED whose hEvent the caller sets.
        /// </summary>
        public int OverlapSignalAllocSize
        {
            get { return Marshal.SizeOf(typeof(OVERLAPPED)); }
        }

        /// <summary>
        /// Queues a transfer of up to len bytes; its event (the hEvent in ov) is signalled once it
        /// has data. Only the data endpoint takes asynchronous transfers.
        /// </summary>
        public bool BeginDataXfer(ref byte[] singleXfer, ref byte[] buffer, ref int len, ref byte[] ov)
        {
            IntPtr hEvent = ReadEventHandle(ov);
            if (m_byAddress != AnalyzerDevice.DataInAddress || PInvoke.GetEvent(hEvent) == null)
            {
                return false;
            }
            m_analyzer.BeginDataTransfer(hEvent, Math.Min(len, buffer.Length));
            return true;
        }

        /// <summary>
        /// Waits until the transfer whose event this is has data; false on timeout.
        /// </summary>
        public bool WaitForXfer(IntPtr ovlapEvent, uint timeOut)
        {
            EventWaitHandle ev = PInvoke.GetEvent(ovlapEvent);
            if (ev == null)
            {
                return false;
            }
            int i32TimeoutMs = (timeOut == uint.MaxValue) ? Timeout.Infinite : (int)Math.Min(timeOut, int.MaxValue);
            return ev.WaitOne(i32TimeoutMs);
        }

        /// <summary>
        /// Copies the data of the completed transfer into buffer and sets len to its length; false,
        /// with len 0, when the transfer has no data (still pending, or aborted).
        /// </summary>
        public bool FinishDataXfer(ref byte[] singleXfer, ref byte[] buffer, ref int len, ref byte[] ov)
        {
            byte[] abyData = m_analyzer.FinishDataTransfer(ReadEventHandle(ov));
            if (abyData == null)
            {
                len = 0;
                return false;
            }
            Array.Copy(abyData, buffer, abyData.Length);
            len = abyData.Length;
            return true;
        }

        /// <summary>
        /// Cancels every pending transfer on this endpoint.
        /// </summary>
        public bool Abort()
        {
            if (m_byAddress == AnalyzerDevice.DataInAddress)
            {
                m_analyzer.AbortDataTransfers();
            }
            return true;
        }

        /// <summary>
        /// A synchronous transfer: a command on 0x01, the reply to GetStatus on 0x81, or whatever
        /// data is ready at once on the data endpoint. On return len holds the bytes moved.
        /// </summary>
        public bool XferData(ref byte[] buf, ref int len)
        {
            int i32Length = Math.Min(len, buf.Length);
            len = 0;
            byte[] abyData;
            switch (m_byAddress)
            {
                case AnalyzerDevice.CommandOutAddress:
                    if (i32Length < 1)
                    {
                        return false;
                    }
                    m_analyzer.ExecuteCommand(buf[0], i32Length > 1 ? buf[1] : (byte)0);
                    len = i32Length;
                    return true;
                case AnalyzerDevice.StatusInAddress:
                    abyData = m_analyzer.TakeStatusReply();
                    break;
                default:
                    abyData = m_analyzer.TakeData(i32Length);
                    break;
            }
            if (abyData == null)
            {
                return false;
            }
            len = Math.Min(i32Length, abyData.Length);
            Array.Copy(abyData, buf, len);
            return true;
        }

        private static unsafe IntPtr ReadEventHandle(byte[] ov)
        {
            if (ov == null || ov.Length < sizeof(OVERLAPPED))
            {
                return IntPtr.Zero;
            }
            fixed (byte* pOv = ov)
            {
                return ((OVERLAPPED*)pOv)->hEvent;
            }
        }
    }

    public class CyBulkEndPoint : CyUSBEndPoint
    {
        internal CyBulkEndPoint(AnalyzerDevice analyzer, byte byAddress) : base(analyzer, byAddress)
        {
        }
    }
}

using System;
using System.IO;
using CyUSB;
using System.Runtime.InteropServices;

namespace BRIVIREN.UsbAnalyzer
{
#pragma warning disable 661 // disable warning about GetHashCode() without Equals()

    #region AsyncUsbIo

    /// <summary>
    /// Class providing convenient encapsulation over CyUsbEndPoint class
    /// </summary>
    class AsyncUsbIo
    {
        #region Private Member Data

        /// <summary>
        /// USB end point object 
        /// </summary>
        private CyUSBEndPoint m_cyUsbEndPoint;

        /// <summary>
        /// Buffer for data
        /// </summary>
        private byte[] m_abyDataBuf = new byte[16384];

        /// <summary>
        /// Buffer for Cypress command block
        /// </summary>
        private byte[] m_abyCmdBuf = new byte[38];

        /// <summary>
        /// Buffer for overlapped structure
        /// </summary>
        private byte[] m_abyOverLappedBuf;

        /// <summary>
        /// Pinned handle for data buffer
        /// </summary>
        private GCHandle m_gchDataBuf;

        /// <summary>
        /// Pinned handle for command buffer
        /// </summary>
        private GCHandle m_gchCmdBuf;

        /// <summary>
        /// Pinned handle for overlapped buffer
        /// </summary>
        private GCHandle m_gchOverLappedBuf;

        #endregion

        #region Constructor

        /// <summary>
        /// Class constructor
        /// </summary>
        unsafe public AsyncUsbIo(CyUSBEndPoint cyUsbEndPoint)
        {
            // save the USB end point this instance is working with
            m_cyUsbEndPoint = cyUsbEndPoint;

            // allocate overlapped buffer using pre-determined size for this type of buffer
            m_abyOverLappedBuf = new byte[cyUsbEndPoint.OverlapSignalAllocSize]; 

            // The buffers are pinned because the driver writes to them asynchronously after
            // BeginDataXfer returns; a moving GC would corrupt the transfer.
            m_gchDataBuf       = GCHandle.Alloc(m_abyDataBuf, GCHandleType.Pinned);
            m_gchCmdBuf        = GCHandle.Alloc(m_abyCmdBuf, GCHandleType.Pinned);
            m_gchOverLappedBuf = GCHandle.Alloc(m_abyOverLappedBuf, GCHandleType.Pinned);

            // create and insert event handle in overlapped buffer
            OVERLAPPED *pOverlapped            = (OVERLAPPED *) m_gchOverLappedBuf.AddrOfPinnedObject();
            // A manual-reset, initially unsignalled event with no name, which WaitForXfer waits
            // on. The destructor closes it.
            pOverlapped->hEvent                = PInvoke.CreateEvent(0, 0, 0, 0);
        }

        /// <summary>
        /// Class destructor
        /// </summary>
        unsafe ~AsyncUsbIo()
        {            
            OVERLAPPED *pOverlapped            = (OVERLAPPED *) m_gchOverLappedBuf.AddrOfPinnedObject();
            PInvoke.CloseHandle(pOverlapped->hEvent);

            // The handles are freed only when the finalizer runs, so the buffers stay pinned for
            // the object's whole lifetime.
            m_gchDataBuf.Free();
            m_gchCmdBuf.Free();
            m_gchOverLappedBuf.Free();
        }

        #endregion

        #region Public Interface

        /// <summary>
        /// Begins the next USB transaction that includes sending the command, providing an input buffer
        /// for the incoming stream as well as a pointer to the overlapped buffer for asynchronous I/O
        /// </summary>
        public void BeginTransfer()
        {
            int i32DataBufLen = m_abyDataBuf.Length;
            // i32DataBufLen is a local copy, so the length the driver returns is discarded.
            m_cyUsbEndPoint.BeginDataXfer(
                ref m_abyCmdBuf,
                ref m_abyDataBuf,
                ref i32DataBufLen,
                ref m_abyOverLappedBuf);
        }

        /// <summary>
        /// Waits for the USB transaction to be completed or times out; the length of the wait is
        /// user supplied
        /// </summary>
        unsafe public bool WaitForCompletedTransfer(uint ui32TimeoutMs)
        {
            OVERLAPPED *pOverlapped            = (OVERLAPPED *) m_gchOverLappedBuf.AddrOfPinnedObject();
            // False means a timeout or wait failure; the transfer is still pending and can be
            // cancelled or waited on again.
            if (m_cyUsbEndPoint.WaitForXfer(pOverlapped->hEvent, ui32TimeoutMs) == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Ends the started USB transaction by aggregating the received data in the supplied Stream
        /// as long as data was indeed received and an end of data signal was also available
        /// </summary>
        public bool EndTransfer(System.IO.Stream outputStream)
        {
            int i32DataBufLen = m_abyDataBuf.Length;
            if (m_cyUsbEndPoint.FinishDataXfer(
                ref m_abyCmdBuf,
                ref m_abyDataBuf, 
                ref i32DataBufLen, 
                ref m_abyOverLappedBuf))
            {
                outputStream.Write(m_abyDataBuf, 0, i32DataBufLen);

                // The end-of-data marker is a byte with its high nibble set, followed by 'A',
                // found at offset 0 or offset 1.
                bool bEndOfData  = ((m_abyDataBuf[0] & 0xF0) == 0xF0) && (m_abyDataBuf[1] == 'A');
                bEndOfData      |= ((m_abyDataBuf[1] & 0xF0) == 0xF0) && (m_abyDataBuf[2] == 'A');

                return bEndOfData;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Aborts the current USB transaction
        /// </summary>
        public void CancelTransfer()
        {
            // Abort cancels the endpoint's pending transfers; the overlapped state is not reset
            // here.
            m_cyUsbEndPoint.Abort();
        }

        #endregion
    }

    #endregion
}

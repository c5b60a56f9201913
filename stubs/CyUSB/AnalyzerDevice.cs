// Stand-in for the analyzer device, written for this project (it is no part of CyUSB). It plays a
// raw capture file (temp.usb format) back as its capture: command endpoint 0x01 takes the opcodes
// of CommandType (byte 0 opcode, byte 1 argument), GetStatus is answered on 0x81 with the
// StatusCode in byte 1 (0 recording, 1 stopped), and bulk-in endpoint 0x82 delivers the capture.
using System;
using System.Collections.Generic;
using System.IO;

namespace CyUSB
{
    internal class AnalyzerDevice
    {
        public const byte CommandOutAddress = 0x01;
        public const byte StatusInAddress = 0x81;
        public const byte DataInAddress = 0x82;

        /// <summary>
        /// The largest transfer the data endpoint delivers.
        /// </summary>
        public const int MaxTransferLength = 16384;

        private const byte LoadFpga = 0;
        private const byte StopRecording = 1;
        private const byte GetStatus = 2;
        private const byte PauseResumeRecording = 3;
        private const byte DisablePulldownsBeforeChirp = 4;

        private const byte StatusRecording = 0;
        private const byte StatusStopped = 1;

        // Stream-marker Event words of one 16-bit word: type Event (1) in bits 14-15, no extra
        // words (bits 12-13), a delta of 1 tick in bits 8-11 and the event code in the low byte.
        // The stopped word is stored as bytes 0xF1 'A', the end-of-data mark AsyncUsbIo looks for.
        private const ushort PausedWord = 0x4100 | 208;
        private const ushort ResumedWord = 0x4100 | 209;
        private const ushort StoppedWord = 0x4100 | 241;

        /// <summary>
        /// A transfer queued on the data endpoint; Data is set once it has completed.
        /// </summary>
        private class DataTransfer
        {
            public IntPtr hEvent;
            public int MaxLength;
            public byte[] Data;
        }

        private readonly object m_lock = new object();
        private readonly string m_strCaptureFile;
        private FileStream m_captureFile;
        private long m_lFilePosition;
        private long m_lFileEnd = long.MaxValue;
        private bool m_bPaused;
        private bool m_bStopped;
        private bool m_bEndDelivered;
        private readonly List<ushort> m_markers = new List<ushort>();
        private readonly List<DataTransfer> m_transfers = new List<DataTransfer>();
        private byte[] m_abyStatusReply;

        public AnalyzerDevice(string strCaptureFile)
        {
            m_strCaptureFile = strCaptureFile;
        }

        public void ExecuteCommand(byte byOpcode, byte byArgument)
        {
            lock (m_lock)
            {
                switch (byOpcode)
                {
                    case StopRecording:
                        if (!m_bStopped)
                        {
                            m_bStopped = true;
                            m_markers.Clear();
                            CompleteTransfers();
                        }
                        break;
                    case GetStatus:
                        m_abyStatusReply = new byte[64];
                        m_abyStatusReply[0] = GetStatus;
                        m_abyStatusReply[1] = m_bStopped ? StatusStopped : StatusRecording;
                        break;
                    case PauseResumeRecording:
                        bool bPause = byArgument != 0;
                        if (!m_bStopped && bPause != m_bPaused)
                        {
                            m_bPaused = bPause;
                            m_markers.Add(bPause ? PausedWord : ResumedWord);
                            CompleteTransfers();
                        }
                        break;
                    case LoadFpga:
                    case DisablePulldownsBeforeChirp:
                    default:
                        // Nothing to do for a recorded capture.
                        break;
                }
            }
        }

        /// <summary>
        /// The reply to the last GetStatus, once; null when none is waiting.
        /// </summary>
        public byte[] TakeStatusReply()
        {
            lock (m_lock)
            {
                byte[] abyReply = m_abyStatusReply;
                m_abyStatusReply = null;
                return abyReply;
            }
        }

        /// <summary>
        /// The data ready now, or null when there is none.
        /// </summary>
        public byte[] TakeData(int i32MaxLength)
        {
            lock (m_lock)
            {
                byte[] abyData = HasData() ? NextChunk(i32MaxLength) : null;
                return (abyData != null && abyData.Length > 0) ? abyData : null;
            }
        }

        public void BeginDataTransfer(IntPtr hEvent, int i32MaxLength)
        {
            lock (m_lock)
            {
                // A new transfer on an overlapped block abandons any earlier one on it.
                m_transfers.RemoveAll(t => t.hEvent == hEvent);
                PInvoke.GetEvent(hEvent).Reset();
                m_transfers.Add(new DataTransfer { hEvent = hEvent, MaxLength = i32MaxLength });
                CompleteTransfers();
            }
        }

        /// <summary>
        /// Takes the data of a completed transfer; null when it is still pending or unknown.
        /// </summary>
        public byte[] FinishDataTransfer(IntPtr hEvent)
        {
            lock (m_lock)
            {
                DataTransfer transfer = m_transfers.Find(t => t.hEvent == hEvent);
                if (transfer == null || transfer.Data == null)
                {
                    return null;
                }
                m_transfers.Remove(transfer);
                return transfer.Data;
            }
        }

        /// <summary>
        /// Drops every queued transfer, with any data it held, and wakes its waiter.
        /// </summary>
        public void AbortDataTransfers()
        {
            lock (m_lock)
            {
                foreach (DataTransfer transfer in m_transfers)
                {
                    PInvoke.GetEvent(transfer.hEvent).Set();
                }
                m_transfers.Clear();
            }
        }

        /// <summary>
        /// Gives data to the queued transfers in order while there is some, and signals them.
        /// </summary>
        private void CompleteTransfers()
        {
            foreach (DataTransfer transfer in m_transfers)
            {
                if (transfer.Data != null)
                {
                    continue;
                }
                if (!HasData())
                {
                    return;
                }
                byte[] abyData = NextChunk(transfer.MaxLength);
                if (abyData.Length == 0)
                {
                    return; // the file turned out to end here
                }
                transfer.Data = abyData;
                PInvoke.GetEvent(transfer.hEvent).Set();
            }
        }

        private bool HasData()
        {
            if (m_markers.Count > 0)
            {
                return true;
            }
            if (m_bStopped)
            {
                return !m_bEndDelivered;
            }
            return !m_bPaused && m_lFilePosition < Math.Min(m_lFileEnd, CaptureFile.Length);
        }

        /// <summary>
        /// The next transfer: after a stop only the stopped word, else the stream markers waiting
        /// and, unless paused, whole messages from the file.
        /// </summary>
        private byte[] NextChunk(int i32MaxLength)
        {
            MemoryStream chunk = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(chunk);
            if (m_bStopped)
            {
                writer.Write(StoppedWord);
                m_bEndDelivered = true;
                if (m_captureFile != null)
                {
                    m_captureFile.Dispose();
                    m_captureFile = null;
                }
                return chunk.ToArray();
            }
            foreach (ushort ui16Marker in m_markers)
            {
                writer.Write(ui16Marker);
            }
            m_markers.Clear();
            if (!m_bPaused)
            {
                int i32Room = Math.Min(i32MaxLength, MaxTransferLength) - (int)chunk.Length;
                writer.Write(ReadMessages(i32Room));
            }
            return chunk.ToArray();
        }

        /// <summary>
        /// Reads whole messages from the file, at most i32Room bytes, so that a stream marker never
        /// lands inside a message. An Event of code 0xF0-0xFF (the end of a saved capture) ends the
        /// file's data: the device writes its own when it is stopped.
        /// </summary>
        private byte[] ReadMessages(int i32Room)
        {
            long lEnd = Math.Min(m_lFileEnd, CaptureFile.Length);
            byte[] abyData = new byte[(int)Math.Max(0, Math.Min(i32Room, lEnd - m_lFilePosition))];
            CaptureFile.Position = m_lFilePosition;
            int i32Read = 0;
            int n;
            while (i32Read < abyData.Length && (n = CaptureFile.Read(abyData, i32Read, abyData.Length - i32Read)) > 0)
            {
                i32Read += n;
            }

            int i32Used = 0;
            bool bEndFound = false;
            while (i32Used + 2 <= i32Read)
            {
                int i32Length = MessageLength(abyData, i32Used, i32Read);
                if (i32Length == 0)
                {
                    m_lFileEnd = m_lFilePosition + i32Used;
                    bEndFound = true;
                    break;
                }
                if (i32Used + i32Length > i32Read)
                {
                    break;
                }
                i32Used += i32Length;
            }
            if (i32Used == 0 && !bEndFound && m_lFilePosition + i32Read == lEnd)
            {
                // A cut-off last message goes out as it is.
                i32Used = i32Read;
            }
            m_lFilePosition += i32Used;
            Array.Resize(ref abyData, i32Used);
            return abyData;
        }

        /// <summary>
        /// The length in bytes of the message at i32Offset (as UsbStreamReader decodes it), or 0
        /// for an end-of-stream Event.
        /// </summary>
        private static int MessageLength(byte[] aby, int i32Offset, int i32Count)
        {
            int a = Word(aby, i32Offset, i32Count);
            if (a == 0x3FFF)
            {
                return 4; // timestamp rollover, 0x3FFF 0xFFFF
            }
            int i32Extra = (a >> 12) & 0x3;
            int i32Length = (i32Extra == 0) ? 2 : (i32Extra == 3) ? 6 : 4;
            if ((a >> 14) == 1 && i32Offset + i32Length <= i32Count)
            {
                int b = Word(aby, i32Offset + 2, i32Count);
                int c = Word(aby, i32Offset + 4, i32Count);
                int i32Code = (i32Extra == 0) ? (a & 0xFF) : (i32Extra == 1) ? (b >> 8) : (i32Extra == 2) ? (b & 0xFF) : (c >> 8);
                if ((i32Code & 0xF0) == 0xF0)
                {
                    return 0;
                }
            }
            return i32Length;
        }

        /// <summary>
        /// The little-endian word at i32Offset, or -1 past the end of the data read.
        /// </summary>
        private static int Word(byte[] aby, int i32Offset, int i32Count)
        {
            return (i32Offset + 2 <= i32Count) ? (aby[i32Offset] | (aby[i32Offset + 1] << 8)) : -1;
        }

        private FileStream CaptureFile
        {
            get
            {
                if (m_captureFile == null)
                {
                    m_captureFile = new FileStream(m_strCaptureFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                }
                return m_captureFile;
            }
        }
    }
}

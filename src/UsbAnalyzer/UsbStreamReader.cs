/*
 * Decodes the analyzer's packed capture stream of little-endian 16-bit words into messages with
 * absolute timestamps. A record starts with word A: bits 14-15 give the payload type, bits 12-13
 * the number of extra words (0-3), and the timestamp delta and data byte are spread over A and the
 * extra words. Each delta is added to a running total. The pair 0x3FFF, 0xFFFF advances time by
 * 0xFFFFFFF and yields no message. GetMessage returns one message per call from an instance;
 * WriteRelMessagesToAbsMessages converts a whole stream into 10-byte records until told to abort.
 */
using System;
using System.IO;
using System.Threading;

namespace BRIVIREN.UsbAnalyzer {
    public class UsbStreamReader {
        private BinaryReader        m_binaryReader;
        /// <summary>
        /// Running total across GetMessage calls; starts at 0 for each reader.
        /// </summary>
        private Int64               m_i64AbsoluteTimeStampTicks;

        public UsbStreamReader(Stream usbStream) {
            m_binaryReader = new BinaryReader(usbStream);
        }

        /// <summary>
        /// Reads straight from the BinaryReader, so it does not wait for data; at end of stream
        /// BinaryReader throws EndOfStreamException.
        /// </summary>
        public AnalyzerMessage GetMessage() {
            for ( ; ; ) {
                ushort ui16A;
                ushort ui16B;
                ushort ui16C;

                ui16A = m_binaryReader.ReadUInt16();
                int i32DeltaWords = (ui16A >> 12) & 0x3;
                PayLoadType payLoadType = (PayLoadType)(ui16A >> 14);

                // The rollover word 0x3FFF (a LoneTimestamp) and its 0xFFFF partner advance time
                // and yield no message.
                if (ui16A == 0x3FFF) {
                    ui16B = m_binaryReader.ReadUInt16();

                    // Rollover semaphore
                    Utilities.ProtocolCheck(ui16A == 0x3FFF);
                    Utilities.ProtocolCheck(ui16B == 0xFFFF);

                    const int i32MaxDelta = 0xfffffff;   // 28 bits
                    m_i64AbsoluteTimeStampTicks += i32MaxDelta;
                    continue;
                }

                // The rollover word must be tested first, because 0x3FFF has bits 12-13 set and
                // would otherwise be decoded as case 3. Every value 0-3 has a case, so the loop
                // repeats only after a rollover.
                switch (i32DeltaWords) {
                    case 0: {
                        int iDelta;
                        byte byData;
                        // 4-bit delta from A bits 8-11; data is A's low byte. A = 0x85AB gives
                        // type 2, delta 5 and data 0xAB.
                        iDelta = (ui16A >> 8) & 0xF;
                        byData = (byte)(ui16A & 0xFF);
                        m_i64AbsoluteTimeStampTicks += iDelta;
                        return new AnalyzerMessage(m_i64AbsoluteTimeStampTicks, payLoadType, byData);
                    }

                    case 1: {
                        int iDelta;
                        byte byData;
                        ui16B = m_binaryReader.ReadUInt16();

                        // 12-bit delta: A's low byte gives bits 4-11 and A bits 8-11 give bits
                        // 0-3. A = 0x1234 gives delta 0x342. The data is B's high byte.
                        iDelta = ((ui16A & 0xFF) << 4) | ((ui16A >> 8) & 0xF);
                        byData = (byte)(ui16B >> 8);
                        m_i64AbsoluteTimeStampTicks += iDelta;
                        return new AnalyzerMessage(m_i64AbsoluteTimeStampTicks, payLoadType, byData);
                    }

                    case 2: {
                        int iDelta;
                        byte byData;
                        ui16B = m_binaryReader.ReadUInt16();

                        // 20-bit delta, with B's high byte as bits 12-19. A = 0x2A10 and B =
                        // 0x05C3 give 0x5000 | 0x100 | 0xA = 0x510A, with data 0xC3.
                        iDelta = ((ui16B >> 8) << 12) | ((ui16A & 0xFF) << 4) | ((ui16A >> 8) & 0xF);
                        byData = (byte) (ui16B & 0xFF) ;
                        m_i64AbsoluteTimeStampTicks += iDelta;
                        return new AnalyzerMessage(m_i64AbsoluteTimeStampTicks, payLoadType, byData);
                    }

                    case 3: {
                        int iDelta;
                        byte byData;
                        ui16B = m_binaryReader.ReadUInt16();
                        ui16C = m_binaryReader.ReadUInt16();

                        // 28-bit delta, with B's low byte as bits 20-27; its largest value,
                        // 0xFFFFFFF, equals the rollover step. The data is C's high byte.
                        iDelta = ((ui16B & 0xFF) << 20) | ((ui16B >> 8) << 12) | ((ui16A & 0xFF) << 4) | ((ui16A >> 8) & 0xF);
                        byData = (byte) (ui16C >> 8) ;
                        m_i64AbsoluteTimeStampTicks += iDelta;
                        return new AnalyzerMessage(m_i64AbsoluteTimeStampTicks, payLoadType, byData);
                    }
                }
            }
        }

        /// <summary>
        /// Polls every 100 ms until two bytes lie past the position. It leaves only when data
        /// arrives or the stream throws; UsbToAtmFileCreator.Stop closes the input to end the wait.
        /// </summary>
        private static ushort ReadUInt16(BinaryReader binaryReader) {
            long lExpectedRemainingLength = sizeof(ushort);
            long  lCurrentRemainingLength = binaryReader.BaseStream.Length - binaryReader.BaseStream.Position;
            while (lCurrentRemainingLength < lExpectedRemainingLength) {
                Thread.Sleep(100);
                lCurrentRemainingLength = binaryReader.BaseStream.Length - binaryReader.BaseStream.Position;
            }
            return binaryReader.ReadUInt16();
        }

        /// <summary>
        /// Same decoding as GetMessage, but the running timestamp is local and starts at 0. Each
        /// message becomes an 8-byte timestamp, a type byte and a data byte, the layout
        /// AnalyzerMessage.CreateFromStream reads. bAbort is passed by reference so a flag set on
        /// another thread is seen, but only between records. Returns the number of records written.
        /// </summary>
        public static int WriteRelMessagesToAbsMessages(Stream inputUsbStream, Stream outputMsgStream, ref bool bAbort) {
            BinaryReader binaryReader = new BinaryReader(inputUsbStream);
            BinaryWriter binaryWriter = new BinaryWriter(outputMsgStream);
            long lAbsoluteTimeStamp = 0;
            int iNumMessagesWritten = 0;

            while (bAbort == false) {
                // Records reach the file whenever the input has been used up, so a reader
                // following the file never waits for a record held in the writer's buffer.
                if (inputUsbStream.Length - inputUsbStream.Position < sizeof(ushort)) {
                    binaryWriter.Flush();
                }
                ushort ui16A = ReadUInt16(binaryReader);
                int i32DeltaWords = (ui16A >> 12) & 0x3;
                PayLoadType payLoadType = (PayLoadType)(ui16A >> 14);
                byte byData = 0;

                // Rollover pairs are not counted in the returned total.
                if (ui16A == 0x3FFF) {
                    ushort ui16B = ReadUInt16(binaryReader);

                    // Rollover semaphore
                    Utilities.ProtocolCheck(ui16A == 0x3FFF);
                    Utilities.ProtocolCheck(ui16B == 0xFFFF);

                    const int i32MaxDelta = 0xfffffff;   // 28 bits
                    lAbsoluteTimeStamp += i32MaxDelta;
                    continue;
                }

                switch (i32DeltaWords) {
                    case 0: {
                        int iDelta;

                        iDelta = (ui16A >> 8) & 0xF;
                        byData = (byte)(ui16A & 0xFF);
                        lAbsoluteTimeStamp += iDelta;

                        binaryWriter.Write(lAbsoluteTimeStamp);
                        binaryWriter.Write((byte)payLoadType);
                        binaryWriter.Write(byData);
                        ++iNumMessagesWritten; 
                        continue;
                    }

                    case 1: {
                        int iDelta;
                        ushort ui16B = ReadUInt16(binaryReader);

                        iDelta = ((ui16A & 0xFF) << 4) | ((ui16A >> 8) & 0xF);
                        byData = (byte)(ui16B >> 8);
                        lAbsoluteTimeStamp += iDelta;

                        binaryWriter.Write(lAbsoluteTimeStamp);
                        binaryWriter.Write((byte)payLoadType);
                        binaryWriter.Write(byData);
                        ++iNumMessagesWritten; 
                        continue;
                    }

                    case 2: {
                        int iDelta;
                        ushort ui16B = ReadUInt16(binaryReader);

                        iDelta = ((ui16B >> 8) << 12) | ((ui16A & 0xFF) << 4) | ((ui16A >> 8) & 0xF);
                        byData = (byte)(ui16B & 0xFF);
                        lAbsoluteTimeStamp += iDelta;

                        binaryWriter.Write(lAbsoluteTimeStamp);
                        binaryWriter.Write((byte)payLoadType);
                        binaryWriter.Write(byData);
                        ++iNumMessagesWritten; 
                        continue;
                    }

                    case 3: {
                        int iDelta;
                        ushort ui16B = ReadUInt16(binaryReader);
                        ushort ui16C = ReadUInt16(binaryReader);

                        iDelta = ((ui16B & 0xFF) << 20) | ((ui16B >> 8) << 12) | ((ui16A & 0xFF) << 4) | ((ui16A >> 8) & 0xF);
                        byData = (byte)(ui16C >> 8);
                        lAbsoluteTimeStamp += iDelta;

                        binaryWriter.Write(lAbsoluteTimeStamp);
                        binaryWriter.Write((byte)payLoadType);
                        binaryWriter.Write(byData);
                        ++iNumMessagesWritten; 
                        continue;
                    }
                }
            }

            // Reached only through bAbort; an exception leaves this method without this flush.
            binaryWriter.Flush();
            return iNumMessagesWritten;
        }
    }
}

/*
 * Holds one captured analyzer message: an absolute timestamp in ticks, a payload type and one data
 * byte. The predicates classify a message from its payload type and bits of its byte. For example,
 * bit 4 of an RxCmd byte separates IsSop from IsEndOfPacket. WriteStream and CreateFromStream
 * share a 10-byte little-endian record (8-byte timestamp, type byte, data byte), the same layout
 * UsbStreamReader writes and MessageViewRootNode indexes by. WriteCsv gives a one-line text form
 * of the same three values.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace BRIVIREN.UsbAnalyzer {
    public class AnalyzerMessage {
        /// <summary>
        /// Sum of every stream delta since capture start, as accumulated by UsbStreamReader.
        /// </summary>
        public Int64        i64AbsoluteTimeStampTicks;
        public PayLoadType  payLoadType;
        public Byte         byData;

        /// <summary>
        /// Used by CreateFromStream, which assigns the fields after reading them.
        /// </summary>
        public AnalyzerMessage() {
        }

        public AnalyzerMessage(Int64 i64AbsoluteTimeStampTicks, PayLoadType payLoadType, Byte byData) {
            this.i64AbsoluteTimeStampTicks = i64AbsoluteTimeStampTicks;
            this.payLoadType = payLoadType;
            this.byData = byData;
        }

        /// <summary>
        /// True for an Event whose high nibble is all ones: 0xF3 matches, 0xE3 does not.
        /// </summary>
        public bool IsEndOfStreamMarker() {
            return(( payLoadType == PayLoadType.Event) 
                && ( (byData & 0xF0) == 0xF0 ));
        }

        /// <summary>
        /// RxCmd with bit 4 clear. IsSop and IsRxActive test the same bit set, so exactly one side
        /// holds for any RxCmd message.
        /// </summary>
        public bool IsEndOfPacket() {
            return ((payLoadType == PayLoadType.RxCmd)
                && ((byData & 0x10) == 0x00));
        }

        public bool IsSop {
            get {
                return ((payLoadType == PayLoadType.RxCmd)
                        && ((byData & 0x10) == 0x10));
            }
        }

        /// <summary>
        /// Matches 0x0C exactly, whereas IsReset also accepts 0x0D and 0x0E.
        /// </summary>
        public bool IsSe0 {
            get {
                return ((payLoadType == PayLoadType.RxCmd)
                        && (byData == 0xc));
            }
        }

        /// <summary>
        /// A Data message whose whole byte equals one of the listed PacketIdentifier values; no
        /// bits are masked before comparing.
        /// </summary>
        public bool IsPid {
            get {
                return ( (payLoadType == PayLoadType.Data)
                    && (byData == (byte)PacketIdentifier.OUT
                     || byData == (byte)PacketIdentifier.IN
                     || byData == (byte)PacketIdentifier.SOF
                     || byData == (byte)PacketIdentifier.SETUP
                     || byData == (byte)PacketIdentifier.SPLIT
                     || byData == (byte)PacketIdentifier.PING
                     || byData == (byte)PacketIdentifier.PRE_or_ERR 
                     || byData == (byte)PacketIdentifier.DATA0
                     || byData == (byte)PacketIdentifier.DATA1
                     || byData == (byte)PacketIdentifier.DATA2
                     || byData == (byte)PacketIdentifier.MDATA
                     || byData == (byte)PacketIdentifier.ACK
                     || byData == (byte)PacketIdentifier.NAK
                     || byData == (byte)PacketIdentifier.STALL
                     || byData == (byte)PacketIdentifier.NYET) );
            }
        }

        public bool IsSofPid {
            get {
                return ( (payLoadType == PayLoadType.Data)
                    && (byData == (byte)PacketIdentifier.SOF) );
            }
        }

        public bool IsData {
            get {
                return (payLoadType == PayLoadType.Data);
            }
        }

        /// <summary>
        /// Three quoted fields: the timestamp as 16 hex digits, the type as a decimal number, and
        /// the data as 2 hex digits. Timestamp 0x1F, type 1 and data 0x0A give
        /// "000000000000001F","1","0A".
        /// </summary>
        public void WriteCsv(StreamWriter streamWriter) {
            string strOut =
                string.Format(
                "\"{0:X16}\",\"{1}\",\"{2:X2}\"",
                i64AbsoluteTimeStampTicks,
                (byte) payLoadType,
                byData);
            streamWriter.WriteLine(strOut);
        }

        /// <summary>
        /// Writes the 10-byte record that CreateFromStream reads.
        /// </summary>
        public void WriteStream(BinaryWriter binaryWriter) {
            binaryWriter.Write(i64AbsoluteTimeStampTicks);
            binaryWriter.Write((byte) payLoadType);
            binaryWriter.Write(byData);
        }

        /// <summary>
        /// Polls every 100 ms until a whole record lies past the current position, so a reader can
        /// follow a file that is still being written.
        /// </summary>
        public static AnalyzerMessage CreateFromStream(BinaryReader br) {
            AnalyzerMessage analyzerMessage = new AnalyzerMessage();

            // 8 + 1 + 1 = 10 bytes, the stride MessageViewRootNode uses to seek to a record.
            long lExpectedRemainingLength = sizeof(long) + sizeof(byte) + sizeof(byte);
            long lCurrentlyRemainingLength = br.BaseStream.Length - br.BaseStream.Position;
            while (lCurrentlyRemainingLength < lExpectedRemainingLength) {
                Thread.Sleep(100);
                lCurrentlyRemainingLength = br.BaseStream.Length - br.BaseStream.Position;
                // Ends the wait with EndOfStreamException once the stream reports it can no longer
                // be read.
                if (br.BaseStream.CanRead == false) {
                    throw new EndOfStreamException();
                }
            }

            // Field order must match WriteStream.
            analyzerMessage.i64AbsoluteTimeStampTicks = br.ReadInt64();
            analyzerMessage.payLoadType = (PayLoadType)br.ReadByte();
            analyzerMessage.byData = br.ReadByte();

            return analyzerMessage;
        }

        public static bool IsRxActive(AnalyzerMessage msg) {
            return ( (msg.payLoadType == PayLoadType.RxCmd)
                && ((msg.byData & 0x10) == 0x10) );
        }

        public static bool IsReset(AnalyzerMessage msg) {
            return ( (msg.payLoadType == PayLoadType.RxCmd)
                && (msg.byData == 0x0C  ||
                   msg.byData == 0x0D  ||
                   msg.byData == 0x0E    ) );
        }
    }
}

/*
 * Parses a 7-byte USB endpoint descriptor and splits its attributes byte into four 2-bit fields.
 * Bits 0-1 give the transfer type, 2-3 the synchronization type, 4-5 the usage type, and 6-7 are
 * returned as reserved.
 */
using System;
using System.IO;

namespace BRIVIREN.UsbAnalyzer {
    class Endpoint {
        public byte     m_byLength;
        public byte     m_byDescriptorType;
        public byte     m_byEndpointAddress;
        public byte     m_byAttributes;
        public ushort   m_ui16MaxPacketSize;
        public byte     m_byInterval;

        public Endpoint() {
        }

        /// <summary>
        /// Short data is handled as in Device: the exception is swallowed, so the fields read so
        /// far are set and the rest keep their previous values.
        /// </summary>
        public void InitFromDescriptorData(byte [] abyDescriptorData) {
            MemoryStream memoryStream = new MemoryStream(abyDescriptorData);
            BinaryReader binaryReader = new BinaryReader(memoryStream);
            try {
                m_byLength = binaryReader.ReadByte();
                m_byDescriptorType = binaryReader.ReadByte();
                m_byEndpointAddress = binaryReader.ReadByte();
                m_byAttributes = binaryReader.ReadByte();
                m_ui16MaxPacketSize = binaryReader.ReadUInt16();
                m_byInterval = binaryReader.ReadByte();
            } catch (Exception ) {
            }
        }

        public byte Length {
            get { return m_byLength; }
        }

        public byte DescriptorType {
            get { return m_byDescriptorType; }
        }

        public byte EndpointAddress {
            get { return m_byEndpointAddress; }
        }

        /// <summary>
        /// Attributes 0x05 gives transfer type 1, synchronization type 1 and usage type 0.
        /// </summary>
        public EndpointTransferType Attributes_TransferType {
            get { return (EndpointTransferType)(m_byAttributes & 0x3); }
        }

        public byte Attributes_SynchronizationType {
            get { return (byte)((m_byAttributes >> 2) & 0x3); }
        }

        public byte Attributes_UsageType {
            get { return (byte)((m_byAttributes >> 4) & 0x3); }
        }

        public byte Attributes_Reserved {
            get { return (byte)((m_byAttributes >> 6) & 0x3); }
        }

        public ushort MaxPacketSize {
            get { return m_ui16MaxPacketSize; }
        }

        public byte Interval {
            get { return m_byInterval; }
        }
    }
}

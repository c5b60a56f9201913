/*
 * Stores one USB device's standard device descriptor together with analyzer-side context: a speed
 * string, an interface byte, the current configuration and interface, and two Hashtables. Callers
 * fill the tables through the Configurations and Endpoints properties. InitFromDescriptorData
 * decodes the descriptor bytes into read-only properties. Copy gives a snapshot whose tables can
 * be changed without touching the source object.
 */
using System;
using System.Collections;
using System.IO;

namespace BRIVIREN.UsbAnalyzer
{
    class Device {
        private byte     m_byLength;
        private byte     m_byDescriptorType;
        private ushort   m_ui16BcdUsb;
        private byte     m_byDeviceClass;
        private byte     m_byDeviceSubClass;
        private byte     m_byDeviceProtocol;
        private byte     m_byMaxPacketSize0;
        private ushort   m_ui16IdVendor;
        private ushort   m_ui16IdProduct;
        private ushort   m_ui16BcdDevice;
        private byte     m_byIManufacturer;
        private byte     m_byIProduct;
        private byte     m_byISerialNumber;
        private byte     m_byNumConfigurations;

        private string  m_strSpeed;
        private byte    m_byInterface;

        private byte    m_byCurrentConfiguration;
        private byte    m_byCurrentInterface;
        /// <summary>
        /// Keys and values are whatever callers add. Copy gives each copy its own table that holds
        /// the same value objects.
        /// </summary>
        private Hashtable m_htConfigurations = new Hashtable();
        private Hashtable m_htEndpoints      = new Hashtable();

        /// <summary>
        /// Descriptor fields stay zero until InitFromDescriptorData runs.
        /// </summary>
        public Device(string strSpeed, byte byInterface) {
            m_strSpeed = strSpeed;
            m_byInterface = byInterface;
        }

        /// <summary>
        /// Reads the 18-byte standard device descriptor in field order, with two-byte fields
        /// little-endian as BinaryReader reads them. On short data the exception is swallowed:
        /// fields up to the end of the data are set and the rest keep their earlier values. For
        /// example, 10 bytes set every field through m_ui16IdVendor.
        /// </summary>
        public void InitFromDescriptorData(byte [] abyDescriptorData) {
            MemoryStream memoryStream = new MemoryStream(abyDescriptorData);
            BinaryReader binaryReader = new BinaryReader(memoryStream);
            try {
                m_byLength = binaryReader.ReadByte();
                m_byDescriptorType = binaryReader.ReadByte();
                m_ui16BcdUsb = binaryReader.ReadUInt16();
                m_byDeviceClass = binaryReader.ReadByte();
                m_byDeviceSubClass = binaryReader.ReadByte();
                m_byDeviceProtocol = binaryReader.ReadByte();
                m_byMaxPacketSize0 = binaryReader.ReadByte();
                m_ui16IdVendor = binaryReader.ReadUInt16();
                m_ui16IdProduct = binaryReader.ReadUInt16(); 
                m_ui16BcdDevice = binaryReader.ReadUInt16();
                m_byIManufacturer = binaryReader.ReadByte();
                m_byIProduct = binaryReader.ReadByte();
                m_byISerialNumber = binaryReader.ReadByte();
                m_byNumConfigurations = binaryReader.ReadByte();
            } catch (Exception ) {
            }
        }

        /// <summary>
        /// MemberwiseClone copies every value field. The two tables are rebuilt so that adding or
        /// removing entries on either object leaves the other alone, but the entry values are
        /// shared. Speed must be non-null here, since string.Copy throws ArgumentNullException on
        /// null.
        /// </summary>
        public Device Copy() {
            Device newDevice = (Device) MemberwiseClone();
            newDevice.m_htConfigurations = new Hashtable();
            foreach (DictionaryEntry dictionaryEntry in m_htConfigurations) {
                newDevice.m_htConfigurations.Add(dictionaryEntry.Key, dictionaryEntry.Value);
            }
            newDevice.m_htEndpoints = new Hashtable();
            foreach (DictionaryEntry dictionaryEntry in m_htEndpoints) {
                newDevice.m_htEndpoints.Add(dictionaryEntry.Key, dictionaryEntry.Value);
            }
            newDevice.m_strSpeed = string.Copy(m_strSpeed);
            return newDevice;
        }

        public Hashtable Configurations {
            get { return m_htConfigurations; }
        }

        public byte CurrentConfiguration {
            get { return m_byCurrentConfiguration; }
            set { m_byCurrentConfiguration = value; }
        }

        public byte CurrentInterface {
            get { return m_byCurrentInterface; }
            set { m_byCurrentInterface = value; }
        }

        public Hashtable Endpoints {
            get { return m_htEndpoints; }
        }

        public string Speed {
            get { return m_strSpeed; }
            set { m_strSpeed = value; }
        }

        public byte Interface {
            get { return m_byInterface; }
            set { m_byInterface = value; }
        }

        public byte Length {
            get { return m_byLength; }
        }

        public byte DescriptorType {
            get { return m_byDescriptorType; }
        }

        public ushort BcdUsb {
            get { return m_ui16BcdUsb; }
        }

        public byte DeviceClass {
            get { return m_byDeviceClass; }
        }

        public byte DeviceSubClass {
            get { return m_byDeviceSubClass; }
        }

        public byte DeviceProtocol {
            get { return m_byDeviceProtocol; }
        }

        public byte MaxPacketSize0 {
            get { return m_byMaxPacketSize0; }
        }

        public ushort IdVendor {
            get { return m_ui16IdVendor; }
        }

        public ushort IdProduct {
            get { return m_ui16IdProduct; }
        }

        public ushort BcdDevice {
            get { return m_ui16BcdDevice; }
        }

        public byte IManufacturer {
            get { return m_byIManufacturer; }
        }

        public byte IProduct {
            get { return m_byIProduct; }
        }

        public byte ISerialNumber {
            get { return m_byISerialNumber; }
        }

        public byte NumConfigurations {
            get { return m_byNumConfigurations; }
        }
    }
}

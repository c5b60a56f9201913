/*
 * Holds one configuration descriptor decoded from raw bytes, together with a table of its
 * interfaces and a current-interface key that other code fills and reads. InitFromDescriptorData
 * reads the fixed fields in order with BinaryReader, which reads the 16-bit total length
 * little-endian. A buffer that ends early stops the reading silently, and the unread fields keep
 * the values they had. The Attributes_ properties each mask part of the attributes byte.
 */
namespace BRIVIREN.UsbAnalyzer {
	using System.IO;
	using System.Collections;

	internal class Configuration {
		public byte  m_byLength;
		public byte  m_byDescriptorType;
		public ushort m_ui16TotalLength;
		public byte  m_byNumInterfaces;
		public byte  m_byConfigurationValue;
		public byte  m_byConfiguration;
		public byte  m_byAttributes;
		public byte  m_byMaxPower;

		private Hashtable m_htInterfaces = new Hashtable();
		private string m_strCurrentInterface = "0_0";

		public Configuration() {
		}

		public void InitFromDescriptorData(byte[] abyDescriptorData) {
			MemoryStream msDescriptor = new MemoryStream(abyDescriptorData);
			BinaryReader brDescriptor = new BinaryReader(msDescriptor);

			try {
				m_byLength = brDescriptor.ReadByte();
				m_byDescriptorType = brDescriptor.ReadByte();
				m_ui16TotalLength = brDescriptor.ReadUInt16();
				m_byNumInterfaces = brDescriptor.ReadByte();
				m_byConfigurationValue = brDescriptor.ReadByte();
				m_byConfiguration = brDescriptor.ReadByte();
				m_byAttributes = brDescriptor.ReadByte();
				m_byMaxPower = brDescriptor.ReadByte();
			} catch(System.Exception) {
			}
		}

		public Hashtable Interfaces {
			get { return m_htInterfaces; }
		}

		public string CurrentInterface {
			get { return m_strCurrentInterface; }
			set { m_strCurrentInterface = value; }
		}

		public byte Length {
			get { return m_byLength; }
		}
		public byte DescriptorType {
			get { return m_byDescriptorType; }
		}
		public ushort TotalLength {
			get { return m_ui16TotalLength; }
		}
		public byte NumInterfaces {
			get { return m_byNumInterfaces; }
		}
		public byte ConfigurationValue {
			get { return m_byConfigurationValue; }
		}
		public byte iConfiguration {
			get { return m_byConfiguration; }
		}
		public byte Attributes_Reserved {
			// 0x9F keeps every bit except 0x40 and 0x20, the two bits that have their own
			// properties; for example, 0xE0 gives 0x80.
			get { return (byte)(m_byAttributes & 0x9F); }
		}
		public byte Attributes_SelfPowered {
			// The result is 0x40 or 0, not 1 or 0, so callers should compare it with zero.
			get { return (byte)(m_byAttributes & 0x40); }
		}
		public byte Attributes_RemoteWakeup {
			get { return (byte)(m_byAttributes & 0x20); }
		}
		public byte MaxPower {
			get { return m_byMaxPower; }
		}
	}
}

/*
 * Decodes a device descriptor from raw bytes and shows each field in three forms: an interpreted
 * _Value, a _Decimal and a _Hex string. The constructor reads the fields in their fixed order and
 * counts how many it read before the buffer ran out. The count lets callers tell a full parse from
 * a partial one. Most _Value properties defer to the decimal or hex form. IdVendor_Value looks the
 * vendor up in a text file given at construction and falls back to hex when no line matches.
 */
namespace BRIVIREN.UsbAnalyzer {
	using System.IO;
	using System.Collections;

	internal class DeviceDescriptor {
		private byte  m_byLength;
		private byte  m_byDescriptorType;
		private ushort m_ui16BcdUsb;
		private byte  m_byDeviceClass;
		private byte  m_byDeviceSubClass;
		private byte  m_byDeviceProtocol;
		private byte  m_byMaxPacketSize0;
		private ushort m_ui16IdVendor;
		private ushort m_ui16IdProduct;
		private ushort m_ui16BcdDevice;
		private byte  m_byIManufacturer;
		private byte  m_byIProduct;
		private byte  m_byISerialNumber;
		private byte  m_byNumConfigurations;

		private string m_strVendorIdFile;

		/// <summary>
		/// Ranges from 0 to 14; it equals 14 only when every field was read.
		/// </summary>
		private int m_iSuccessfullyInitializedFields;

		public DeviceDescriptor(byte[] abyDescriptorData, string strVendorIdFile) {
			MemoryStream msDescriptor = new MemoryStream(abyDescriptorData);
			BinaryReader brDescriptor = new BinaryReader(msDescriptor);

			m_strVendorIdFile = strVendorIdFile;
			m_iSuccessfullyInitializedFields = 0;
			// BinaryReader reads the 16-bit fields little-endian. For example, an 8-byte buffer
			// fills the seven fields up to MaxPacketSize0, then the ReadUInt16 for the vendor ID
			// throws, the exception is swallowed, and the count stays at 7.
			try {
				m_byLength = brDescriptor.ReadByte();
				m_iSuccessfullyInitializedFields++;
				m_byDescriptorType = brDescriptor.ReadByte();
				m_iSuccessfullyInitializedFields++;
				m_ui16BcdUsb = brDescriptor.ReadUInt16();
				m_iSuccessfullyInitializedFields++;
				m_byDeviceClass = brDescriptor.ReadByte();
				m_iSuccessfullyInitializedFields++;
				m_byDeviceSubClass = brDescriptor.ReadByte();
				m_iSuccessfullyInitializedFields++;
				m_byDeviceProtocol = brDescriptor.ReadByte();
				m_iSuccessfullyInitializedFields++;
				m_byMaxPacketSize0 = brDescriptor.ReadByte();
				m_iSuccessfullyInitializedFields++;
				m_ui16IdVendor = brDescriptor.ReadUInt16();
				m_iSuccessfullyInitializedFields++;
				m_ui16IdProduct = brDescriptor.ReadUInt16();
				m_iSuccessfullyInitializedFields++;
				m_ui16BcdDevice = brDescriptor.ReadUInt16();
				m_iSuccessfullyInitializedFields++;
				m_byIManufacturer = brDescriptor.ReadByte();
				m_iSuccessfullyInitializedFields++;
				m_byIProduct = brDescriptor.ReadByte();
				m_iSuccessfullyInitializedFields++;
				m_byISerialNumber = brDescriptor.ReadByte();
				m_iSuccessfullyInitializedFields++;
				m_byNumConfigurations = brDescriptor.ReadByte();
				m_iSuccessfullyInitializedFields++;
			} catch(System.Exception) {
			}
		}

		public int NumberOfInitializedFields {
			get { return m_iSuccessfullyInitializedFields; }
		}

		public string Length_Value {
			// 0x12 is 18, the byte length of a device descriptor; any other stored length is
			// reported as invalid.
			get { return (m_byLength == 0x12) ? "Valid" : "Invalid"; }
		}
		public string DescriptorType_Value {
			// Returns this fixed text whatever type byte was read.
			get { return "DEVICE"; }
		}
		public string BcdUsb_Value {
			get {
				// The high byte is printed in decimal and each low nibble as one digit; for
				// example, 0x0200 gives "2.0.0" and 0x0110 gives "1.1.0".
				return string.Format("{0}.{1}.{2}", (m_ui16BcdUsb >> 8) & 0xFF, (m_ui16BcdUsb >> 4) & 0xF, (m_ui16BcdUsb & 0xF));
			}
		}
		public string DeviceClass_Value {
			get {
				// Class 0 leaves the class to each interface; a standard class is shown as its number.
				return (m_byDeviceClass == 255) ? "Vendor-specific device class." : (m_byDeviceClass == 0) ? "Device Class defined at interface level" : DeviceClass_Decimal;
			}
		}
		public string DeviceSubClass_Value {
			get { return DeviceSubClass_Decimal; }
		}
		public string DeviceProtocol_Value {
			get {
				// Only 255 gets a name; every other protocol is shown as its decimal number.
				return (m_byDeviceProtocol == 255) ? "Vendor-specific" : DeviceProtocol_Decimal;
			}
		}
		public string MaxPacketSize0_Value {
			get { return MaxPacketSize0_Decimal; }
		}
		public string IdVendor_Value {
			get {
				// The file is reopened and scanned from the start on each call. Each line is read
				// as "id|name" up to a line feed, and the first line whose id text matches is
				// returned. If the file cannot be opened, the getter throws.
				FileStream fs = new FileStream(m_strVendorIdFile, FileMode.Open, FileAccess.Read);
				// Plain {0} formatting gives digits with no group separator, e.g. 4660 for 0x1234;
				// this is unlike IdVendor_Decimal, whose n0 format can insert one.
				string strIdVendorDec = string.Format("{0}", m_ui16IdVendor);
				while(fs.Position < fs.Length) {
					ArrayList arrayList = new ArrayList();
					// ReadByte gives -1 at the end of the file, which ends a line as well.
					int iInRead = fs.ReadByte();
					while(iInRead != '|' && iInRead != -1) {
						arrayList.Add((byte) iInRead);
						iInRead = fs.ReadByte();
					}
					System.Text.ASCIIEncoding asci = new System.Text.ASCIIEncoding();
					byte[] aby = (byte[]) arrayList.ToArray(typeof(byte));
					string strVendorId = asci.GetString(aby);

					arrayList.Clear();
					iInRead = fs.ReadByte();
					while(iInRead != 0x0a && iInRead != -1) {
						arrayList.Add((byte) iInRead);
						iInRead = fs.ReadByte();
					}
					aby = (byte[]) arrayList.ToArray(typeof(byte));
					string strVendorName = asci.GetString(aby);

					// The comparison is an exact string match, so an id written with leading zeros
					// or spaces in the file never matches.
					if (strVendorId == strIdVendorDec) {
						fs.Close();
						return strVendorName;
					}
				}	

				fs.Close();
				// This fallback is used when no line matches, including when the file is empty.
				return IdVendor_Hex;
			}
		}
		public string IdProduct_Value {
			get { return IdProduct_Hex; }
		}
		public string BcdDevice_Value {
			get {
				// The major part is two BCD digits, so it is shown in hex, e.g. 0x1000 gives "10.0.0".
				return string.Format("{0:X}.{1}.{2}", (m_ui16BcdDevice >> 8) & 0xFF, (m_ui16BcdDevice >> 4) & 0xF, (m_ui16BcdDevice & 0xF));
			}
		}
		public string IManufacturer_Value {
			get { return IManufacturer_Decimal; }
		}
		public string IProduct_Value {
			get { return IProduct_Decimal; }
		}
		public string ISerialNumber_Value {
			get { return ISerialNumber_Decimal; }
		}
		public string NumConfigurations_Value {
			get { return NumConfigurations_Decimal; }
		}

		/// <summary>
		/// Every _Decimal property uses n0, which adds the current culture's group separator; for
		/// example, 4660 becomes "4,660" under en-US.
		/// </summary>
		public string Length_Decimal {
			get { return string.Format("{0:n0}", m_byLength); }
		}
		public string DescriptorType_Decimal {
			get { return string.Format("{0:n0}", m_byDescriptorType); }
		}
		public string BcdUsb_Decimal {
			get { return string.Format("{0:n0}", m_ui16BcdUsb); }
		}
		public string DeviceClass_Decimal {
			get { return string.Format("{0:n0}", m_byDeviceClass); }
		}
		public string DeviceSubClass_Decimal {
			get { return string.Format("{0:n0}", m_byDeviceSubClass); }
		}
		public string DeviceProtocol_Decimal {
			get { return string.Format("{0:n0}", m_byDeviceProtocol); }
		}
		public string MaxPacketSize0_Decimal {
			get { return string.Format("{0:n0}", m_byMaxPacketSize0); }
		}
		public string IdVendor_Decimal {
			get { return string.Format("{0:n0}", m_ui16IdVendor); }
		}
		public string IdProduct_Decimal {
			get { return string.Format("{0:n0}", m_ui16IdProduct); }
		}
		public string BcdDevice_Decimal {
			get { return string.Format("{0:n0}", m_ui16BcdDevice); }
		}
		public string IManufacturer_Decimal {
			get { return string.Format("{0:n0}", m_byIManufacturer); }
		}
		public string IProduct_Decimal {
			get { return string.Format("{0:n0}", m_byIProduct); }
		}
		public string ISerialNumber_Decimal {
			get { return string.Format("{0:n0}", m_byISerialNumber); }
		}
		public string NumConfigurations_Decimal {
			get { return string.Format("{0:n0}", m_byNumConfigurations); }
		}

		/// <summary>
		/// X2 pads bytes to two hex digits and X4 pads ushorts to four; for example, 10 gives "0A".
		/// </summary>
		public string Length_Hex {
			get { return string.Format("{0:X2}", m_byLength); }
		}
		public string DescriptorType_Hex {
			get { return string.Format("{0:X2}", m_byDescriptorType); }
		}
		public string BcdUsb_Hex {
			get { return string.Format("{0:X4}", m_ui16BcdUsb); }
		}
		public string DeviceClass_Hex {
			get { return string.Format("{0:X2}", m_byDeviceClass); }
		}
		public string DeviceSubClass_Hex {
			get { return string.Format("{0:X2}", m_byDeviceSubClass); }
		}
		public string DeviceProtocol_Hex {
			get { return string.Format("{0:X2}", m_byDeviceProtocol); }
		}
		public string MaxPacketSize0_Hex {
			get { return string.Format("{0:X2}", m_byMaxPacketSize0); }
		}
		public string IdVendor_Hex {
			get { return string.Format("{0:X4}", m_ui16IdVendor); }
		}
		public string IdProduct_Hex {
			get { return string.Format("{0:X4}", m_ui16IdProduct); }
		}
		public string BcdDevice_Hex {
			get { return string.Format("{0:X4}", m_ui16BcdDevice); }
		}
		public string IManufacturer_Hex {
			get { return string.Format("{0:X2}", m_byIManufacturer); }
		}
		public string IProduct_Hex {
			get { return string.Format("{0:X2}", m_byIProduct); }
		}
		public string ISerialNumber_Hex {
			get { return string.Format("{0:X2}", m_byISerialNumber); }
		}
		public string NumConfigurations_Hex {
			get { return string.Format("{0:X2}", m_byNumConfigurations); }
		}
	}
}

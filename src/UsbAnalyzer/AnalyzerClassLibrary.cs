/*
 * Turns raw USB descriptor bytes into display text and holds a few small pieces of analyzer state.
 * Each descriptor class reads its fields in order from a byte array with a BinaryReader, then
 * swallows any read failure so that a short capture still produces an object. Most of these
 * classes count how many fields were actually read, so a caller can tell real values from zero
 * defaults. Most also expose each field three ways: decoded text (_Value), decimal (_Decimal) and
 * hex (_Hex). ProtocolCheck tells the user about a failed condition and then aborts by throwing,
 * and MyRichTextBox keeps its caret hidden.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace BRIVIREN.UsbAnalyzer
{
	#region Utilities

	public class Utilities
	{
		#region ProtocolCheck

		/// <summary>
		/// When bCondition is false, shows a modal error box with troubleshooting advice and then
		/// throws ProtocolException, so the caller's work stops. A true condition returns with no
		/// side effect.
		/// </summary>
		public static void ProtocolCheck(bool bCondition)
		{
			if (!bCondition)
			{
				string strMsg = "Please make sure the USB cable between the 1480A \r\nUSB Analyzer is as short as possible and that the \r\nUSB Controller card in the Analysis PC has updated \r\ndrivers. Also install latest Windows service packs.\r\n\r\nNote that the capture should be started before the \r\nDevice Under Test is connected to the 'Link Under \r\nTest' connector on the front panel of the 1480A unit.\r\n\r\nIf this problem persists, please email the temp.usb\r\nfile to support@vendor.example \r\nfor debugging.";

				// MessageBox.Show blocks until the user presses OK, so the exception below is
				// raised only after the dialog is closed.
				MessageBox.Show(strMsg, "Protocol Error Found!", MessageBoxButtons.OK, MessageBoxIcon.Error);
				
				throw new ProtocolException();
			}
		}

		#endregion
	}

	#endregion

	#region Descriptor Classes

	/// <summary>
	/// Parses the 7-byte endpoint layout: length, type, address, attributes, a 16-bit max packet
	/// size and interval. Example: bytes 07 05 81 03 40 00 0A give address 0x81, attributes 0x03,
	/// max packet size 64 (ReadUInt16 is little-endian) and interval 10.
	/// </summary>
	internal class EndpointDescriptor
	{
		public byte m_byLength;
		public byte m_byDescriptorType;
		public byte m_byEndpointAddress;
		public byte m_byAttributes;
		public ushort m_ui16MaxPacketSize;
		public byte m_byInterval;
		/// <summary>
		/// Number of fields read before the first read failure, from 0 to 6; 6 means the whole
		/// descriptor was present.
		/// </summary>
		int m_iSuccessfullyInitializedFields;

		/// <summary>
		/// A null array makes the MemoryStream constructor throw outside the try, so that error
		/// reaches the caller. A short array stops at the first EndOfStreamException, which is
		/// swallowed. Example: a 4-byte buffer gives a count of 4, and max packet size and interval
		/// stay zero.
		/// </summary>
		public EndpointDescriptor(byte[] abyDescriptorData)
		{
			MemoryStream _DescriptorMemoryStream = new MemoryStream(abyDescriptorData);
			BinaryReader _DescriptorBinaryReader = new BinaryReader(_DescriptorMemoryStream);

			m_iSuccessfullyInitializedFields = 0;

			try
			{
				m_byLength = _DescriptorBinaryReader.ReadByte();
				m_iSuccessfullyInitializedFields++;
				m_byDescriptorType = _DescriptorBinaryReader.ReadByte();
				m_iSuccessfullyInitializedFields++;
				m_byEndpointAddress = _DescriptorBinaryReader.ReadByte();
				m_iSuccessfullyInitializedFields++;
				m_byAttributes = _DescriptorBinaryReader.ReadByte();
				m_iSuccessfullyInitializedFields++;
				m_ui16MaxPacketSize = _DescriptorBinaryReader.ReadUInt16();
				m_iSuccessfullyInitializedFields++;
				m_byInterval = _DescriptorBinaryReader.ReadByte();
				m_iSuccessfullyInitializedFields++;
			}
			catch (System.Exception)
			{
			}
		}

		/// <summary>
		/// Callers should check this before trusting the values; fields past this count are default
		/// zeros, not captured data.
		/// </summary>
		public int NumberOfInitializedFields
		{
			get
			{
				return m_iSuccessfullyInitializedFields;
			}
		}

		/// <summary>
		/// Only the length byte is checked against 7, the size this class reads; type and content
		/// are not checked.
		/// </summary>
		public string Length_Value
		{
			get
			{
				if (m_byLength == 7)
				{
					return "Valid";
				}
				else
				{
					return "Invalid";
				}
			}
		}

		public string DescriptorType_Value
		{
			get
			{
				return "ENDPOINT";
			}
		}

		public string EndpointAddress_Value
		{
			get
			{
				// Bits 0-3 hold the endpoint number and bit 7 holds the direction. Example: 0x81
				// gives endpoint 1, IN.
				byte _byEndpointNumber = (byte)(m_byEndpointAddress & 0x0F);
				// Bit 7 set means IN. Bits 4-6 are dropped by the 0x0F mask above, so address 0x8F
				// still gives endpoint 15.
				string strDirection = (m_byEndpointAddress & 0x80) == 0x80 ? "IN" : "OUT";
				// Only the two low attribute bits pick the transfer type. A control endpoint
				// prints just its number, for example "0"; any other type adds the direction, for
				// example "1 IN" for address 0x81.
				if ((EndpointTransferType)(m_byAttributes & 0x03) == EndpointTransferType.Control /* Control transfers are bi-directional. */)
				{
					return string.Format("{0}", _byEndpointNumber);
				}
				else
				{
					return string.Format("{0} {1}", _byEndpointNumber, strDirection);
				}
			}
		}

		/// <summary>
		/// Maps attribute bits 0-1 through EndpointTransferType. A value that matches none of the
		/// four named cases returns an empty string.
		/// </summary>
		public string Attributes_TransferType_Value
		{
			get
			{
				switch ((EndpointTransferType)(m_byAttributes & 0x03))
				{
					case EndpointTransferType.Control:
						{
							return "Control";
						}
					case EndpointTransferType.Isochronous:
						{
							return "Isochronous";
						}
					case EndpointTransferType.Bulk:
						{
							return "Bulk";
						}
					case EndpointTransferType.Interrupt:
						{
							return "Interrupt";
						}
					default:
						{
							return "";
						}
				}
			}
		}

		/// <summary>
		/// Attribute bits 2-3. Example: attributes 0x0D give (0x0D &gt;&gt; 2) &amp; 3 = 3, so
		/// "Synchronous". The mask leaves only 0 to 3, so one of the four named cases always
		/// matches.
		/// </summary>
		public string Attributes_SynchronizationType_Value
		{
			get
			{
				switch ((m_byAttributes >> 2) & 0x03)
				{
					case 0x00:
						{
							return "No Synchronization";
						}
					case 0x01:
						{
							return "Asynchronous";
						}
					case 0x02:
						{
							return "Adaptive";
						}
					case 0x03:
						{
							return "Synchronous";
						}
					default:
						{
							return "";
						}
				}
			}
		}

		/// <summary>
		/// Attribute bits 4-5. Example: attributes 0x10 give 1, so "Feedback endpoint".
		/// </summary>
		public string Attributes_UsageType_Value
		{
			get
			{
				switch ((m_byAttributes >> 4) & 0x03)
				{
					case 0x00:
						{
							return "Data endpoint";
						}
					case 0x01:
						{
							return "Feedback endpoint";
						}
					case 0x02:
						{
							return "Implicit feedback data endpoint";
						}
					case 0x03:
						{
							return "Reserved";
						}
					default:
						{
							return "";
						}
				}
			}
		}
		
		/// <summary>
		/// Attribute bits 6-7 printed as a number from 0 to 3. Example: 0xC0 gives "3".
		/// </summary>
		public string Attributes_Reserved_Value
		{
			get
			{
				return string.Format("{0}", (m_byAttributes >> 6) & 0x03);
			}
		}

		/// <summary>
		/// Example: 64 gives "64 bytes" and 1 gives "1 byte". The full 16-bit value is printed,
		/// with no bits split out.
		/// </summary>
		public string MaxPacketSize_Value
		{
			get
			{
				return string.Format("{0} {1}", m_ui16MaxPacketSize, (m_ui16MaxPacketSize == 1) ? "byte" : "bytes");
			}
		}

		/// <summary>
		/// Same text as Interval_Decimal; the raw count is shown with no unit conversion.
		/// </summary>
		public string Interval_Value
		{
			get
			{
				return Interval_Decimal;
			}
		}

		public string Length_Decimal
		{
			get
			{
				return string.Format("{0:n0}", m_byLength);
			}
		}

		public string DescriptorType_Decimal
		{
			get
			{
				return string.Format("{0:n0}", m_byDescriptorType);
			}
		}

		public string EndpointAddress_Decimal
		{
			get
			{
				return string.Format("{0:n0}", m_byEndpointAddress);
			}
		}

		public string Attributes_TransferType_Decimal
		{
			get
			{
				return string.Format("{0}", m_byAttributes & 0x03);
			}
		}

		public string Attributes_SynchronizationType_Decimal
		{
			get
			{
				return string.Format("{0}", (m_byAttributes >> 2) & 0x03);

			}
		}

		public string Attributes_UsageType_Decimal
		{
			get
			{
				return string.Format("{0}", (m_byAttributes >> 4) & 0x03);
			}
		}

		public string Attributes_Reserved_Decimal
		{
			get
			{
				return string.Format("{0}", (m_byAttributes >> 6) & 0x03);
			}
		}

		/// <summary>
		/// The n0 format follows the current culture, so values above 999 get group separators.
		/// Example: 1024 gives "1,024" under en-US style settings.
		/// </summary>
		public string MaxPacketSize_Decimal
		{
			get
			{
				return string.Format("{0:n0}", m_ui16MaxPacketSize);
			}
		}

		public string Interval_Decimal
		{
			get
			{
				return string.Format("{0:n0}", m_byInterval);
			}
		}

		public string Length_Hex
		{
			get
			{
				return string.Format("{0:X2}", m_byLength);
			}
		}

		public string DescriptorType_Hex
		{
			get
			{
				return string.Format("{0:X2}", m_byDescriptorType);
			}
		}

		public string EndpointAddress_Hex
		{
			get
			{
				return string.Format("{0:X2}", m_byEndpointAddress);
			}
		}

		/// <summary>
		/// The attribute sub-fields range from 0 to 3, which read the same in decimal and hex, so
		/// these hex forms match the decimal ones.
		/// </summary>
		public string Attributes_TransferType_Hex
		{
			get
			{
				return string.Format("{0}", m_byAttributes & 0x03);
			}
		}

		public string Attributes_SynchronizationType_Hex
		{
			get
			{
				return string.Format("{0}", (m_byAttributes >> 2) & 0x03);
			}
		}

		public string Attributes_UsageType_Hex
		{
			get
			{
				return string.Format("{0}", (m_byAttributes >> 4) & 0x03);
			}
		}

		public string Attributes_Reserved_Hex
		{
			get
			{
				return string.Format("{0}", (m_byAttributes >> 6) & 0x03);
			}
		}

		public string MaxPacketSize_Hex
		{
			get
			{
				// Four hex digits with leading zeros. Example: 64 gives "0040".
				return string.Format("{0:X4}", m_ui16MaxPacketSize);
			}
		}

		public string Interval_Hex
		{
			get
			{
				return string.Format("{0:X2}", m_byInterval);
			}
		}
	}

	/// <summary>
	/// Parses the 3-byte layout: length, type and attributes. Attribute bit 0 is SRP, bit 1 is HNP,
	/// and bits 2-7 are shown together as the reserved value.
	/// </summary>
	internal class OtgDescriptor
	{
		public byte m_byLength;
		public byte m_byDescriptorType;
		public byte m_byAttributes;
		/// <summary>
		/// Number of bytes read before a failure, from 0 to 3.
		/// </summary>
		int m_iSuccessfullyInitializedFields;

		public OtgDescriptor(byte[] abyDescriptorData)
		{
			MemoryStream _DescriptorMemoryStream = new MemoryStream(abyDescriptorData);
			BinaryReader _DescriptorBinaryReader = new BinaryReader(_DescriptorMemoryStream);

			m_iSuccessfullyInitializedFields = 0;

			try
			{
				m_byLength = _DescriptorBinaryReader.ReadByte();
				m_iSuccessfullyInitializedFields++;
				m_byDescriptorType = _DescriptorBinaryReader.ReadByte();
				m_iSuccessfullyInitializedFields++;
				m_byAttributes = _DescriptorBinaryReader.ReadByte();
				m_iSuccessfullyInitializedFields++;
			}
			catch (System.Exception)
			{
			}
		}

		public int NumberOfInitializedFields
		{
			get
			{
				return m_iSuccessfullyInitializedFields;
			}
		}

		public string Length_Value
		{
			get
			{
				// Valid only when the length byte is 3, matching the three bytes read.
				if (m_byLength == 3)
				{
					return "Valid";
				}
				else
				{
					return "Invalid";
				}
			}
		}

		public string DescriptorType_Value
		{
			get
			{
				return "OTG";
			}
		}

		/// <summary>
		/// Returns the hex text, so it matches Attributes_Reserved_Hex rather than the decimal
		/// form.
		/// </summary>
		public string Attributes_Reserved_Value
		{
			get
			{
				return Attributes_Reserved_Hex;
			}
		}

		public string Attributes_HnpSupport_Value
		{
			get
			{
				if ((m_byAttributes & 0x02) == 0x02)
				{
					return "Supported";
				}
				else
				{
					return "Not supported";
				}
			}
		}

		public string Attributes_SrpSupport_Value
		{
			get
			{
				if ((m_byAttributes & 0x01) == 0x01)
				{
					return "Supported";
				}
				else
				{
					return "Not supported";
				}
			}
		}

		public string Length_Decimal
		{
			get
			{
				return string.Format("{0:n0}", m_byLength);
			}
		}

		public string DescriptorType_Decimal
		{
			get
			{
				return string.Format("{0:n0}", m_byDescriptorType);
			}
		}

		public string Attributes_Reserved_Decimal
		{
			get
			{
				// Shifting right by 2 keeps all six upper bits. Example: attributes 0x07 give
				// reserved 1 with HNP and SRP both set.
				return string.Format("{0:n0}", m_byAttributes >> 2);
			}
		}

		/// <summary>
		/// Both the decimal and hex forms of the two flags are just "1" or "0", taken from the same
		/// bit as the matching _Value property.
		/// </summary>
		public string Attributes_HnpSupport_Decimal
		{
			get
			{
				if ((m_byAttributes & 0x02) == 0x02)
				{
					return "1";
				}
				else
				{
					return "0";
				}
			}
		}

		public string Attributes_SrpSupport_Decimal
		{
			get
			{
				if ((m_byAttributes & 0x01) == 0x01)
				{
					return "1";
				}
				else
				{
					return "0";
				}
			}
		}

		public string Length_Hex
		{
			get
			{
				return string.Format("{0:X2}", m_byLength);
			}
		}

		public string DescriptorType_Hex
		{
			get
			{
				return string.Format("{0:X2}", m_byDescriptorType);
			}
		}

		public string Attributes_Reserved_Hex
		{
			get
			{
				return string.Format("{0:X2}", m_byAttributes >> 2);
			}
		}

		public string Attributes_HnpSupport_Hex
		{
			get
			{
				if ((m_byAttributes & 0x02) == 0x02)
				{
					return "1";
				}
				else
				{
					return "0";
				}
			}
		}

		public string Attributes_SrpSupport_Hex
		{
			get
			{
				if ((m_byAttributes & 0x01) == 0x01)
				{
					return "1";
				}
				else
				{
					return "0";
				}
			}
		}
	}

	/// <summary>
	/// A RichTextBox that hides its caret after every window message it handles.
	/// </summary>
	public class MyRichTextBox : System.Windows.Forms.RichTextBox
	{
		[DllImport("user32.dll")]
		public static extern long HideCaret(IntPtr hwnd);

		/// <summary>
		/// The base handler runs first, so any caret it shows for focus, clicks or text changes
		/// already exists when HideCaret hides it. Calling HideCaret on every message keeps the
		/// caret hidden.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			base.WndProc (ref m);
			HideCaret(this.Handle);
		}
	}

	/// <summary>
	/// Parses the 9-byte interface layout, one byte per field, with a count of fields read from 0
	/// to 9.
	/// </summary>
	internal class InterfaceDescriptor
	{
		public byte m_byLength;
		public byte m_byDescriptorType;
		public byte m_byInterfaceNumber;
		public byte m_byAlternateSetting;
		public byte m_byNumEndpoints;
		public byte m_byInterfaceClass;
		public byte m_byInterfaceSubClass;
		public byte m_byInterfaceProtocol;
		public byte m_byInterface;
		int m_iSuccessfullyInitializedFields;

		public InterfaceDescriptor(byte[] abyDescriptorData)
		{
			MemoryStream _DescriptorMemoryStream = new MemoryStream(abyDescriptorData);
			BinaryReader _DescriptorBinaryReader = new BinaryReader(_DescriptorMemoryStream);

			m_iSuccessfullyInitializedFields = 0;

			try
			{
				m_byLength = _DescriptorBinaryReader.ReadByte();
				m_iSuccessfullyInitializedFields++;
				m_byDescriptorType = _DescriptorBinaryReader.ReadByte();
				m_iSuccessfullyInitializedFields++;
				m_byInterfaceNumber = _DescriptorBinaryReader.ReadByte();
				m_iSuccessfullyInitializedFields++;
				m_byAlternateSetting = _DescriptorBinaryReader.ReadByte();
				m_iSuccessfullyInitializedFields++;
				m_byNumEndpoints = _DescriptorBinaryReader.ReadByte();
				m_iSuccessfullyInitializedFields++;
				m_byInterfaceClass = _DescriptorBinaryReader.ReadByte();
				m_iSuccessfullyInitializedFields++;
				m_byInterfaceSubClass = _DescriptorBinaryReader.ReadByte();
				m_iSuccessfullyInitializedFields++;
				m_byInterfaceProtocol = _DescriptorBinaryReader.ReadByte();
				m_iSuccessfullyInitializedFields++;
				m_byInterface = _DescriptorBinaryReader.ReadByte();
				m_iSuccessfullyInitializedFields++;
			}
			catch (System.Exception)
			{
			}
		}

		public int NumberOfInitializedFields
		{
			get
			{
				return m_iSuccessfullyInitializedFields;
			}
		}

		public string Length_Value
		{
			get
			{
				// Valid only when the length byte is 9, the number of bytes this class reads.
				if (m_byLength == 9)
				{
					return "Valid";
				}
				else
				{
					return "Invalid";
				}
			}
		}

		public string DescriptorType_Value
		{
			get
			{
				return "INTERFACE";
			}
		}

		/// <summary>
		/// The _Value form of each numeric field is its decimal text; class, subclass and protocol
		/// codes are not turned into names.
		/// </summary>
		public string InterfaceNumber_Value
		{
			get
			{
				return InterfaceNumber_Decimal;
			}
		}

		public string AlternateSetting_Value
		{
			get
			{
				return AlternateSetting_Decimal;
			}
		}

		public string NumEndpoints_Value
		{
			get
			{
				return NumEndpoints_Decimal;
			}
		}

		public string InterfaceClass_Value
		{
			get
			{
				return InterfaceClass_Decimal;
			}
		}

		public string InterfaceSubClass_Value
		{
			get
			{
				return InterfaceSubClass_Decimal;
			}
		}

		public string InterfaceProtocol_Value
		{
			get
			{
				return InterfaceProtocol_Decimal;
			}
		}

		public string Interface_Value
		{
			get
			{
				return Interface_Decimal;
			}
		}

		public string Length_Decimal
		{
			get
			{
				return string.Format("{0:n0}", m_byLength);
			}
		}

		public string DescriptorType_Decimal
		{
			get
			{
				return string.Format("{0:n0}", m_byDescriptorType);
			}
		}

		public string InterfaceNumber_Decimal
		{
			get
			{
				return string.Format("{0:n0}", m_byInterfaceNumber);
			}
		}

		public string AlternateSetting_Decimal
		{
			get
			{
				return string.Format("{0:n0}", m_byAlternateSetting);
			}
		}

		public string NumEndpoints_Decimal
		{
			get
			{
				return string.Format("{0:n0}", m_byNumEndpoints);
			}
		}

		public string InterfaceClass_Decimal
		{
			get
			{
				return string.Format("{0:n0}", m_byInterfaceClass);
			}
		}

		public string InterfaceSubClass_Decimal
		{
			get
			{
				return string.Format("{0:n0}", m_byInterfaceSubClass);
			}
		}

		public string InterfaceProtocol_Decimal
		{
			get
			{
				return string.Format("{0:n0}", m_byInterfaceProtocol);
			}
		}

		public string Interface_Decimal
		{
			get
			{
				return string.Format("{0:n0}", m_byInterface);
			}
		}

		public string Length_Hex
		{
			get
			{
				return string.Format("{0:X2}", m_byLength);
			}
		}

		public string DescriptorType_Hex
		{
			get
			{
				return string.Format("{0:X2}", m_byDescriptorType);
			}
		}

		public string InterfaceNumber_Hex
		{
			get
			{
				return string.Format("{0:X2}", m_byInterfaceNumber);
			}
		}

		public string AlternateSetting_Hex
		{
			get
			{
				return string.Format("{0:X2}", m_byAlternateSetting);
			}
		}

		public string NumEndpoints_Hex
		{
			get
			{
				return string.Format("{0:X2}", m_byNumEndpoints);
			}
		}

		public string InterfaceClass_Hex
		{
			get
			{
				return string.Format("{0:X2}", m_byInterfaceClass);
			}
		}

		public string InterfaceSubClass_Hex
		{
			get
			{
				return string.Format("{0:X2}", m_byInterfaceSubClass);
			}
		}

		public string InterfaceProtocol_Hex
		{
			get
			{
				return string.Format("{0:X2}", m_byInterfaceProtocol);
			}
		}
		public string Interface_Hex
		{
			get
			{
				return string.Format("{0:X2}", m_byInterface);
			}
		}
	}

	/// <summary>
	/// Holds the same 9-byte interface layout as InterfaceDescriptor, filled by a separate call
	/// rather than the constructor. It exposes the raw bytes plus a table of endpoints.
	/// </summary>
	internal class Interface
	{
		public Interface()
		{
		}

		/// <summary>
		/// Does not count fields. When a read fails partway, the remaining fields keep what they
		/// held before: zero on a new object, or values from an earlier call if this is called
		/// again. The Endpoints table is not touched.
		/// </summary>
		public void InitFromDescriptorData(byte[] abyDescriptorData)
		{
			MemoryStream _DescriptorMemoryStream = new MemoryStream(abyDescriptorData);
			BinaryReader _DescriptorBinaryReader = new BinaryReader(_DescriptorMemoryStream);

			try
			{
				m_byLength = _DescriptorBinaryReader.ReadByte();
				m_byDescriptorType = _DescriptorBinaryReader.ReadByte();
				m_byInterfaceNumber = _DescriptorBinaryReader.ReadByte();
				m_byAlternateSetting = _DescriptorBinaryReader.ReadByte();
				m_byNumEndpoints = _DescriptorBinaryReader.ReadByte();
				m_byInterfaceClass = _DescriptorBinaryReader.ReadByte();
				m_byInterfaceSubClass = _DescriptorBinaryReader.ReadByte();
				m_byInterfaceProtocol = _DescriptorBinaryReader.ReadByte();
				m_byInterface = _DescriptorBinaryReader.ReadByte();
			}
			catch (System.Exception)
			{
			}
		}

		/// <summary>
		/// Returns the same Hashtable created with the object, never null, so anything added
		/// through this property stays with this interface.
		/// </summary>
		public System.Collections.Hashtable Endpoints
		{
			get
			{
				return m_htEndpoints;
			}
		}

		public byte Length
		{
			get
			{
				return m_byLength;
			}
		}

		public byte DescriptorType
		{
			get
			{
				return m_byDescriptorType;
			}
		}

		public byte InterfaceNumber
		{
			get
			{
				return m_byInterfaceNumber;
			}
		}

		public byte AlternateSetting
		{
			get
			{
				return m_byAlternateSetting;
			}
		}

		public byte NumEndpoints
		{
			get
			{
				return m_byNumEndpoints;
			}
		}

		public byte InterfaceClass
		{
			get
			{
				return m_byInterfaceClass;
			}
		}

		public byte InterfaceSubClass
		{
			get
			{
				return m_byInterfaceSubClass;
			}
		}

		public byte InterfaceProtocol
		{
			get
			{
				return m_byInterfaceProtocol;
			}
		}

		/// <summary>
		/// Returns the ninth byte, stored in m_byInterface.
		/// </summary>
		public byte iInterface
		{
			get
			{
				return m_byInterface;
			}
		}

		public byte m_byLength;
		public byte m_byDescriptorType;
		public byte m_byInterfaceNumber;
		public byte m_byAlternateSetting;
		public byte m_byNumEndpoints;
		public byte m_byInterfaceClass;
		public byte m_byInterfaceSubClass;
		public byte m_byInterfaceProtocol;
		public byte m_byInterface;
		System.Collections.Hashtable m_htEndpoints = new System.Collections.Hashtable();
	}

	/// <summary>
	/// A mutable pair of ints that both start at zero. Nothing here checks that they are
	/// non-negative or fit any buffer.
	/// </summary>
	public class OffsetAndLength
	{
		public OffsetAndLength()
		{
			i32Offset = 0;
			i32Length = 0;
		}

		public int i32Offset;
		public int i32Length;
	}

	/// <summary>
	/// Reads only the two header bytes of a descriptor whose type is not decoded. It keeps the
	/// bytes after the header, up to the length byte, as raw data to display.
	/// </summary>
	internal class UnknownDescriptor
	{
		public byte m_byLength;
		public byte m_byDescriptorType;
		int m_iSuccessfullyInitializedFields;
		/// <summary>
		/// Starts empty, so GetRawData never returns null even when parsing fails.
		/// </summary>
		byte[] m_abyRawData = new Byte[0];

		public UnknownDescriptor(byte[] abyDescriptorData)
		{
			MemoryStream _DescriptorMemoryStream = new MemoryStream(abyDescriptorData);
			BinaryReader _DescriptorBinaryReader = new BinaryReader(_DescriptorMemoryStream);

			m_iSuccessfullyInitializedFields = 0;

			try
			{
				m_byLength = _DescriptorBinaryReader.ReadByte();
				m_iSuccessfullyInitializedFields++;
				m_byDescriptorType = _DescriptorBinaryReader.ReadByte();
				m_iSuccessfullyInitializedFields++;

				// With a short buffer the size is capped by the bytes actually present; if the
				// result is below 2 the size is negative and the allocation throws, leaving the raw
				// data empty. Example: length byte 7 and 5 bytes captured gives 5 - 2 = 3 raw bytes.
				int iRawDataSize = Math.Min(m_byLength, abyDescriptorData.Length) - 2;
				m_abyRawData = new Byte[iRawDataSize];
				Array.Copy(abyDescriptorData, 2, m_abyRawData, 0, iRawDataSize);
			}
			catch (System.Exception)
			{
			}
		}

		public int NumberOfInitializedFields
		{
			get
			{
				return m_iSuccessfullyInitializedFields;
			}
		}

		/// <summary>
		/// The plain number with no Valid/Invalid check, because an unknown type has no expected
		/// size.
		/// </summary>
		public string Length_Value
		{
			get
			{
				return m_byLength.ToString();
			}
		}

		public string DescriptorType_Value
		{
			get
			{
				return "UNKNOWN (not decoded)";
			}
		}

		/// <summary>
		/// Returns the internal array itself, not a copy, so changes made by a caller show up in
		/// later calls.
		/// </summary>
		public byte[] GetRawData()
		{
			return m_abyRawData;
		}

		public string Length_Decimal
		{
			get
			{
				return string.Format("{0:n0}", m_byLength);
			}
		}

		public string DescriptorType_Decimal
		{
			get
			{
				return string.Format("{0:n0}", m_byDescriptorType);
			}
		}

		public string Length_Hex
		{
			get
			{
				return string.Format("{0:X2}", m_byLength);
			}
		}

		public string DescriptorType_Hex
		{
			get
			{
				return string.Format("{0:X2}", m_byDescriptorType);
			}
		}
	}

	/// <summary>
	/// Parses the 10-byte qualifier layout as nine fields; bcdUSB is one 16-bit little-endian
	/// field. The field count therefore runs from 0 to 9.
	/// </summary>
	internal class DeviceQualifierDescriptor
	{
		byte m_byLength;
		byte m_byDescriptorType;
		ushort m_ui16BcdUsb;
		byte m_byDeviceClass;
		byte m_byDeviceSubClass;
		byte m_byDeviceProtocol;
		byte m_byMaxPacketSize0;
		byte m_byNumConfigurations;
		byte m_byReserved;
		int m_iSuccessfullyInitializedFields;

		public DeviceQualifierDescriptor(byte[] abyDescriptorData)
		{
			MemoryStream _DescriptorMemoryStream = new MemoryStream(abyDescriptorData);
			BinaryReader _DescriptorBinaryReader = new BinaryReader(_DescriptorMemoryStream);

			m_iSuccessfullyInitializedFields = 0;

			try
			{
				m_byLength = _DescriptorBinaryReader.ReadByte();
				m_iSuccessfullyInitializedFields++;
				m_byDescriptorType = _DescriptorBinaryReader.ReadByte();
				m_iSuccessfullyInitializedFields++;
				m_ui16BcdUsb = _DescriptorBinaryReader.ReadUInt16();
				m_iSuccessfullyInitializedFields++;
				m_byDeviceClass = _DescriptorBinaryReader.ReadByte();
				m_iSuccessfullyInitializedFields++;
				m_byDeviceSubClass = _DescriptorBinaryReader.ReadByte();
				m_iSuccessfullyInitializedFields++;
				m_byDeviceProtocol = _DescriptorBinaryReader.ReadByte();
				m_iSuccessfullyInitializedFields++;
				m_byMaxPacketSize0 = _DescriptorBinaryReader.ReadByte();
				m_iSuccessfullyInitializedFields++;
				m_byNumConfigurations = _DescriptorBinaryReader.ReadByte();
				m_iSuccessfullyInitializedFields++;
				m_byReserved = _DescriptorBinaryReader.ReadByte();
				m_iSuccessfullyInitializedFields++;
			}
			catch (System.Exception)
			{
			}
		}

		public int NumberOfInitializedFields
		{
			get
			{
				return m_iSuccessfullyInitializedFields;
			}
		}

		public string Length_Value
		{
			get
			{
				// Valid only when the length byte is 10, the number of bytes this class reads.
				if (m_byLength == 10)
				{
					return "Valid";
				}
				else
				{
					return "Invalid";
				}
			}
		}

		public string DescriptorType_Value
		{
			get
			{
				return "DEVICE_QUALIFIER";
			}
		}

		public string BcdUsb_Value
		{
			get
			{
				// The high byte is printed in decimal, followed by the two nibbles of the low
				// byte. Example: 0x0200 gives "2.0.0" and 0x0110 gives "1.1.0".
				return string.Format("{0}.{1}.{2}", (m_ui16BcdUsb >> 8) & 0xFF, (m_ui16BcdUsb >> 4) & 0x0F, m_ui16BcdUsb & 0x0F);
			}
		}

		public string DeviceClass_Value
		{
			get
			{
				// Class, subclass and protocol are shown as labelled numbers; no names are looked
				// up.
				return string.Format("Class Code {0}", m_byDeviceClass);
			}
		}

		public string DeviceSubClass_Value
		{
			get
			{
				return string.Format("SubClass Code {0}", m_byDeviceSubClass);
			}
		}

		public string DeviceProtocol_Value
		{
			get
			{
				return string.Format("Protocol Code {0}", m_byDeviceProtocol);
			}
		}

		public string MaxPacketSize0_Value
		{
			get
			{
				return string.Format("{0} {1}", m_byMaxPacketSize0, (m_byMaxPacketSize0 == 1) ? "byte" : "bytes");
			}
		}

		public string NumConfigurations_Value
		{
			get
			{
				// Example: 1 gives "1 configuration" and 2 gives "2 configurations".
				return string.Format("{0} {1}", m_byNumConfigurations, (m_byNumConfigurations == 1) ? "configuration" : "configurations");
			}
		}

		public string Reserved_Value
		{
			get
			{
				return m_byReserved.ToString();
			}
		}

		public string Length_Decimal
		{
			get
			{
				return string.Format("{0:n0}", m_byLength);
			}
		}

		public string DescriptorType_Decimal
		{
			get
			{
				return string.Format("{0:n0}", m_byDescriptorType);
			}
		}

		public string BcdUsb_Decimal
		{
			get
			{
				// Prints the whole 16-bit value. Example: 0x0200 gives "512", so BcdUsb_Value is
				// the form that reads as a version.
				return string.Format("{0:n0}", m_ui16BcdUsb);
			}
		}

		public string DeviceClass_Decimal
		{
			get
			{
				return string.Format("{0:n0}", m_byDeviceClass);
			}
		}

		public string DeviceSubClass_Decimal
		{
			get
			{
				return string.Format("{0:n0}", m_byDeviceSubClass);
			}
		}

		public string DeviceProtocol_Decimal
		{
			get
			{
				return string.Format("{0:n0}", m_byDeviceProtocol);
			}
		}

		public string MaxPacketSize0_Decimal
		{
			get
			{
				return string.Format("{0:n0}", m_byMaxPacketSize0);
			}
		}

		public string NumConfigurations_Decimal
		{
			get
			{
				return string.Format("{0:n0}", m_byNumConfigurations);
			}
		}

		public string Reserved_Decimal
		{
			get
			{
				return string.Format("{0:n0}", m_byReserved);
			}
		}

		public string Length_Hex
		{
			get
			{
				return string.Format("{0:X2}", m_byLength);
			}
		}

		public string DescriptorType_Hex
		{
			get
			{
				return string.Format("{0:X2}", m_byDescriptorType);
			}
		}

		public string BcdUsb_Hex
		{
			get
			{
				return string.Format("{0:X4}", m_ui16BcdUsb);
			}
		}

		public string DeviceClass_Hex
		{
			get
			{
				return string.Format("{0:X2}", m_byDeviceClass);
			}
		}

		public string DeviceSubClass_Hex
		{
			get
			{
				return string.Format("{0:X2}", m_byDeviceSubClass);
			}
		}

		public string DeviceProtocol_Hex
		{
			get
			{
				return string.Format("{0:X2}", m_byDeviceProtocol);
			}
		}

		public string MaxPacketSize0_Hex
		{
			get
			{
				return string.Format("{0:X2}", m_byMaxPacketSize0);
			}
		}

		public string NumConfigurations_Hex
		{
			get
			{
				return string.Format("{0:X2}", m_byNumConfigurations);
			}
		}

		public string Reserved_Hex
		{
			get
			{
				return string.Format("{0:X2}", m_byReserved);
			}
		}
	}

	/// <summary>
	/// Reads the header and then as many 16-bit language IDs as the buffer holds after its first
	/// two bytes.
	/// </summary>
	internal class StringDescriptorZero
	{
		byte m_byLength;
		byte m_byDescriptorType;
		/// <summary>
		/// Starts empty, so a descriptor too short to read lists no languages.
		/// </summary>
		ushort[] m_aui16LanguageIds = new ushort[0];

		public StringDescriptorZero(byte[] abyDescriptorData)
		{
			MemoryStream _DescriptorMemoryStream = new MemoryStream(abyDescriptorData);
			BinaryReader _DescriptorBinaryReader = new BinaryReader(_DescriptorMemoryStream);

			try
			{
				m_byLength = _DescriptorBinaryReader.ReadByte();
				m_byDescriptorType = _DescriptorBinaryReader.ReadByte();
				// The count comes from the buffer length, not the length byte, and an odd trailing
				// byte is ignored. Example: a 7-byte buffer gives (7 - 2) / 2 = 2 IDs.
				byte byNumLanguages = (byte)((abyDescriptorData.Length - 2) / 2);
				// If the buffer is shorter than 2 bytes, a read above throws first and the array
				// stays empty.
				m_aui16LanguageIds = new ushort[byNumLanguages];
				for (byte byCurrentLanguage = 0; byCurrentLanguage < byNumLanguages; byCurrentLanguage++)
				{
					// Each ID is read little-endian, in buffer order.
					m_aui16LanguageIds[byCurrentLanguage] = _DescriptorBinaryReader.ReadUInt16();
				}
			}
			catch (System.Exception)
			{
			}
		}

		public string Length_Value
		{
			get
			{
				// Only the decimal text, with no Valid/Invalid check, because this descriptor's
				// size depends on how many languages it lists.
				return Length_Decimal;
			}
		}

		public string DescriptorType_Value
		{
			get
			{
				return "STRING";
			}
		}

		// The GetLanguageFromLangId function does a text file lookup and this lookup can take a long time.
		// So we don't call it in another property (like LanguageIds_Value) to protect that property 
		// from repetitive calls.
		public string[] Languages
		{
			// Each get builds a new LanguageIdDecoder from usb_langids.txt in the install
			// directory and decodes every ID in order. Index i of the result matches ID i, and no
			// IDs gives an empty array.
			get
			{
				string[] astrLanguages = new string[m_aui16LanguageIds.Length];

				LanguageIdDecoder _LanguageIdDecoder = new LanguageIdDecoder(ApplicationState.InstallDirectory + @"\usb_langids.txt");

				byte byCurrentLanguage;
				for (byCurrentLanguage = 0; byCurrentLanguage < m_aui16LanguageIds.Length; byCurrentLanguage++)
				{
					astrLanguages[byCurrentLanguage] = _LanguageIdDecoder.GetLanguageFromLangId(m_aui16LanguageIds[byCurrentLanguage]);
				}

				return astrLanguages;
			}
		}

		public string Length_Decimal
		{
			get
			{
				return string.Format("{0:n0}", m_byLength);
			}
		}

		public string DescriptorType_Decimal
		{
			get
			{
				return string.Format("{0:n0}", m_byDescriptorType);
			}
		}

		/// <summary>
		/// One string per ID, in order. Example: 0x0102 gives "258" here and "0102" from
		/// LanguageIds_Hex.
		/// </summary>
		public string[] LanguageIds_Decimal
		{
			get
			{
				byte byNumLanguages = (byte)m_aui16LanguageIds.Length;
				string[] astrLanguageIds = new string[byNumLanguages];
				for (byte byCurrentLanguage = 0; byCurrentLanguage < byNumLanguages; byCurrentLanguage++)
				{
					astrLanguageIds[byCurrentLanguage] = string.Format("{0:n0}", m_aui16LanguageIds[byCurrentLanguage]);
				}

				return astrLanguageIds;
			}
		}

		public string Length_Hex
		{
			get
			{
				return string.Format("{0:X2}", m_byLength);
			}
		}

		public string DescriptorType_Hex
		{
			get
			{
				return string.Format("{0:X2}", m_byDescriptorType);
			}
		}

		public string[] LanguageIds_Hex
		{
			get
			{
				byte byNumLanguages = (byte)m_aui16LanguageIds.Length;
				string[] astrLanguageIds = new string[byNumLanguages];
				for (byte byCurrentLanguage = 0; byCurrentLanguage < byNumLanguages; byCurrentLanguage++)
				{
					astrLanguageIds[byCurrentLanguage] = string.Format("{0:X4}", m_aui16LanguageIds[byCurrentLanguage]);
				}

				return astrLanguageIds;
			}
		}
	}

	/// <summary>
	/// Decodes every byte after the 2-byte header as UTF-16 little-endian, the default for
	/// UnicodeEncoding. Example: 41 00 42 00 gives "AB". The length byte does not limit how much is
	/// decoded.
	/// </summary>
	internal class UnicodeStringDescriptor
	{
		byte m_byLength;
		byte m_byDescriptorType;
		/// <summary>
		/// Starts empty, so String_Value returns "" if parsing fails.
		/// </summary>
		string m_strString = "";

		public UnicodeStringDescriptor(byte[] abyDescriptorData)
		{
			MemoryStream _DescriptorMemoryStream = new MemoryStream(abyDescriptorData);
			BinaryReader _DescriptorBinaryReader = new BinaryReader(_DescriptorMemoryStream);

			try
			{
				m_byLength = _DescriptorBinaryReader.ReadByte();
				m_byDescriptorType = _DescriptorBinaryReader.ReadByte();
				byte byUnicodeDataSize = (byte)(abyDescriptorData.Length - 2);
				byte[] abyUnicodeData = new Byte[byUnicodeDataSize];
				UnicodeEncoding _UnicodeEncoding = new UnicodeEncoding();
				Array.Copy(abyDescriptorData, 2, abyUnicodeData, 0, byUnicodeDataSize);
				m_strString = _UnicodeEncoding.GetString(abyUnicodeData);
			}
			catch (System.Exception)
			{
			}
		}

		public string Length_Value
		{
			get
			{
				return Length_Decimal;
			}
		}

		public string DescriptorType_Value
		{
			get
			{
				return "STRING";
			}
		}

		public string String_Value
		{
			get
			{
				return m_strString;
			}
		}

		public string Length_Decimal
		{
			get
			{
				return string.Format("{0:n0}", m_byLength);
			}
		}

		public string DescriptorType_Decimal
		{
			get
			{
				return string.Format("{0:n0}", m_byDescriptorType);
			}
		}

		public string String_Decimal
		{
			get
			{
				// Text has no numeric form, so the decimal and hex forms of the string are empty
				// and only String_Value carries it.
				return "";
			}
		}

		public string Length_Hex
		{
			get
			{
				return string.Format("{0:X2}", m_byLength);
			}
		}

		public string DescriptorType_Hex
		{
			get
			{
				return string.Format("{0:X2}", m_byDescriptorType);
			}
		}

		public string String_Hex
		{
			get
			{
				return "";
			}
		}
	}

	#endregion

	#region DeviceState

	/// <summary>
	/// A mutable holder for a device's speed text, interface text and list of endpoint types, with
	/// no checks on any value.
	/// </summary>
	public class DeviceState
	{
		string m_strSpeed;
		string m_strInterface;
		/// <summary>
		/// Created empty, so EndpointTypes returns a list, not null, unless the setter is given
		/// null. The getter hands out this same list, so changes by callers are shared.
		/// </summary>
		System.Collections.ArrayList m_alEndpointTypes = new System.Collections.ArrayList();

		public DeviceState(string strSpeed, string strInterface)
		{
			m_strSpeed = strSpeed;
			m_strInterface = strInterface;
		}

		public string Speed
		{
			get
			{
				return m_strSpeed;
			}
			set
			{
				m_strSpeed = value;
			}
		}

		public string Interface
		{
			get
			{
				return m_strInterface;
			}
			set
			{
				m_strInterface = value;
			}
		}

		public System.Collections.ArrayList EndpointTypes
		{
			get
			{
				return m_alEndpointTypes;
			}
			set
			{
				m_alEndpointTypes = value;
			}
		}
	}

	#endregion
}

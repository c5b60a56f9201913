/*
 * Holds one device record read from a binary stream: an id, a validity flag, a sequence number,
 * vendor and product names and IDs, and a path of up to four tree indices. InitFromDdiStream must
 * run before the accessors return read values. Until then the names show "Unknown", the numbers
 * are zero and the path is four zeros. Device, Vendor and Product format the fields for display.
 * GetTreeNodePath trims the stored path at its first -1 marker after the first slot.
 */
using System;
using System.IO;

namespace BRIVIREN.UsbAnalyzer
{
	public class DiscoveredDevice
	{
		public DiscoveredDevice()
		{
		}
		//--------------------------------------------------------------------------------------------
		// Initialize the discovered device from the specified stream.
		//--------------------------------------------------------------------------------------------
		public void InitFromDdiStream(BinaryReader ddiBinaryReader)
		{
			//----------------------------------------------------
			// Read the device data.
			//----------------------------------------------------
			m_byDeviceId = ddiBinaryReader.ReadByte();
			// Only a byte of exactly 1 marks the record valid; 0 or any other value reads as
			// false.
			m_bValid = (ddiBinaryReader.ReadByte() == 1);
			m_bySequenceNumber = ddiBinaryReader.ReadByte();
			// The two bytes are read and discarded so the fixed-size name buffers start at the
			// right offset; the record is id, flag, sequence, two padding bytes, 256 vendor bytes,
			// 256 product bytes, four Int32 path entries and two UInt16 IDs, 537 bytes in all.
			ddiBinaryReader.ReadByte();  // unused byte
			ddiBinaryReader.ReadByte();  // unused byte
			
			//----------------------------------------------------
			// Read the manufacturer string.
			//----------------------------------------------------
			byte[] abyBuffer = ddiBinaryReader.ReadBytes(256);
			byte byNull = 0;  // get a null value
			// The name is the bytes before the first zero byte of the 256-byte buffer, decoded as
			// ASCII; the whole buffer is still consumed, so the reader lands on the product name.
			int i32NullIndex = Array.IndexOf(abyBuffer, byNull);  // find index of first null
			m_strVendor = System.Text.Encoding.ASCII.GetString(abyBuffer, 0, i32NullIndex);

			//----------------------------------------------------
			// Read the product string.
			//----------------------------------------------------
			abyBuffer = ddiBinaryReader.ReadBytes(256);
			i32NullIndex = Array.IndexOf(abyBuffer, byNull);  // find index of first null
			m_strProduct = System.Text.Encoding.ASCII.GetString(abyBuffer, 0, i32NullIndex);
			
			//----------------------------------------------------
			// Read the tree node path.
			//----------------------------------------------------
			m_aiTreeNodePath[0] = ddiBinaryReader.ReadInt32();
			m_aiTreeNodePath[1] = ddiBinaryReader.ReadInt32();
			m_aiTreeNodePath[2] = ddiBinaryReader.ReadInt32();
			m_aiTreeNodePath[3] = ddiBinaryReader.ReadInt32();
			
			//----------------------------------------------------
			// Read the device descriptor.
			//----------------------------------------------------
			m_ui16VendorId = ddiBinaryReader.ReadUInt16();
			m_ui16ProductId = ddiBinaryReader.ReadUInt16();
		}
		//--------------------------------------------------------------------------------------------
		// Is this object initialized?
		//--------------------------------------------------------------------------------------------
		public bool IsValid()
		{
			return m_bValid;
		}
		//--------------------------------------------------------------------------------------------
		// Get the device sequence number.
		//--------------------------------------------------------------------------------------------
		public byte GetSequenceNumber()
		{
			return m_bySequenceNumber;
		}
		//--------------------------------------------------------------------------------------------
		// Get the tree node path
		//--------------------------------------------------------------------------------------------
		public int[] GetTreeNodePath()
		{
			// Slot 0 is always kept; the length is the index of the first -1 among slots 1 to 3,
			// or 4 if there is none. For a stored path {2, 5, -1, -1} the length is 2 and {2, 5}
			// is returned; entries after the first -1 are ignored.
			int i32PathLength = m_aiTreeNodePath[1] == -1 ? 1 
				                    : (m_aiTreeNodePath[2] == -1 ? 2
				                    : (m_aiTreeNodePath[3] == -1 ? 3 : 4));
			int[] aiPath = new int[i32PathLength];
			for (int i = 0; i < i32PathLength; i++)
			{
				aiPath[i] = m_aiTreeNodePath[i];
			}
			return aiPath;
		}

		//--------------------------------------------------------------------------------------------
		// Item display string accessors
		//--------------------------------------------------------------------------------------------
		public string Device
		{
			get { return m_byDeviceId.ToString(); }
		}

		public string Vendor
		{
			// Shows the ID as four uppercase hex digits before the name, so an ID of 4660 with
			// name X reads 1234 (X); Product uses the same format.
			get { return String.Format("{0:X4} ({1})", m_ui16VendorId, m_strVendor); }
		}

		public string Product
		{
			get { return String.Format("{0:X4} ({1})", m_ui16ProductId, m_strProduct); }
		}

		private byte m_byDeviceId;
		private bool m_bValid;
		private byte m_bySequenceNumber;
		private ushort m_ui16VendorId;
		private ushort m_ui16ProductId;

		private string m_strVendor = "Unknown";
		private string m_strProduct = "Unknown";

		/// <summary>
		/// Four slots filled by InitFromDdiStream; a -1 in any slot after the first ends the path.
		/// </summary>
		private int[] m_aiTreeNodePath = new int[4];
	}
}

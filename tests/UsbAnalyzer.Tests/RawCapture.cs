using System;
using System.IO;
using System.Text;
using BRIVIREN.UsbAnalyzer;

namespace BRIVIREN.UsbAnalyzer.Tests
{
	/// <summary>
	/// Builds a raw analyzer stream (temp.usb) of 16-bit words as UsbStreamReader decodes them:
	/// type in bits 14-15, count of extra words in bits 12-13, the time delta spread over the
	/// words, and the 0x3FFF 0xFFFF rollover pair for gaps of more than 28 bits.
	/// </summary>
	internal class RawCapture
	{
		public const byte OUT = (byte)PacketIdentifier.OUT, IN = (byte)PacketIdentifier.IN, SETUP = (byte)PacketIdentifier.SETUP,
			PING = (byte)PacketIdentifier.PING, DATA0 = (byte)PacketIdentifier.DATA0, DATA1 = (byte)PacketIdentifier.DATA1,
			ACK = (byte)PacketIdentifier.ACK, NAK = (byte)PacketIdentifier.NAK, STALL = (byte)PacketIdentifier.STALL;

		private MemoryStream m_msStream = new MemoryStream();
		private long m_i64Delta;

		public byte[] ToArray() { return m_msStream.ToArray(); }

		public void Save(string strPath) { File.WriteAllBytes(strPath, ToArray()); }

		/// <summary>Adds ticks to the gap before the next message (each is at least one tick).</summary>
		public RawCapture Wait(long i64Ticks) { m_i64Delta += i64Ticks; return this; }

		public RawCapture Message(PayLoadType payLoadType, byte byData)
		{
			long i64Delta = Math.Max(1, m_i64Delta);
			m_i64Delta = 0;
			while (i64Delta > 0xFFFFFFF)
			{
				Word(0x3FFF).Word(0xFFFF);
				i64Delta -= 0xFFFFFFF;
			}
			int i32A = ((int)payLoadType << 14) | (int)((i64Delta & 0xF) << 8) | (int)((i64Delta >> 4) & 0xFF);
			if (i64Delta < 0x10) return Word(((int)payLoadType << 14) | (int)(i64Delta << 8) | byData);
			if (i64Delta < 0x1000) return Word(i32A | 0x1000).Word(byData << 8);
			if (i64Delta < 0x100000) return Word(i32A | 0x2000).Word((int)((i64Delta >> 12) << 8) | byData);
			return Word(i32A | 0x3000).Word((int)(((i64Delta >> 12) & 0xFF) << 8) | (int)(i64Delta >> 20)).Word(byData << 8);
		}

		private RawCapture Word(int i32Word)
		{
			m_msStream.WriteByte((byte)i32Word);
			m_msStream.WriteByte((byte)(i32Word >> 8));
			return this;
		}

		public RawCapture Event(byte byCode) { return Message(PayLoadType.Event, byCode); }

		public RawCapture RxCmd(byte byData) { return Message(PayLoadType.RxCmd, byData); }

		/// <summary>A packet as the PHY reports it: RxActive, its bytes, then line state J.</summary>
		public RawCapture Packet(params byte[] abyBytes)
		{
			Wait(100).RxCmd(0x1D);
			foreach (byte by in abyBytes) Message(PayLoadType.Data, by);
			return RxCmd(0x0D);
		}

		public RawCapture Token(byte byPid, int i32Address, int i32Endpoint)
		{
			byte byCrc5 = CrcCalculator.CalcCrc5ForTokenPacket((byte)i32Address, (byte)i32Endpoint);
			return Packet(byPid, (byte)(i32Address | ((i32Endpoint & 1) << 7)), (byte)((byCrc5 << 3) | (i32Endpoint >> 1)));
		}

		public RawCapture Sof(int i32FrameNo)
		{
			byte byCrc5 = CrcCalculator.CalcCrc5ForSofPacket((ushort)i32FrameNo);
			return Packet((byte)PacketIdentifier.SOF, (byte)i32FrameNo, (byte)((byCrc5 << 3) | (i32FrameNo >> 8)));
		}

		public RawCapture DataPacket(byte byPid, byte[] abyData)
		{
			ushort ui16Crc16 = CrcCalculator.CalcCrc16ForDataPacket(abyData, (uint)abyData.Length);
			byte[] abyPacket = new byte[abyData.Length + 3];
			abyPacket[0] = byPid;
			abyData.CopyTo(abyPacket, 1);
			abyPacket[abyData.Length + 1] = (byte)ui16Crc16;
			abyPacket[abyData.Length + 2] = (byte)(ui16Crc16 >> 8);
			return Packet(abyPacket);
		}

		public RawCapture Setup(int i32Address, params byte[] abySetup)
		{
			return Token(SETUP, i32Address, 0).DataPacket(DATA0, abySetup).Packet(ACK);
		}

		/// <summary>An IN transaction; no data packet when abyData is null.</summary>
		public RawCapture In(int i32Address, int i32Endpoint, byte byDataPid, byte[] abyData, byte byHandshake)
		{
			Token(IN, i32Address, i32Endpoint);
			if (abyData != null) DataPacket(byDataPid, abyData);
			return Packet(byHandshake);
		}

		public RawCapture Out(int i32Address, int i32Endpoint, byte byDataPid, byte[] abyData, byte byHandshake)
		{
			return Token(OUT, i32Address, i32Endpoint).DataPacket(byDataPid, abyData).Packet(byHandshake);
		}

		/// <summary>A control read: SETUP, the data in 8-byte IN packets from DATA1 on, status OUT.</summary>
		public RawCapture ControlRead(int i32Address, byte[] abySetup, byte[] abyData)
		{
			Setup(i32Address, abySetup);
			for (int i = 0; i < abyData.Length; i += 8)
			{
				byte[] abyChunk = new byte[Math.Min(8, abyData.Length - i)];
				Array.Copy(abyData, i, abyChunk, 0, abyChunk.Length);
				In(i32Address, 0, (i / 8) % 2 == 0 ? DATA1 : DATA0, abyChunk, ACK);
			}
			return Out(i32Address, 0, DATA1, new byte[0], ACK);
		}

		public static byte[] StringDescriptor(string strValue)
		{
			byte[] abyString = Encoding.Unicode.GetBytes(strValue);
			byte[] abyDescriptor = new byte[abyString.Length + 2];
			abyDescriptor[0] = (byte)abyDescriptor.Length;
			abyDescriptor[1] = 3;
			abyString.CopyTo(abyDescriptor, 2);
			return abyDescriptor;
		}

		public static readonly byte[] DeviceDescriptor = { 0x12, 0x01, 0x00, 0x02, 0x00, 0x00, 0x00, 0x08, 0x34, 0x12, 0x78, 0x56, 0x00, 0x01, 0x01, 0x02, 0x00, 0x01 };

		/// <summary>
		/// A sample capture: capture started, a full-speed
		/// connect, a reset, SOFs, SET_ADDRESS(5), GET_DESCRIPTOR(Device) with SOFs between its
		/// stages, the string descriptors 0-2, bulk OUT (endpoint 2) and IN (endpoint 9) with NAK
		/// retries, a PING, an invalid packet, and capture stopped, which is the end marker.
		/// </summary>
		public static RawCapture Sample()
		{
			RawCapture raw = new RawCapture();
			raw.Event(224).Wait(100).RxCmd(0x0D).Wait(60000).Event(15);
			raw.Wait(6000).RxCmd(0x0C).Wait(600000).RxCmd(0x0D);
			raw.Wait(6000).Sof(100).Wait(60000).Sof(101).Wait(60000).Sof(102);
			raw.Setup(0, 0x00, 0x05, 0x05, 0x00, 0x00, 0x00, 0x00, 0x00).In(0, 0, 0, null, NAK).In(0, 0, DATA1, new byte[0], ACK);
			raw.Wait(60000).Sof(103);
			raw.Setup(5, 0x80, 0x06, 0x00, 0x01, 0x00, 0x00, 0x12, 0x00).Wait(60000).Sof(104).In(5, 0, 0, null, NAK);
			for (int i = 0; i < 18; i += 8)
			{
				byte[] abyChunk = new byte[Math.Min(8, 18 - i)];
				Array.Copy(DeviceDescriptor, i, abyChunk, 0, abyChunk.Length);
				raw.In(5, 0, (i / 8) % 2 == 0 ? DATA1 : DATA0, abyChunk, ACK);
			}
			raw.Wait(60000).Sof(105).Out(5, 0, DATA1, new byte[0], ACK);
			raw.ControlRead(5, new byte[] { 0x80, 0x06, 0x00, 0x03, 0x00, 0x00, 0xFF, 0x00 }, new byte[] { 0x04, 0x03, 0x09, 0x04 });
			raw.ControlRead(5, new byte[] { 0x80, 0x06, 0x01, 0x03, 0x09, 0x04, 0xFF, 0x00 }, StringDescriptor("Example Corp"));
			raw.ControlRead(5, new byte[] { 0x80, 0x06, 0x02, 0x03, 0x09, 0x04, 0xFF, 0x00 }, StringDescriptor("Sample Device"));
			raw.Wait(60000).Sof(106);
			byte[] abyBulk = { 1, 2, 3, 4, 5, 6, 7, 8 };
			raw.Out(5, 2, DATA0, abyBulk, NAK).Out(5, 2, DATA0, abyBulk, NAK).Out(5, 2, DATA0, abyBulk, ACK);
			raw.Token(PING, 5, 2).Packet(ACK);
			raw.In(5, 9, 0, null, NAK).In(5, 9, 0, null, NAK).In(5, 9, DATA0, new byte[] { 0xCA, 0xFE, 0xBA, 0xBE }, ACK);
			raw.Packet(0x55, 0xAA);
			raw.Wait(60000).Sof(107);
			return raw.Wait(100).Event(241);
		}
	}
}

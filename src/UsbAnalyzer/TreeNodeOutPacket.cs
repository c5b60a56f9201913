namespace BRIVIREN.UsbAnalyzer
{
	using System.Collections;
	using System.Windows.Forms;
	using System.IO;

	using Infralution.Controls.VirtualTree;



	/// <summary>
	/// Summary description for TreeNodeOutPacket.
	/// </summary>
	public class TreeNodeOutPacket: TreeNodeTokenPacket
	{
		/// <summary>
		/// The token bytes are not read here; InitState loads them on first use.
		/// </summary>
		public TreeNodeOutPacket(BinaryReader brNdsStream,BinaryReader brAtmStream) 
			: base(brNdsStream,brAtmStream)
		{}

		public override void DisplayDetailsPane(Panel detailsPanel)
		{
			// InitState must run first, or the token bytes are still zero and every field decodes
			// as 0.
			InitState();
			
			// get the received Crc5.
			byte theReceivedCrc5 = (byte) (m_byCrcAndEndpHi >> 3);
			

			// get device number
			byte theDeviceAddress = (byte) ( (m_byEndpLoAndAddr & 0x7F) );

			// get endpoint number
			byte theEndpointNumLo = (byte) ((m_byCrcAndEndpHi & 0x07)<<1); 
			// Endpoint bit 0 is the top bit of byte 1, so it is shifted down to the lowest
			// position.
			byte theEndpointNumHi = (byte) (m_byEndpLoAndAddr >> 7);
			byte theEndpointNum = (byte) (theEndpointNumLo | theEndpointNumHi); 
			
			// calc crc5
			byte theCalculatedCrc5 = CrcCalculator.CalcCrc5ForTokenPacket(theDeviceAddress,theEndpointNum);

			// is crc5 valid?
			bool bIsCrc5Valid = (theReceivedCrc5 == theCalculatedCrc5) ? true : false;

			
			// add items to details pane
			ArrayList arrayList = new ArrayList();

			// Column 3 holds the PID byte in decimal and the tooltip holds the same byte in hex
			// (0xE1 = 225).
			arrayList.Add(new DataGridItem(
				"PID",  // col1
				"OUT",	// col2
				"225",  // col 3 - data shown in cell as is
				"E1"		// tooltip	
				));

			// The device row shows the address in decimal and in two-digit hex, e.g. 5 and "05".
			arrayList.Add(new DataGridItem(
				"Device",  // col1
				string.Format("{0}",theDeviceAddress),	// col2(display value)
				string.Format("{0}",theDeviceAddress),	// col 3 - data shown in cell as is
				string.Format("{0:X2}",theDeviceAddress)		// tooltip	
				));

			arrayList.Add(new DataGridItem(
				"Endpoint",  // col1
				string.Format("{0}",theEndpointNum),	//[col2:display same as tooltip] 
				string.Format("{0}",theEndpointNum),
				string.Format("{0:X2}",theEndpointNum)		
				));

			// The received CRC5 is shown even when it does not match, so a corrupted token can
			// still be inspected.
			arrayList.Add(new DataGridItem(
				"CRC-5",  // col1
				bIsCrc5Valid ? "Valid" : "Not valid!",	//[col2= display] 
				string.Format("{0:n0}",theReceivedCrc5),
				string.Format("{0:X2}",theReceivedCrc5)		// tooltip
				));

			new PacketDetailsForm(detailsPanel,arrayList,"OUT Packet Details");

		}
		public override void DisplayHexViewerPane(Panel hexViewerPanel)
		{		
			// A token packet has no data payload, so the hex viewer gets null data.
			new HexViewerForm(hexViewerPanel,null,null);
		}
		public override string _Item
		{
			get
			{
				return "OUT Packet";
			}
		}
		public override string Status
		{
			get
			{
				return "";
			}
		}
		public override string Payload
		{
			get
			{
				return "";
			}
		}

	}

} // end of namespace

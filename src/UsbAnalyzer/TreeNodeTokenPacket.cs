/*
 * Base for token packets that reads their two data bytes lazily from the analyzer stream.
 * InitState seeks to an offset from the node's position, reads two messages and keeps their data
 * bytes. Device and Endpoint call it before unpacking bits, and so do the details panes of the
 * derived IN, OUT, SETUP and PING packets.
 */
namespace BRIVIREN.UsbAnalyzer
{
	using System.Windows.Forms;
	using System.IO;

	using Infralution.Controls.VirtualTree;



	/// <summary>
	/// Summary description for TreeNodeTokenPacket.
	/// </summary>
	public abstract class TreeNodeTokenPacket : TokenPacket
	{		
		/// <summary>
		/// The low seven bits hold the device address; bit 7 is the lowest bit of the endpoint
		/// number.
		/// </summary>
		protected byte m_byEndpLoAndAddr ;
		/// <summary>
		/// The low three bits are the upper endpoint bits; the derived packets read the top five
		/// bits as the received CRC-5.
		/// </summary>
		protected byte m_byCrcAndEndpHi ;

		public TreeNodeTokenPacket(BinaryReader brNdsStream,BinaryReader brAtmStream) 
			: base(brNdsStream,brAtmStream)
		{}
		protected override void InitState()
		{
			// The lock keeps the seek and the two reads together, so no other thread locking the
			// same reader can move its position between them. The m_bInitialized check makes later
			// calls return at once.
			lock (m_brAtmStream)
			{
				if (!m_bInitialized)
				{
					base.InitState();

					// set the stream position to data bytes.
					m_brAtmStream.BaseStream.Position = m_i64NodeAtmStreamPosition + 10 ; 
					// read the bytes of interest from the atm stream and store them
					AnalyzerMessage theEndpLoAndAddrMessage = AnalyzerMessage.CreateFromStream(m_brAtmStream);
					AnalyzerMessage theCrcAndEndpHiMessage  = AnalyzerMessage.CreateFromStream(m_brAtmStream);
					
					if (theEndpLoAndAddrMessage.payLoadType != PayLoadType.Data ||
						theCrcAndEndpHiMessage.payLoadType  != PayLoadType.Data
						)
					{
						// invalid packet.
						if (!theEndpLoAndAddrMessage.IsEndOfStreamMarker() )
						{
							theCrcAndEndpHiMessage.IsEndOfStreamMarker();
						}
					}
					m_byEndpLoAndAddr  = theEndpLoAndAddrMessage.byData ;
					m_byCrcAndEndpHi   = theCrcAndEndpHiMessage.byData ;
					m_bInitialized = true ; 
				}
			}
		}

		public override string Device
		{
			get
			{
				this.InitState();
			
				return string.Format("{0}",
					m_byEndpLoAndAddr & 0x7F);
			}
		}

		public override string Endpoint
		{
			get
			{
				this.InitState();
        
				// Example: m_byCrcAndEndpHi 0x03 and m_byEndpLoAndAddr 0x85 give (3<<1)|1, which
				// is endpoint 7 on device 5.
				byte theEndpointNumLo = (byte) ((m_byCrcAndEndpHi & 0x07)<<1); 
				byte theEndpointNumHi = (byte) (m_byEndpLoAndAddr >> 7);
				byte theEndpointNum = (byte) (theEndpointNumLo | theEndpointNumHi); 
				return string.Format("{0}",
					theEndpointNum);
			}
		}
		public override string Interface
		{
			get
			{
				// Unlike Device and Endpoint, this getter does not call InitState first.
				return m_byInterface.ToString();
			}
		}

	}

} // end of namespace BRIVIREN.

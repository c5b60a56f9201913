/*
 * Abstract base for handshake packet nodes. It passes both readers to the TreeNodeObject
 * constructor, which reads the node record, and adds an empty speed string for derived classes.
 */
using System.IO;
using System.Windows.Forms;
using Infralution.Controls.VirtualTree;

namespace BRIVIREN.UsbAnalyzer
{
	//================================================================================================
	//================================================================================================
	abstract public class HandShakePacket : TreeNodeObject
	{
		//--------------------------------------------------------
		//--------------------------------------------------------
		public HandShakePacket(BinaryReader brNdsStream, BinaryReader brAtmStream)
			: base(brNdsStream, brAtmStream)
		{
		}

		protected string m_strSpeed = "";
	}
}

using System.IO;
using System.Windows.Forms;

namespace BRIVIREN.UsbAnalyzer
{
	/*******************************************************
	*  CLASS **************** DeviceRequest *****************
	********************************************************/
	public abstract class DeviceRequest : TreeNodeObject
	{
		/*******************************************************
		*  CONSTRUCTOR *********** DeviceRequest ***************
		********************************************************/
		public DeviceRequest(BinaryReader brNdsStream, BinaryReader brAtmStream)
			: base(brNdsStream, brAtmStream)	//Constructor
		{}
	}
}

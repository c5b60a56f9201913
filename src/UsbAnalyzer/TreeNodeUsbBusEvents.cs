/*
 * Defines tree nodes for USB bus events, here device connections at low speed and at full or high
 * speed. The constructors pass both readers straight to the TreeNodeObject base and read nothing
 * themselves. For display, each class returns fixed column strings rather than values taken from
 * the streams. It also fills the details pane from an embedded RTF resource and gives the hex
 * viewer pane no data. The two connection classes differ only in their resource name and in the
 * Speed column.
 */
using System.IO;
using System.Windows.Forms;

namespace BRIVIREN.UsbAnalyzer
{
	//================================================================================================
	//================================================================================================
	abstract public class BusEvent : TreeNodeObject
	{
		//--------------------------------------------------------
		//--------------------------------------------------------
		public BusEvent(BinaryReader brNdsStream, BinaryReader brAtmStream) 
			: base(brNdsStream, brAtmStream)
		{
		}
	}
	//================================================================================================
	//================================================================================================
	public class TreeNodeLsDeviceConnection : BusEvent
	{
		//--------------------------------------------------------
		//--------------------------------------------------------
		public TreeNodeLsDeviceConnection(BinaryReader brNdsStream, BinaryReader brAtmStream)
			: base(brNdsStream, brAtmStream)
		{
		}
		//--------------------------------------------------------
		//--------------------------------------------------------
		public override void DisplayDetailsPane(Panel detailsPanel)
		{
			// The details text comes from an embedded RTF resource, so this name must match the
			// resource's namespace and file name.
			string strResName = "BRIVIREN.UsbAnalyzer.Resources.LsDeviceConnection.rtf";
			// The new form is not kept, so its constructor must do all the work of filling
			// detailsPanel; the third argument is the title shown for the pane.
			new RtfDetailsForm(detailsPanel, strResName, "Device Connection");
		}
		
		//--------------------------------------------------------
		//--------------------------------------------------------
		public override void DisplayHexViewerPane(Panel hexViewerPanel)
		{
			// A bus event has no payload bytes, so the hex pane gets no data.
			new HexViewerForm(hexViewerPanel, null, null);
		}
		//--------------------------------------------------------
		//--------------------------------------------------------
		public override string _Item
		{
			// Both connection classes return this same item text, so in the list they can be told
			// apart only by the Speed column.
			get { return "Device Connection"; }
		}
		//--------------------------------------------------------
		//--------------------------------------------------------
		public override string Device
		{
			// A connection event is reported against device address 0.
			get { return "0"; }
		}
		//--------------------------------------------------------
		//--------------------------------------------------------
		public override string Endpoint
		{
			// A connection event has no endpoint, so this column is left blank.
			get { return ""; }
		}
		//--------------------------------------------------------
		//--------------------------------------------------------
		public override string Interface
		{
			// Overridden to blank, because the interface byte read from the stream is not shown
			// for bus events.
			get	{ return ""; }
		}
		//--------------------------------------------------------
		//--------------------------------------------------------
		public override string Status
		{
			// Status is a constant, not derived from the stream, so every connection event lists
			// as OK.
			get { return "OK"; }
		}
		//--------------------------------------------------------
		//--------------------------------------------------------
		public override string Speed
		{
			// Fixed by the event type rather than taken from the link speed read from the stream.
			get	{ return "LS"; }
		}
		//--------------------------------------------------------
		//--------------------------------------------------------
		public override string Payload
		{
			// No payload text, which matches the null data passed to the hex viewer pane.
			get { return ""; }
		}
	}
	//================================================================================================
	//================================================================================================
	public class TreeNodeFsOrHsDeviceConnection : BusEvent
	{
		//--------------------------------------------------------
		//--------------------------------------------------------
		public TreeNodeFsOrHsDeviceConnection(BinaryReader brNdsStream, BinaryReader brAtmStream)
			: base(brNdsStream, brAtmStream)
		{
		}
		//--------------------------------------------------------
		//--------------------------------------------------------
		public override void DisplayDetailsPane(Panel detailsPanel)
		{
			// As in the low-speed class, the name must match the embedded resource exactly; this
			// one selects the full- or high-speed description.
			string strResName = "BRIVIREN.UsbAnalyzer.Resources.FsOrHsDeviceConnection.rtf";
			// The title is the same as in the low-speed class, so the details header alone does
			// not tell the two event types apart.
			new RtfDetailsForm(detailsPanel, strResName, "Device Connection");
		}
		
		//--------------------------------------------------------
		//--------------------------------------------------------
		public override void DisplayHexViewerPane(Panel hexViewerPanel)
		{
			// As with the low-speed event, there are no payload bytes, so both data arguments are
			// null.
			new HexViewerForm(hexViewerPanel, null, null);
		}
		//--------------------------------------------------------
		//--------------------------------------------------------
		public override string _Item
		{
			// Same item text as the low-speed connection.
			get { return "Device Connection"; }
		}
		//--------------------------------------------------------
		//--------------------------------------------------------
		public override string Device
		{
			// Reported against device address 0, as in the low-speed class.
			get { return "0"; }
		}
		//--------------------------------------------------------
		//--------------------------------------------------------
		public override string Endpoint
		{
			// No endpoint applies to a connection event.
			get { return ""; }
		}
		//--------------------------------------------------------
		//--------------------------------------------------------
		public override string Interface
		{
			// Blank for the same reason as in the low-speed class: the interface byte read from
			// the stream is not shown for bus events.
			get	{ return ""; }
		}
		//--------------------------------------------------------
		//--------------------------------------------------------
		public override string Status
		{
			// A constant OK status, as in the low-speed class.
			get { return "OK"; }
		}
		//--------------------------------------------------------
		//--------------------------------------------------------
		public override string Speed
		{
			// One class covers both FS and HS connections, yet it always reports FS.
			get	{ return "FS"; }
		}
		//--------------------------------------------------------
		//--------------------------------------------------------
		public override string Payload
		{
			// No payload text. Every column here except Speed returns the same value as in the
			// low-speed class.
			get { return ""; }
		}
	}
}

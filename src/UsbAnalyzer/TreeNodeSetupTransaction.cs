namespace BRIVIREN.UsbAnalyzer
{
	using System;
	using System.Collections;
	using System.Windows.Forms;
	using System.IO;

	using Infralution.Controls.VirtualTree;


	/// <summary>
	/// Summary description for TreeNodeSetupTransaction.
	/// </summary>
	public class TreeNodeSetupTransaction: Transaction
	{
		public TreeNodeSetupTransaction(BinaryReader brNdsStream,BinaryReader brAtmStream) 
			: base (brNdsStream,brAtmStream)
		{}
		/// <summary>
		/// The timestamp is the first child's, normally the SETUP token, so the transaction sorts
		/// at its start.
		/// </summary>
		public override long GetRawTimestamp()
		{
			TreeNodeObject theFirstTreeNodeChild = (TreeNodeObject)ChildTreeNodes[0] ;
			return theFirstTreeNodeChild.GetRawTimestamp();
		}
		/// <summary>
		/// The stream position is the first child's, so selecting the transaction points at where
		/// it begins.
		/// </summary>
		public override long GetNodeAtmStreamPosition()
		{
			TreeNodeObject theFirstTreeNodeChild = (TreeNodeObject)ChildTreeNodes[0] ;
			return theFirstTreeNodeChild.GetNodeAtmStreamPosition();
		}
		/// <summary>
		/// The eight setup bytes from the DATA0 child are decoded into bmRequestType fields, then
		/// the request, value, index and length.
		/// </summary>
		public override void DisplayDetailsPane(Panel detailsPanel)
		{		
			// add items to details pane
			ArrayList arrayList = new ArrayList();

			// get payload
			byte[] thePayLoad = GetPayLoadBytes(); 
			
			// With no DATA0 child the payload is empty, so a single placeholder row is shown and
			// no bytes are indexed.
			if (thePayLoad.Length == 0)
			{
				arrayList.Add(new DataGridItem("No Data Available","0","0","0"));
				new PacketDetailsForm(detailsPanel,arrayList,"SETUP Transaction Details");
				return;
			}


			// get:  RequestType:  Recipient
			byte requestType_Recipient = 0 ;
			// The low 5 bits of byte 0 are the recipient. The values 4 to 31 fall into the
			// "Reserved" row.
			requestType_Recipient = (byte) (thePayLoad[0] & 0x1F);
			switch(requestType_Recipient)
			{
				case 0 :
					arrayList.Add(new DataGridItem("RequestType.Recipient","Device","0","00")); 
					break;
				case 1 :
					arrayList.Add(new DataGridItem("RequestType.Recipient","Interface","1","01")); 
					break;
				case 2 :
					arrayList.Add(new DataGridItem("RequestType.Recipient","Endpoint","2","02")); 
					break;
				case 3 :
					arrayList.Add(new DataGridItem("RequestType.Recipient","Other","3","03")); 
					break;
				default:
					arrayList.Add(new DataGridItem("RequestType.Recipient","Reserved",string.Format("{0}",requestType_Recipient),string.Format("{0:X2}",requestType_Recipient))); 
					break;
			}
			

			// get:  RequestType:  Type	
			byte requestType_Type = 0 ;
			// Bits 5-6 of byte 0 give a 2-bit type, so the four cases cover every value and no
			// default is needed.
			requestType_Type = (byte) (thePayLoad[0] >> 5 & 0x03);
			switch(requestType_Type)
			{
				case 0 :
					arrayList.Add(new DataGridItem("RequestType.Type","Standard","0","00")); 
					break;
				case 1 :
					arrayList.Add(new DataGridItem("RequestType.Type","Class","1","01")); 
					break;
				case 2 :
					arrayList.Add(new DataGridItem("RequestType.Type","Vendor","2","02")); 
					break;
				case 3 :
					arrayList.Add(new DataGridItem("RequestType.Type","Reserved","3","03")); 
					break;
			}


			// RequestType:  Direction
			byte requestType_Direction = 0 ;
			// Bit 7 is the direction, e.g. 0x80 gives 1, "Device to host". Only 0 and 1 are
			// possible.
			requestType_Direction = (byte) (thePayLoad[0] >> 7);
			switch(requestType_Direction)
			{
				case 0 :
					arrayList.Add(new DataGridItem("RequestType.Direction","Host to device","0","00")); 
					break;
				case 1 :
					arrayList.Add(new DataGridItem("RequestType.Direction","Device to host","1","01")); 
					break;
			}


			byte request, 
				indexLo,indexHi,
				valueLo,valueHi,
				lengthLo,lengthHi;

			// From here on the payload must be at least 8 bytes; a shorter non-empty payload
			// throws IndexOutOfRange.
			request = thePayLoad[1];

			valueLo				 = thePayLoad[2];
			valueHi				 = thePayLoad[3];
			indexLo				 = thePayLoad[4];
			indexHi				 = thePayLoad[5];
			lengthLo			 = thePayLoad[6];
			lengthHi			 = thePayLoad[7];

			// The words are little-endian, e.g. bytes 2 and 3 of 0x00 and 0x01 give value 0x0100 =
			// 256.
			ushort value  =	(ushort)((valueHi) << 8 | valueLo); 
			ushort index  =	(ushort)((indexHi) << 8 | indexLo); 
			ushort length =	(ushort)((lengthHi) << 8 | lengthLo); 
			
			// Class and vendor requests have no standard meaning here, so their raw request,
			// value, index and length are shown and the method returns early.
			if (requestType_Type != 0)
			{
				arrayList.Add(new DataGridItem(
					"Request",  // col1
					string.Format("{0}",request),	// col2(display value)
					string.Format("{0}",request),	// col 3 - data shown in cell as is
					string.Format("{0:X2}",request)		// tooltip	
					));
				arrayList.Add(new DataGridItem(
					"Value",  // col1
					string.Format("{0}",value),	// col2(display value)
					string.Format("{0}",value),	// col 3 - data shown in cell as is
					string.Format("{0:X4}",value)		// tooltip	
					));
				arrayList.Add(new DataGridItem(
					"Index",  // col1
					string.Format("{0}",index),	// col2(display value)
					string.Format("{0}",index),	// col 3 - data shown in cell as is
					string.Format("{0:X4}",index)		// tooltip	
					));
				arrayList.Add(new DataGridItem(
					"Length",  // col1
					string.Format("{0}",length),	// col2(display value)
					string.Format("{0}",length),	// col 3 - data shown in cell as is
					string.Format("{0:X4}",length)		// tooltip	
					));
				new PacketDetailsForm(detailsPanel,arrayList,"SETUP Transaction Details");
				return;
			}

			//  Request
			switch(request)
			{
				case 0  :
					arrayList.Add(new DataGridItem("Request","Get Status","0","00")); 
					break;
				case 1  :
					arrayList.Add(new DataGridItem("Request","Clear Feature","1","01")); 
					break;
				case 2  :
					arrayList.Add(new DataGridItem("Request","Reserved","2","02")); 
					break;
				case 3  :
					arrayList.Add(new DataGridItem("Request","Set Feature","3","03")); 
					break;
				case 4  :
					arrayList.Add(new DataGridItem("Request","Reserved","4","04")); 
					break;
				case 5  :
					arrayList.Add(new DataGridItem("Request","Set Address","5","05")); 
					break;
				case 6  :
					arrayList.Add(new DataGridItem("Request","Get Descriptor","6","06")); 
					break;
				case 7  :
					arrayList.Add(new DataGridItem("Request","Set Descriptor","7","07")); 
					break;
				case 8  :
					arrayList.Add(new DataGridItem("Request","Get Configuration","8","08")); 
					break;
				case 9  :
					arrayList.Add(new DataGridItem("Request","Set Configuration","9","09")); 
					break;
				case 10  :
					arrayList.Add(new DataGridItem("Request","Get Interface","10","0A")); 
					break;
				case 11  :
					arrayList.Add(new DataGridItem("Request","Set Interface","11","0B")); 
					break;
				case 12  :
					arrayList.Add(new DataGridItem("Request","Synch Frame","12","0C")); 
					break;
				default:
					arrayList.Add(new DataGridItem("Request","Unknown",string.Format("{0}",request),string.Format("{0:X2}",request))); 
					break;
			}

			//  Value
			switch(request)
			{
				case Common.USB_REQUEST_GET_STATUS:
					switch(requestType_Recipient)
					{
						case Common.USB_REQUEST_RECIPIENT_INTERFACE:
							arrayList.Add(new DataGridItem(
								"Value",  // col1
								string.Format("Interface {0}",value),	// col2(display value)
								string.Format("{0}",value),	// col 3 - data shown in cell as is
								string.Format("{0:X4}",value)		// tooltip	
								)); 
							break;
						case Common.USB_REQUEST_RECIPIENT_ENDPOINT:
							arrayList.Add(new DataGridItem(
								"Value",  // col1
								string.Format("Endpoint {0:X2}",value),	// col2(display value)
								string.Format("{0}",value),	// col 3 - data shown in cell as is
								string.Format("{0:X4}",value)		// tooltip	
								)); 
							break;
						default:
							arrayList.Add(new DataGridItem(
								"Value",  // col1
								string.Format("{0}",value),	// col2(display value)
								string.Format("{0}",value),	// col 3 - data shown in cell as is
								string.Format("{0:X4}",value)		// tooltip	
								)); 
							break;
					}
					break;
				case Common.USB_REQUEST_CLEAR_FEATURE:
				case Common.USB_REQUEST_SET_FEATURE:
					
					// For Clear and Set Feature, the feature selector is the low byte of value.
					byte featureSelector = thePayLoad[2];
					switch(featureSelector)
					{
						case Common.USB_REQUEST_FEATURE_ENDPOINT_HALT:
							arrayList.Add(new DataGridItem(
								"Value",  // col1
								string.Format("{0}","Endpoint Halt"),	// col2(display value)
								string.Format("{0}",value),	// col 3 - data shown in cell as is
								string.Format("{0:X4}",value)		// tooltip	
								)); 
							break;
						case Common.USB_REQUEST_FEATURE_DEVICE_REMOTE_WAKEUP:
							arrayList.Add(new DataGridItem(
								"Value",  // col1
								string.Format("{0}","Device Remote Wakeup"),	// col2(display value)
								string.Format("{0}",value),	// col 3 - data shown in cell as is
								string.Format("{0:X4}",value)		// tooltip	
								)); 
							break;
						case Common.USB_REQUEST_FEATURE_TEST_MODE:
							arrayList.Add(new DataGridItem(
								"Value",  // col1
								string.Format("{0}","Test Mode"),	// col2(display value)
								string.Format("{0}",value),	// col 3 - data shown in cell as is
								string.Format("{0:X4}",value)		// tooltip	
								)); 
							break;
						default:
							arrayList.Add(new DataGridItem(
								"Value",  // col1
								string.Format("{0}","Unknown"),	// col2(display value)
								string.Format("{0}",value),	// col 3 - data shown in cell as is
								string.Format("{0:X4}",value)		// tooltip	
								)); 
							break;
					} // end switch featureSelector
					break;
				case Common.USB_REQUEST_SET_ADDRESS:
					arrayList.Add(new DataGridItem(
						"Value",  // col1
						string.Format("Address {0}",value),	// col2(display value)
						string.Format("{0}",value),	// col 3 - data shown in cell as is
						string.Format("{0:X4}",value)		// tooltip	
						)); 
					break;
				case Common.USB_REQUEST_GET_DESCRIPTOR:
				case Common.USB_REQUEST_SET_DESCRIPTOR:
					
					// For Get and Set Descriptor, the high byte of value is the descriptor type
					// and the low byte (payload[2]) is the descriptor index.
					byte descriptorType = thePayLoad[3];
					switch(descriptorType)
					{
						case Common.USB_DEVICE_DESCRIPTOR_TYPE:
							arrayList.Add(new DataGridItem(
								"Value",  // col1
								string.Format("{0}","Device"),	// col2(display value)
								string.Format("{0}",value),	// col 3 - data shown in cell as is
								string.Format("{0:X4}",value)		// tooltip	
								)); 
							break;
						case Common.USB_CONFIGURATION_DESCRIPTOR_TYPE:
							arrayList.Add(new DataGridItem(
								"Value",  // col1
								string.Format("Configuration {0}",thePayLoad[2]),	// col2(display value)
								string.Format("{0}",value),	// col 3 - data shown in cell as is
								string.Format("{0:X4}",value)		// tooltip	
								)); 
							break;
						case Common.USB_STRING_DESCRIPTOR_TYPE:
							arrayList.Add(new DataGridItem(
								"Value",  // col1
								string.Format("String {0}",thePayLoad[2]),	// col2(display value)
								string.Format("{0}",value),	// col 3 - data shown in cell as is
								string.Format("{0:X4}",value)		// tooltip	
								)); 
							break;
						case Common.USB_DEVICE_QUALIFIER_DESCRIPTOR_TYPE:
							arrayList.Add(new DataGridItem(
								"Value",  // col1
								string.Format("{0}","Device Qualifier"),	// col2(display value)
								string.Format("{0}",value),	// col 3 - data shown in cell as is
								string.Format("{0:X4}",value)		// tooltip	
								)); 
							break;
						default:
							arrayList.Add(new DataGridItem(
								"Value",  // col1
								string.Format("{0}","Unknown"),	// col2(display value)
								string.Format("{0}",value),	// col 3 - data shown in cell as is
								string.Format("{0:X4}",value)		// tooltip	
								)); 
							break;
					}
					break;
				case Common.USB_REQUEST_GET_CONFIGURATION:
				case Common.USB_REQUEST_SET_CONFIGURATION:
					arrayList.Add(new DataGridItem(
						"Value",  // col1
						string.Format("Configuration {0}",thePayLoad[2]),	// col2(display value)
						string.Format("{0}",value),	// col 3 - data shown in cell as is
						string.Format("{0:X4}",value)		// tooltip	
						)); 
					break;
				case Common.USB_REQUEST_GET_INTERFACE:
					arrayList.Add(new DataGridItem(
						"Value",  // col1
						"Value",	// col2(display value)
						string.Format("{0}",value),	// col 3 - data shown in cell as is
						string.Format("{0:X4}",value)		// tooltip	
						)); 
					break;
				case Common.USB_REQUEST_SET_INTERFACE:
					arrayList.Add(new DataGridItem(
						"Value",  // col1
						string.Format("Alternate Setting {0}",value),	// col2(display value)
						string.Format("{0}",value),	// col 3 - data shown in cell as is
						string.Format("{0:X4}",value)		// tooltip	
						)); 
					break;
				case Common.USB_REQUEST_SYNCH_FRAME:
					arrayList.Add(new DataGridItem(
						"Value",  // col1
						"Synch Frame",	// col2(display value)
						string.Format("{0}",value),	// col 3 - data shown in cell as is
						string.Format("{0:X4}",value)		// tooltip	
						)); 
					break;
				default:
					arrayList.Add(new DataGridItem(
						"Value",  // col1
						string.Format("{0}","Unknown"),	// col2(display value)
						string.Format("{0}",value),	// col 3 - data shown in cell as is
						string.Format("{0:X4}",value)		// tooltip	
						)); 
					break;
			}

			// Index
			switch(request)
			{
				case Common.USB_REQUEST_GET_STATUS:
					switch(requestType_Recipient)
					{
						case Common.USB_REQUEST_RECIPIENT_INTERFACE:
							arrayList.Add(new DataGridItem(
								"Index",  // col1
								string.Format("Interface {0}",index),	// col2(display value)
								string.Format("{0}",index),	// col 3 - data shown in cell as is
								string.Format("{0:X4}",index)		// tooltip	
								)); 
							break;
						case Common.USB_REQUEST_RECIPIENT_ENDPOINT:
							arrayList.Add(new DataGridItem(
								"Index",  // col1
								string.Format("Endpoint {0:X2}",index),	// col2(display value)
								string.Format("{0}",index),	// col 3 - data shown in cell as is
								string.Format("{0:X4}",index)		// tooltip	
								)); 
							break;
						default:
							arrayList.Add(new DataGridItem(
								"Index",  // col1
								string.Format("{0}",index),	// col2(display value)
								string.Format("{0}",index),	// col 3 - data shown in cell as is
								string.Format("{0:X4}",index)		// tooltip	
								)); 
							break;
					}
					break;
				case Common.USB_REQUEST_CLEAR_FEATURE:
				case Common.USB_REQUEST_SET_FEATURE:
					switch(requestType_Recipient)
					{
						case Common.USB_REQUEST_RECIPIENT_INTERFACE:
							arrayList.Add(new DataGridItem(
								"Index",  // col1
								string.Format("Interface {0}",index),	// col2(display value)
								string.Format("{0}",index),	// col 3 - data shown in cell as is
								string.Format("{0:X4}",index)		// tooltip	
								)); 
							break;
						case Common.USB_REQUEST_RECIPIENT_ENDPOINT:
							// Only the low 4 bits of index are shown for an endpoint, e.g. 0x0081
							// is shown as "Endpoint 1".
							arrayList.Add(new DataGridItem(
								"Index",  // col1
								string.Format("Endpoint {0:X1}",(index & 0x0F)),	// col2(display value)
								string.Format("{0}",index),	// col 3 - data shown in cell as is
								string.Format("{0:X4}",index)		// tooltip	
								)); 
							break;
						default:
							arrayList.Add(new DataGridItem(
								"Index",  // col1
								string.Format("{0}",index),	// col2(display value)
								string.Format("{0}",index),	// col 3 - data shown in cell as is
								string.Format("{0:X4}",index)		// tooltip	
								)); 
							break;
					}
					break;
				case Common.USB_REQUEST_SET_ADDRESS:
					arrayList.Add(new DataGridItem(
						"Index",  // col1
						string.Format("{0}",index),	// col2(display value)
						string.Format("{0}",index),	// col 3 - data shown in cell as is
						string.Format("{0:X4}",index)		// tooltip	
						)); 
					break;
				case Common.USB_REQUEST_GET_DESCRIPTOR:
				case Common.USB_REQUEST_SET_DESCRIPTOR:
					byte descriptorType = thePayLoad[3];
					// For string descriptors the index field holds a language ID. Index 0 is shown
					// raw; other values are looked up by name.
					if (descriptorType == Common.USB_STRING_DESCRIPTOR_TYPE)
					{
						if (index == 0)
						{
							arrayList.Add(new DataGridItem(
								"Index",  // col1
								string.Format("{0}",index),	// col2(display value)
								string.Format("{0}",index),	// col 3 - data shown in cell as is
								string.Format("{0:X4}",index)		// tooltip	
								));
						}
						else
						{
							// The language table is read from a text file in the install
							// directory, and a new decoder is built on every call to this pane.
							string thePath = ApplicationState.InstallDirectory + @"\usb_langids.txt";
							
							LanguageIdDecoder languageIdDecoder = new LanguageIdDecoder(thePath);
							string language =  languageIdDecoder.GetLanguageFromLangId(index);
							arrayList.Add(new DataGridItem(
								"Index",  // col1
								language,	// col2(display value)
								string.Format("{0}",index),	// col 3 - data shown in cell as is
								string.Format("{0:X4}",index)		// tooltip	
								)); 
						}
					}
					else
					{
						arrayList.Add(new DataGridItem(
							"Index",  // col1
							string.Format("{0}",index),	// col2(display value)
							string.Format("{0}",index),	// col 3 - data shown in cell as is
							string.Format("{0:X4}",index)		// tooltip	
							)); 
					} 
					break;
				case Common.USB_REQUEST_GET_CONFIGURATION:
				case Common.USB_REQUEST_SET_CONFIGURATION:
					arrayList.Add(new DataGridItem(
						"Index",  // col1
						string.Format("{0}",index),	// col2(display value)
						string.Format("{0}",index),	// col 3 - data shown in cell as is
						string.Format("{0:X4}",index)		// tooltip	
						)); 
					break;
				case Common.USB_REQUEST_GET_INTERFACE:
				case Common.USB_REQUEST_SET_INTERFACE:
					arrayList.Add(new DataGridItem(
						"Index",  // col1
						string.Format("Interface {0}",index),	// col2(display value)
						string.Format("{0}",index),	// col 3 - data shown in cell as is
						string.Format("{0:X4}",index)		// tooltip	
						)); 
					break;
				case Common.USB_REQUEST_SYNCH_FRAME:
					arrayList.Add(new DataGridItem(
						"Index",  // col1
						string.Format("Endpoint {0:X2}",index),	// col2(display value)
						string.Format("{0}",index),	// col 3 - data shown in cell as is
						string.Format("{0:X4}",index)		// tooltip	
						));
					break;
				default:
					arrayList.Add(new DataGridItem(
						"Index",  // col1
						"Unknown",	// col2(display value)
						string.Format("{0}",index),	// col 3 - data shown in cell as is
						string.Format("{0:X4}",index)		// tooltip	
						)); 
					break;
			}

			//  Length
			arrayList.Add(new DataGridItem(
					"Length",  // col1
					string.Format("{0}",length),	// col2(display value)
					string.Format("{0}",length),	// col 3 - data shown in cell as is
					string.Format("{0:X4}",length)		// tooltip	
					));

			new PacketDetailsForm(detailsPanel,arrayList,"SETUP Transaction Details");
		}
		public override void DisplayHexViewerPane(Panel hexViewerPanel)
		{		
			// Unlike the token nodes, the hex viewer here shows the setup bytes of the DATA0
			// child, or an empty array when there is none.
			new HexViewerForm(hexViewerPanel,GetPayLoadBytes(),null);
		}
		public override string _Item
		{
			get
			{
				return "SETUP Transaction ";
			}
		}
		public override string Device
		{
			get
			{
				// The first SETUP token child supplies the device. Without one, an empty string is
				// shown.
				foreach (TreeNodeObject theChildNode in ChildTreeNodes)
				{
						if (theChildNode is TreeNodeSetupPacket)
						{
							return theChildNode.Device ;
						}
				}
				return "";
			}
		}
		public override string Endpoint
		{
			get
			{
				foreach (TreeNodeObject theChildNode in ChildTreeNodes)
				{
						if (theChildNode is TreeNodeSetupPacket)
						{
							return theChildNode.Endpoint ;
						}
				}
				return "";
			}
		}
		public override string Interface
		{
			get
			{
				foreach (TreeNodeObject theChildNode in ChildTreeNodes)
				{
					if (theChildNode is TreeNodeSetupPacket)
					{
						return theChildNode.Interface ;
					}
				}
				return "";
			}
		}
		public override string Status
		{
			get
			{
				foreach (TreeNodeObject theChildNode in ChildTreeNodes)
				{
					// Status comes from the first ACK or NAK handshake child. Without either, the
					// transaction is shown as "Incomplete".
					if (theChildNode is TreeNodeAckPacket || theChildNode is TreeNodeNakPacket)
					{
						return theChildNode.Status ;
					}
				}
				return "Incomplete";
			}
		}
		public override string Speed
		{
			get
			{
				// A PRE packet ahead of the SETUP token marks a low-speed transfer, so "LS" wins
				// over the token's own speed.
				foreach (TreeNodeObject theChildNode in ChildTreeNodes)
				{
					if (theChildNode is TreeNodePrePacket)
					{
						return "LS" ;
					}
					if (theChildNode is TreeNodeSetupPacket)
					{
						return theChildNode.Speed ;
					}
				}
				return "";
				
			}
		}
		public override string Payload
		{
			get
			{
				// Only the first DATA0 child is used; it holds the eight setup bytes.
				foreach (object theChildNode in ChildTreeNodes)
				{
					if (theChildNode is TreeNodeData0Packet)
					{
						TreeNodeData0Packet theData0Node = (TreeNodeData0Packet) theChildNode;
						return theData0Node.Payload ;
					}
				}
				return "No data";
			}
		}
		public override string Time
		{
			get
			{
				TreeNodeObject tnoFirstChildNode = (TreeNodeObject)ChildTreeNodes[0] ;
				return tnoFirstChildNode.Time;
				
			}

		}
		/// <summary>
		/// This returns the setup bytes of the first DATA0 child, or an empty array (never null)
		/// when there is none.
		/// </summary>
		public  override byte[] GetPayLoadBytes()
		{
			foreach (object theChildNode in ChildTreeNodes)
			{
				if (theChildNode is TreeNodeData0Packet)
				{
					TreeNodeData0Packet theData0Node = (TreeNodeData0Packet) theChildNode;
					return theData0Node.GetPayLoadBytes() ;
				}
			}
			return new byte[0];
		}
		public TransferDirection TransferDirection
		{
			get
			{
				foreach (object theChildNode in ChildTreeNodes)
				{
					if (theChildNode is TreeNodeData0Packet)
					{
						TreeNodeData0Packet theData0Node = (TreeNodeData0Packet) theChildNode;
						byte[] thePayLoad =  theData0Node.GetPayLoadBytes();
						// Bit 7 of bmRequestType gives the direction, e.g. 0x80 means
						// DeviceToHost. This throws if the DATA0 payload is empty.
						return (((thePayLoad[0] & 0x80) == 0x80 )? TransferDirection.DeviceToHost : TransferDirection.HostToDevice);
					}
				}

				return TransferDirection.None ;
			}
		}
		public ushort TransferLength
		{
			get
			{
				// None means there is no DATA0 child, so the length is 0 and no bytes are read.
				if (TransferDirection == TransferDirection.None )
				{
					return 0;
				}
				foreach (object theChildNode in ChildTreeNodes)
				{
					if (theChildNode is TreeNodeData0Packet)
					{
						TreeNodeData0Packet theData0Node = (TreeNodeData0Packet) theChildNode;
						byte[] thePayLoad =  theData0Node.GetPayLoadBytes();

						// wLength is little-endian in bytes 6-7, e.g. 0x12 and 0x00 give 18. This
						// needs a payload of at least 8 bytes.
						byte lengthHi = thePayLoad[7]; 
						byte lengthLo = thePayLoad[6];
						return (ushort)((lengthHi) << 8 | lengthLo);
					}
				}
				return 0;
			}
		}
	}

} // end of namespace

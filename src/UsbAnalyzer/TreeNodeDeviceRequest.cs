/*
 * Models one USB control transfer as a tree node whose first child is the setup transaction and
 * whose later children are the IN and OUT transactions that follow it. Most members read the setup
 * packet bytes from that first child: the _Item label, the details pane and the string-descriptor
 * branch decode bmRequestType, bRequest, wValue and wIndex from them, while position, timestamp,
 * device, endpoint, interface, speed and time are passed straight through from that child.
 * GetPayLoadBytes joins the data bytes of the acknowledged transactions that run in the setup
 * packet's direction. The payload text, hex viewer, descriptor decoder and status decoder all work
 * on that joined array. Status depends on the exact label text from _Item and on the status of the
 * last child, and nothing is cached, so each call rebuilds its bytes from the children.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Infralution.Controls;

namespace BRIVIREN.UsbAnalyzer
{
   /// <summary>
   /// Most members index ChildTreeNodes[0] and cast it to TreeNodeSetupTransaction, so they assume
   /// at least one child exists and that the first one is a setup transaction; an explicit cast
   /// throws InvalidCastException otherwise.
   /// </summary>
   public class TreeNodeDeviceRequest : DeviceRequest
   {  
		#region Constructors
      /// <summary>
      /// Hands both readers to DeviceRequest unchanged; this class declares no fields of its own,
      /// so everything it reports comes from its child nodes.
      /// </summary>
      public TreeNodeDeviceRequest(BinaryReader brNdsStream, BinaryReader brAtmStream) : base(brNdsStream, brAtmStream){}
      #endregion

      #region Public Functions
      /// <summary>
      /// The request reports the stream position of its first child, so it is located where its
      /// setup stage begins.
      /// </summary>
      public override long GetNodeAtmStreamPosition()
      {
         TreeNodeObject tno = (TreeNodeObject) this.ChildTreeNodes[0];
         return tno.GetNodeAtmStreamPosition();
      }

      /// <summary>
      /// Likewise takes the raw timestamp of the first child, so the request is timed by its setup
      /// stage rather than by any later transaction.
      /// </summary>
      public override long GetRawTimestamp()
      {
         TreeNodeObject tno = (TreeNodeObject) this.ChildTreeNodes[0];
         return tno.GetRawTimestamp();
      }

      /// <summary>
      /// Chooses what to show from the setup packet alone. An empty packet gives the
      /// unknown-request text, and class and vendor requests get fixed text. Standard requests are
      /// dispatched on bRequest, with Get Status and Get/Set Descriptor decoding the data-stage
      /// bytes. A bRequest that matches no case builds no form and leaves the panel as it was.
      /// </summary>
      public override void DisplayDetailsPane(Panel detailsPanel)
      {
         TreeNodeSetupTransaction setupTransaction = (TreeNodeSetupTransaction) this.ChildTreeNodes[0];
         byte[] abySetupPacket = setupTransaction.GetPayLoadBytes();
         string rtfResourceName;

         // An empty setup packet cannot be decoded further, since every later step indexes bytes 0
         // and 1.
         if (abySetupPacket.Length == 0)
         {
            // We got a bad setup packet
            rtfResourceName = "BRIVIREN.UsbAnalyzer.Resources.UnknownDeviceRequest.rtf";
            new RtfDetailsForm(detailsPanel, rtfResourceName, "Unknown Device Request");
      
            return;
         }

         // Bits 6 and 5 of bmRequestType give the request type. Example: 0xC0 shifted right by 5
         // is 6, and 6 & 0x03 is 2; 0x21 gives 1 and 0x80 gives 0.
         byte bRequestType = (byte) ((abySetupPacket[0] >> 5) & 0x03);

         // Only Class and Vendor return here; any other type value falls through to the bRequest
         // switch below and is treated as a standard request.
         switch(bRequestType)
         {
            case (byte) RequestType.Class:
               rtfResourceName = "BRIVIREN.UsbAnalyzer.Resources.ClassSpecific.rtf";
               new RtfDetailsForm(detailsPanel, rtfResourceName, "Class-specific Device Request");
               return;

            case (byte) RequestType.Vendor:
               rtfResourceName = "BRIVIREN.UsbAnalyzer.Resources.VendorSpecific.rtf";
               new RtfDetailsForm(detailsPanel, rtfResourceName, "Vendor-specific Device Request");
               return;
         }

         // We were left with just standard requests
         switch(abySetupPacket[1])
         {
            // The low five bits of bmRequestType name the recipient and are cast to Recipient for
            // the status decoder. Example: 0x82 & 0x1F is 2, and 0x80 & 0x1F is 0.
            case Common.USB_REQUEST_GET_STATUS:
               m_DisplayStatus(detailsPanel, (Recipient) (abySetupPacket[0] & 0x1F));
               return;

            case Common.USB_REQUEST_CLEAR_FEATURE:
               rtfResourceName = "BRIVIREN.UsbAnalyzer.Resources.ClearFeature.rtf";
               new RtfDetailsForm(detailsPanel, rtfResourceName, "Clear Feature Device Request");
               return;

            case Common.USB_REQUEST_SET_FEATURE:
               rtfResourceName = "BRIVIREN.UsbAnalyzer.Resources.SetFeature.rtf";
               new RtfDetailsForm(detailsPanel, rtfResourceName, "Set Feature Device Request");
               return;

            case Common.USB_REQUEST_GET_CONFIGURATION:
               rtfResourceName = "BRIVIREN.UsbAnalyzer.Resources.GetConfiguration.rtf";
               new RtfDetailsForm(detailsPanel, rtfResourceName, "Get Configuration Device Request");
               return;

            case Common.USB_REQUEST_GET_INTERFACE:
               rtfResourceName = "BRIVIREN.UsbAnalyzer.Resources.GetInterface.rtf";
               new RtfDetailsForm(detailsPanel, rtfResourceName, "Get Interface Device Request");
               return;

            case Common.USB_REQUEST_SET_INTERFACE:
               rtfResourceName = "BRIVIREN.UsbAnalyzer.Resources.SetInterface.rtf";
               new RtfDetailsForm(detailsPanel, rtfResourceName, "Set Interface Device Request");
               return;

            case Common.USB_REQUEST_SYNCH_FRAME:
               rtfResourceName = "BRIVIREN.UsbAnalyzer.Resources.SynchFrame.rtf";
               new RtfDetailsForm(detailsPanel, rtfResourceName, "Synch Frame Device Request");
               return;

            case Common.USB_REQUEST_SET_CONFIGURATION:
               rtfResourceName = "BRIVIREN.UsbAnalyzer.Resources.SetConfiguration.rtf";
               new RtfDetailsForm(detailsPanel, rtfResourceName, "Set Configuration Device Request");
               return;

            case Common.USB_REQUEST_SET_ADDRESS:
               rtfResourceName = "BRIVIREN.UsbAnalyzer.Resources.SetAddress.rtf";
               new RtfDetailsForm(detailsPanel, rtfResourceName, "Set Address Device Request");
               return;

            // Both Get and Set Descriptor land here. The decoder reads the descriptor from the
            // data-stage bytes, not from the setup packet, so a Set Descriptor's OUT data is shown
            // the same way as a Get Descriptor's IN data.
            case Common.USB_REQUEST_GET_DESCRIPTOR:
            case Common.USB_REQUEST_SET_DESCRIPTOR:
               m_DisplayDescriptor(detailsPanel);
               return;

         }
      }

      /// <summary>
      /// Shows the joined data-stage bytes from GetPayLoadBytes, not the setup packet, with the
      /// inherited HighlightRange.
      /// </summary>
      public override void DisplayHexViewerPane(Panel hexViewerPanel)
      {
         new HexViewerForm(hexViewerPanel, this.GetPayLoadBytes(), this.HighlightRange);
      }

      #endregion

      #region Private Functions
      /// <summary>
      /// Decodes one descriptor from the data-stage bytes by its bDescriptorType in byte 1. Device,
      /// string and device qualifier descriptors each fill a single PacketDetailsForm.
      /// Configuration and other-speed configuration go to the walker, which handles a chain of
      /// descriptors.
      /// </summary>
      private void m_DisplayDescriptor(Panel detailsPanel)
      {
         byte[] abyDescriptor = GetPayLoadBytes();
         ArrayList gridItems = new ArrayList();

         // bLength and bDescriptorType need two bytes. With fewer, a single placeholder row is
         // shown instead of indexing past the array; this covers, for example, a request for which
         // no acknowledged data was collected.
         if (abyDescriptor.Length < 2)
         {
            gridItems.Add(new DataGridItem("Insufficient Descriptor Data", "0", "0", "0"));
            new PacketDetailsForm(detailsPanel, gridItems, "Insufficient Descriptor Data");
            return;
         }
	
         // The type comes from the returned data, not from wValue in the setup packet, so the
         // decoded form matches the bytes that were actually captured.
         switch(abyDescriptor[1]) // Descriptor type
         {
            case Common.USB_DEVICE_DESCRIPTOR_TYPE:
               // Besides the bytes, the descriptor parser is given a path to the usb.if file under
               // the install directory.
               DeviceDescriptor deviceDescriptor = new DeviceDescriptor(abyDescriptor, ApplicationState.InstallDirectory + "\\usb.if");

               // NumberOfInitializedFields gates each row, and row n appears only when the count
               // exceeds n, so the grid lists only as many fields as the parser reports
               // initialized. Example: a count of 7 shows bLength through bMaxPacketSize0 and
               // stops before idVendor.
               if (deviceDescriptor.NumberOfInitializedFields > 0) gridItems.Add(new DataGridItem("bLength", deviceDescriptor.Length_Value, deviceDescriptor.Length_Decimal, deviceDescriptor.Length_Hex));
               if (deviceDescriptor.NumberOfInitializedFields > 1) gridItems.Add(new DataGridItem("bDescriptorType", deviceDescriptor.DescriptorType_Value, deviceDescriptor.DescriptorType_Decimal, deviceDescriptor.DescriptorType_Hex));
               if (deviceDescriptor.NumberOfInitializedFields > 2) gridItems.Add(new DataGridItem("bcdUSB", deviceDescriptor.BcdUsb_Value, deviceDescriptor.BcdUsb_Decimal, deviceDescriptor.BcdUsb_Hex));
               if (deviceDescriptor.NumberOfInitializedFields > 3) gridItems.Add(new DataGridItem("bDeviceClass", deviceDescriptor.DeviceClass_Value, deviceDescriptor.DeviceClass_Decimal, deviceDescriptor.DeviceClass_Hex));
               if (deviceDescriptor.NumberOfInitializedFields > 4) gridItems.Add(new DataGridItem("bDeviceSubClass", deviceDescriptor.DeviceSubClass_Value, deviceDescriptor.DeviceSubClass_Decimal, deviceDescriptor.DeviceSubClass_Hex));
               if (deviceDescriptor.NumberOfInitializedFields > 5) gridItems.Add(new DataGridItem("bDeviceProtocol", deviceDescriptor.DeviceProtocol_Value, deviceDescriptor.DeviceProtocol_Decimal, deviceDescriptor.DeviceProtocol_Hex));
               if (deviceDescriptor.NumberOfInitializedFields > 6) gridItems.Add(new DataGridItem("bMaxPacketSize0", deviceDescriptor.MaxPacketSize0_Value, deviceDescriptor.MaxPacketSize0_Decimal, deviceDescriptor.MaxPacketSize0_Hex));
               if (deviceDescriptor.NumberOfInitializedFields > 7) gridItems.Add(new DataGridItem("idVendor", deviceDescriptor.IdVendor_Value, deviceDescriptor.IdVendor_Decimal, deviceDescriptor.IdVendor_Hex));
               if (deviceDescriptor.NumberOfInitializedFields > 8) gridItems.Add(new DataGridItem("idProduct", deviceDescriptor.IdProduct_Value, deviceDescriptor.IdProduct_Decimal, deviceDescriptor.IdProduct_Hex));
               if (deviceDescriptor.NumberOfInitializedFields > 9) gridItems.Add(new DataGridItem("bcdDevice", deviceDescriptor.BcdDevice_Value, deviceDescriptor.BcdDevice_Decimal, deviceDescriptor.BcdDevice_Hex));
               if (deviceDescriptor.NumberOfInitializedFields > 10) gridItems.Add(new DataGridItem("iManufacturer", deviceDescriptor.IManufacturer_Value, deviceDescriptor.IManufacturer_Decimal, deviceDescriptor.IManufacturer_Hex));
               if (deviceDescriptor.NumberOfInitializedFields > 11) gridItems.Add(new DataGridItem("iProduct", deviceDescriptor.IProduct_Value, deviceDescriptor.IProduct_Decimal, deviceDescriptor.IProduct_Hex));
               if (deviceDescriptor.NumberOfInitializedFields > 12) gridItems.Add(new DataGridItem("iSerialNumber", deviceDescriptor.ISerialNumber_Value, deviceDescriptor.ISerialNumber_Decimal, deviceDescriptor.ISerialNumber_Hex));
               if (deviceDescriptor.NumberOfInitializedFields > 13) gridItems.Add(new DataGridItem("bNumConfigurations", deviceDescriptor.NumConfigurations_Value, deviceDescriptor.NumConfigurations_Decimal, deviceDescriptor.NumConfigurations_Hex));

               new PacketDetailsForm(detailsPanel, gridItems, "Device Descriptor Details");
               return;

            // A configuration blob is followed by interface, endpoint and other descriptors, so
            // these bytes are walked descriptor by descriptor instead of being decoded as one
            // record.
            case Common.USB_CONFIGURATION_DESCRIPTOR_TYPE:
            case Common.USB_OTHER_SPEED_CONFIGURATION_DESCRIPTOR_TYPE:
               m_DisplayConfigurationDescriptor(detailsPanel, abyDescriptor);
               return;

            case Common.USB_STRING_DESCRIPTOR_TYPE:
               // String descriptors also need the descriptor index, which is byte 2 (the low byte
               // of wValue) of the setup packet. The language-ID table and a text string share the
               // STRING type, and only that index tells them apart.
               TreeNodeSetupTransaction setupTransaction = (TreeNodeSetupTransaction) this.ChildTreeNodes[0];
               byte[] setupPacket = setupTransaction.GetPayLoadBytes();

               if (setupPacket[2] == Common.USB_STRING_DESCRIPTOR_LANGUAGE_ID_INDEX)
               {
                  // The parser returns parallel name, decimal and hex arrays, which the loop below
                  // indexes with the same i. The decimal and hex arrays must therefore hold at
                  // least as many entries as Languages.
                  StringDescriptorZero stringDescriptorZero = new StringDescriptorZero(abyDescriptor);

                  gridItems.Add(new DataGridItem("bLength", stringDescriptorZero.Length_Value, stringDescriptorZero.Length_Decimal, stringDescriptorZero.Length_Hex));
                  gridItems.Add(new DataGridItem("bDescriptorType", stringDescriptorZero.DescriptorType_Value, stringDescriptorZero.DescriptorType_Decimal, stringDescriptorZero.DescriptorType_Hex));

                  string[] Languages            = stringDescriptorZero.Languages;
                  string[] LanguageIds_Decimal  = stringDescriptorZero.LanguageIds_Decimal;
                  string[] LanguageIds_Hex      = stringDescriptorZero.LanguageIds_Hex;

                  // Each language entry becomes one row, labelled wLANGID[0], wLANGID[1] and so
                  // on.
                  for (byte i=0; i<Languages.Length; i++)
                     gridItems.Add(new DataGridItem(String.Format("wLANGID[{0}]", i), Languages[i], LanguageIds_Decimal[i], LanguageIds_Hex[i]));

                  new PacketDetailsForm(detailsPanel, gridItems, "String Descriptor Details");
               }
               else
               {
                  // Any other index is treated as a text string descriptor.
                  UnicodeStringDescriptor unicodeStringDescriptor = new UnicodeStringDescriptor(abyDescriptor);

                  gridItems.Add(new DataGridItem("bLength", unicodeStringDescriptor.Length_Value, unicodeStringDescriptor.Length_Decimal, unicodeStringDescriptor.Length_Hex));
                  gridItems.Add(new DataGridItem("bDescriptorType", unicodeStringDescriptor.DescriptorType_Value, unicodeStringDescriptor.DescriptorType_Decimal, unicodeStringDescriptor.DescriptorType_Hex));
                  // The bString row is added only when the decoded text is non-empty, so a
                  // descriptor that holds just its two header bytes shows two rows.
                  if (unicodeStringDescriptor.String_Value.Length > 0) gridItems.Add(new DataGridItem("bString", unicodeStringDescriptor.String_Value, unicodeStringDescriptor.String_Decimal, unicodeStringDescriptor.String_Hex));

                  new PacketDetailsForm(detailsPanel, gridItems, "String Descriptor Details");
               }
               return;

            case Common.USB_DEVICE_QUALIFIER_DESCRIPTOR_TYPE:
               // Same gating as the device descriptor, with row n shown when the count exceeds n;
               // a count of 9 shows every row through bReserved.
               DeviceQualifierDescriptor deviceQualifierDescriptor = new DeviceQualifierDescriptor(abyDescriptor);

               if (deviceQualifierDescriptor.NumberOfInitializedFields > 0) gridItems.Add(new DataGridItem("bLength", deviceQualifierDescriptor.Length_Value, deviceQualifierDescriptor.Length_Decimal, deviceQualifierDescriptor.Length_Hex));
               if (deviceQualifierDescriptor.NumberOfInitializedFields > 1) gridItems.Add(new DataGridItem("bDescriptorType", deviceQualifierDescriptor.DescriptorType_Value, deviceQualifierDescriptor.DescriptorType_Decimal, deviceQualifierDescriptor.DescriptorType_Hex));
               if (deviceQualifierDescriptor.NumberOfInitializedFields > 2) gridItems.Add(new DataGridItem("bBcdUsb", deviceQualifierDescriptor.BcdUsb_Value, deviceQualifierDescriptor.BcdUsb_Decimal, deviceQualifierDescriptor.BcdUsb_Hex));
               if (deviceQualifierDescriptor.NumberOfInitializedFields > 3) gridItems.Add(new DataGridItem("bDeviceClass", deviceQualifierDescriptor.DeviceClass_Value, deviceQualifierDescriptor.DeviceClass_Decimal, deviceQualifierDescriptor.DeviceClass_Hex));
               if (deviceQualifierDescriptor.NumberOfInitializedFields > 4) gridItems.Add(new DataGridItem("bDeviceSubClass", deviceQualifierDescriptor.DeviceSubClass_Value, deviceQualifierDescriptor.DeviceSubClass_Decimal, deviceQualifierDescriptor.DeviceSubClass_Hex));
               if (deviceQualifierDescriptor.NumberOfInitializedFields > 5) gridItems.Add(new DataGridItem("bDeviceProtocol", deviceQualifierDescriptor.DeviceProtocol_Value, deviceQualifierDescriptor.DeviceProtocol_Decimal, deviceQualifierDescriptor.DeviceProtocol_Hex));
               if (deviceQualifierDescriptor.NumberOfInitializedFields > 6) gridItems.Add(new DataGridItem("bMaxPacketSize0", deviceQualifierDescriptor.MaxPacketSize0_Value, deviceQualifierDescriptor.MaxPacketSize0_Decimal, deviceQualifierDescriptor.MaxPacketSize0_Hex));
               if (deviceQualifierDescriptor.NumberOfInitializedFields > 7) gridItems.Add(new DataGridItem("bNumConfigurations", deviceQualifierDescriptor.NumConfigurations_Value, deviceQualifierDescriptor.NumConfigurations_Decimal, deviceQualifierDescriptor.NumConfigurations_Hex));
               if (deviceQualifierDescriptor.NumberOfInitializedFields > 8) gridItems.Add(new DataGridItem("bReserved", deviceQualifierDescriptor.Reserved_Value, deviceQualifierDescriptor.Reserved_Decimal, deviceQualifierDescriptor.Reserved_Hex));

               new PacketDetailsForm(detailsPanel, gridItems, "Device Qualifier Descriptor Details");
               return;

            default:
               // Any other descriptor type, from either a Get or a Set Descriptor request, gets
               // fixed explanatory text and no decoded fields.
               string rtfResourceName = "BRIVIREN.UsbAnalyzer.Resources.UnknownGetDescriptorRequest.rtf";
               new RtfDetailsForm(detailsPanel, rtfResourceName, "Unknown Get Descriptor Request");
               return;
         }
      }

      /// <summary>
      /// Walks a buffer of back-to-back descriptors, creating one ConfigurationDetailsForm per
      /// descriptor on the panel, then stacks the panel's controls from the top down. Each pass
      /// decodes the descriptor at the front of the buffer and then trims that descriptor off using
      /// its bLength.
      /// </summary>
      private void m_DisplayConfigurationDescriptor(Panel detailsPanel, byte[] abyDescriptorData)
      {
         ArrayList gridItems;
         int nPositionTop = 0;

         // The panel is emptied first because the stacking loop at the end positions every control
         // the panel holds. Without this, earlier content would be laid out together with the new
         // forms.
         detailsPanel.Controls.Clear();

         // Two bytes are the minimum needed to read bLength and bDescriptorType; a trailing single
         // byte ends the walk.
         while(abyDescriptorData.Length >= 2)
         {
            byte bDescriptorType = abyDescriptorData[1];
            switch(bDescriptorType)
            {
               case Common.USB_CONFIGURATION_DESCRIPTOR_TYPE:
               case Common.USB_OTHER_SPEED_CONFIGURATION_DESCRIPTOR_TYPE:
                  // Each descriptor parser is handed the whole remaining buffer, not just bLength
                  // bytes, so it also sees the descriptors that follow.
                  ConfigurationDescriptor configuration = new ConfigurationDescriptor(abyDescriptorData);
                  gridItems = new ArrayList();
                  if (configuration.NumberOfInitializedFields > 0) gridItems.Add(new DataGridItem("Length", configuration.Length_Value, configuration.Length_Decimal, configuration.Length_Hex));
                  if (configuration.NumberOfInitializedFields > 1) gridItems.Add(new DataGridItem("DescriptorType", configuration.DescriptorType_Value, configuration.DescriptorType_Decimal, configuration.DescriptorType_Hex));
                  if (configuration.NumberOfInitializedFields > 2) gridItems.Add(new DataGridItem("TotalLength", configuration.TotalLength_Value, configuration.TotalLength_Decimal, configuration.TotalLength_Hex));
                  if (configuration.NumberOfInitializedFields > 3) gridItems.Add(new DataGridItem("NumInterfaces", configuration.NumInterfaces_Value, configuration.NumInterfaces_Decimal, configuration.NumInterfaces_Hex));
                  if (configuration.NumberOfInitializedFields > 4) gridItems.Add(new DataGridItem("ConfigurationValue", configuration.ConfigurationValue_Value, configuration.ConfigurationValue_Decimal, configuration.ConfigurationValue_Hex));
                  if (configuration.NumberOfInitializedFields > 5) gridItems.Add(new DataGridItem("Configuration", configuration.Configuration_Value, configuration.Configuration_Decimal, configuration.Configuration_Hex));
                  // The four attribute rows and the MaxPower row share one gate, so all five
                  // appear together once the count exceeds 6.
                  if (configuration.NumberOfInitializedFields > 6)
                  {
                     gridItems.Add(new DataGridItem("Attributes.Reserved", configuration.Attributes_Reserved1_Value, configuration.Attributes_Reserved1_Decimal, configuration.Attributes_Reserved1_Hex));
                     gridItems.Add(new DataGridItem("Attributes.SelfPowered", configuration.Attributes_SelfPowered_Value, configuration.Attributes_SelfPowered_Decimal, configuration.Attributes_SelfPowered_Hex));
                     gridItems.Add(new DataGridItem("Attributes.RemoteWakeup", configuration.Attributes_RemoteWakeup_Value, configuration.Attributes_RemoteWakeup_Decimal, configuration.Attributes_RemoteWakeup_Hex));
                     gridItems.Add(new DataGridItem("Attributes.Reserved", configuration.Attributes_Reserved2_Value, configuration.Attributes_Reserved2_Decimal, configuration.Attributes_Reserved2_Hex));
                     gridItems.Add(new DataGridItem("Attributes.MaxPower", configuration.MaxPower_Value, configuration.MaxPower_Decimal, configuration.MaxPower_Hex));
                  }

                  // The title follows the current descriptor's own type, so an other-speed
                  // configuration is labelled as such; its interfaces and endpoints get their own
                  // titles in later passes.
                  new ConfigurationDetailsForm(detailsPanel, gridItems, (abyDescriptorData[1] == Common.USB_CONFIGURATION_DESCRIPTOR_TYPE) ? "Configuration Descriptor Details"
                                                                                                                                              : "Other_Speed_Configuration Descriptor Details");

                  break;

               // Interface rows are gated one field at a time; a count of 9 shows all nine rows
               // through Interface.
               case Common.USB_INTERFACE_DESCRIPTOR_TYPE:
                  InterfaceDescriptor intface = new InterfaceDescriptor(abyDescriptorData);
                  gridItems = new ArrayList();
                  if (intface.NumberOfInitializedFields > 0) gridItems.Add(new DataGridItem("Length", intface.Length_Value, intface.Length_Decimal, intface.Length_Hex));
                  if (intface.NumberOfInitializedFields > 1) gridItems.Add(new DataGridItem("DescriptorType", intface.DescriptorType_Value, intface.DescriptorType_Decimal, intface.DescriptorType_Hex));
                  if (intface.NumberOfInitializedFields > 2) gridItems.Add(new DataGridItem("InterfaceNumber", intface.InterfaceNumber_Value, intface.InterfaceNumber_Decimal, intface.InterfaceNumber_Hex));
                  if (intface.NumberOfInitializedFields > 3) gridItems.Add(new DataGridItem("AlternateSetting", intface.AlternateSetting_Value, intface.AlternateSetting_Decimal, intface.AlternateSetting_Hex));
                  if (intface.NumberOfInitializedFields > 4) gridItems.Add(new DataGridItem("NumEndpoints", intface.NumEndpoints_Value, intface.NumEndpoints_Decimal, intface.NumEndpoints_Hex));
                  if (intface.NumberOfInitializedFields > 5) gridItems.Add(new DataGridItem("InterfaceClass", intface.InterfaceClass_Value, intface.InterfaceClass_Decimal, intface.InterfaceClass_Hex));
                  if (intface.NumberOfInitializedFields > 6) gridItems.Add(new DataGridItem("InterfaceSubclass", intface.InterfaceSubClass_Value, intface.InterfaceSubClass_Decimal, intface.InterfaceSubClass_Hex));
                  if (intface.NumberOfInitializedFields > 7) gridItems.Add(new DataGridItem("InterfaceProtocol", intface.InterfaceProtocol_Value, intface.InterfaceProtocol_Decimal, intface.InterfaceProtocol_Hex));
                  if (intface.NumberOfInitializedFields > 8) gridItems.Add(new DataGridItem("Interface", intface.Interface_Value, intface.Interface_Decimal, intface.Interface_Hex));

                  new ConfigurationDetailsForm(detailsPanel, gridItems, "Interface Descriptor Details");
                  break;

               case Common.USB_ENDPOINT_DESCRIPTOR_TYPE:
                  EndpointDescriptor endpoint = new EndpointDescriptor(abyDescriptorData);
                  gridItems = new ArrayList();
                  if (endpoint.NumberOfInitializedFields > 0) gridItems.Add(new DataGridItem("Length", endpoint.Length_Value, endpoint.Length_Decimal, endpoint.Length_Hex));
                  if (endpoint.NumberOfInitializedFields > 1) gridItems.Add(new DataGridItem("DescriptorType", endpoint.DescriptorType_Value, endpoint.DescriptorType_Decimal, endpoint.DescriptorType_Hex));
                  if (endpoint.NumberOfInitializedFields > 2) gridItems.Add(new DataGridItem("EndpointAddress", endpoint.EndpointAddress_Value, endpoint.EndpointAddress_Decimal, endpoint.EndpointAddress_Hex));
                  // The four bmAttributes sub-fields appear together once the count exceeds 3,
                  // ahead of MaxPacketSize and Interval.
                  if (endpoint.NumberOfInitializedFields > 3)
                  {
                     gridItems.Add(new DataGridItem("Attributes.TransferType", endpoint.Attributes_TransferType_Value, endpoint.Attributes_TransferType_Decimal, endpoint.Attributes_TransferType_Hex));
                     gridItems.Add(new DataGridItem("Attributes.SynchronizationType", endpoint.Attributes_SynchronizationType_Value, endpoint.Attributes_SynchronizationType_Decimal, endpoint.Attributes_SynchronizationType_Hex));
                     gridItems.Add(new DataGridItem("Attributes.UsageType", endpoint.Attributes_UsageType_Value, endpoint.Attributes_UsageType_Decimal, endpoint.Attributes_UsageType_Hex));
                     gridItems.Add(new DataGridItem("Attributes.Reserved", endpoint.Attributes_Reserved_Value, endpoint.Attributes_Reserved_Decimal, endpoint.Attributes_Reserved_Hex));
                  }
                  if (endpoint.NumberOfInitializedFields > 4) gridItems.Add(new DataGridItem("MaxPacketSize", endpoint.MaxPacketSize_Value, endpoint.MaxPacketSize_Decimal, endpoint.MaxPacketSize_Hex));
                  if (endpoint.NumberOfInitializedFields > 5) gridItems.Add(new DataGridItem("Interval", endpoint.Interval_Value, endpoint.Interval_Decimal, endpoint.Interval_Hex));


                  new ConfigurationDetailsForm(detailsPanel, gridItems, "Endpoint Descriptor Details");
                  break;

               case Common.USB_OTG_DESCRIPTOR_TYPE:
                  // OTG descriptors are decoded only when the licence flag is set. Otherwise they
                  // get the same header-plus-raw-bytes listing used for unrecognised types.
                  if (LicenseManager.OtgFeatureEnabled == true)
                  {
                     OtgDescriptor otgDescriptor = new OtgDescriptor(abyDescriptorData);
                     gridItems = new ArrayList();
                     if (otgDescriptor.NumberOfInitializedFields > 0) gridItems.Add(new DataGridItem("Length", otgDescriptor.Length_Value, otgDescriptor.Length_Decimal, otgDescriptor.Length_Hex));
                     if (otgDescriptor.NumberOfInitializedFields > 1) gridItems.Add(new DataGridItem("DescriptorType", otgDescriptor.DescriptorType_Value, otgDescriptor.DescriptorType_Decimal, otgDescriptor.DescriptorType_Hex));
                     if (otgDescriptor.NumberOfInitializedFields > 2)
                     {
                        gridItems.Add(new DataGridItem("Attributes.Reserved", otgDescriptor.Attributes_Reserved_Value, otgDescriptor.Attributes_Reserved_Decimal, otgDescriptor.Attributes_Reserved_Hex));
                        gridItems.Add(new DataGridItem("Attributes.HNP Support", otgDescriptor.Attributes_HnpSupport_Value, otgDescriptor.Attributes_HnpSupport_Decimal, otgDescriptor.Attributes_HnpSupport_Hex));
                        gridItems.Add(new DataGridItem("Attributes.SRP Support", otgDescriptor.Attributes_SrpSupport_Value, otgDescriptor.Attributes_SrpSupport_Decimal, otgDescriptor.Attributes_SrpSupport_Hex));
                     }

                     new ConfigurationDetailsForm(detailsPanel, gridItems, "OTG Descriptor Details");
                     break;
                  }
                  else
                  {
                     // Default to just show the descriptor as an unknown descriptor.
                     UnknownDescriptor unknownDescriptor = new UnknownDescriptor(abyDescriptorData);
                     gridItems = new ArrayList();

                     gridItems.Add(new DataGridItem("Length", unknownDescriptor.Length_Value, unknownDescriptor.Length_Decimal, unknownDescriptor.Length_Hex));
                     gridItems.Add(new DataGridItem("DescriptorType", unknownDescriptor.DescriptorType_Value, unknownDescriptor.DescriptorType_Decimal, unknownDescriptor.DescriptorType_Hex));
         
                     byte[] rawData = unknownDescriptor.GetRawData();
                     foreach (byte b in rawData)
                     {
                        // Each raw byte gets its own Data row, with hex text in the value and hex
                        // columns and n0 decimal text in the decimal column. Example: byte 10
                        // gives value 0A, decimal 10 and hex 0A.
                        string strDecValue = String.Format("{0:n0}", b);
                        string strHexValue = String.Format("{0:X2}", b);
                        gridItems.Add(new DataGridItem("Data", strHexValue, strDecValue, strHexValue));
                     }

                     new ConfigurationDetailsForm(detailsPanel, gridItems, "Class-specific Descriptor Details");
                     break;
                  }

               default:
                  // Default to just show the descriptor as an unknown descriptor.
                  UnknownDescriptor unknownDescriptor1 = new UnknownDescriptor(abyDescriptorData);
                  gridItems = new ArrayList();

                  // Unrecognised types are shown as their header plus one row per raw byte under a
                  // class-specific title. The walk then continues past them by bLength like any
                  // other descriptor.
                  gridItems.Add(new DataGridItem("Length", unknownDescriptor1.Length_Value, unknownDescriptor1.Length_Decimal, unknownDescriptor1.Length_Hex));
                  gridItems.Add(new DataGridItem("DescriptorType", unknownDescriptor1.DescriptorType_Value, unknownDescriptor1.DescriptorType_Decimal, unknownDescriptor1.DescriptorType_Hex));
         
                  byte[] rawData1 = unknownDescriptor1.GetRawData();
                  foreach (byte b in rawData1)
                  {
                     string strDecValue = String.Format("{0:n0}", b);
                     string strHexValue = String.Format("{0:X2}", b);
                     gridItems.Add(new DataGridItem("Data", strHexValue, strDecValue, strHexValue));
                  }

                  new ConfigurationDetailsForm(detailsPanel, gridItems, "Class-specific Descriptor Details");
                  break;
            }

            // Advances to the next descriptor in the configuration blob. The step is bLength,
            // clamped to the bytes left, so a bLength larger than the data cannot read past the
            // end. Example: with 9 bytes left and bLength 9, length is 9 and remaining is 0, so the
            // loop stops. With 25 bytes left and bLength 9, the next 16 bytes become the new
            // buffer.
            uint length = (uint)Math.Min(abyDescriptorData[0], abyDescriptorData.Length);
            uint remaining = (uint)(abyDescriptorData.Length - length);
            
            // A zero bLength would leave the buffer unchanged and loop forever, so it ends the
            // walk, as does reaching the end of the data.
            if (length == 0 || remaining == 0) break;

            // The tail is copied into a new array so the next descriptor starts at index 0, both
            // for the parsers and for the checks above.
            byte[] abyTemp = new byte[remaining];
            Array.Copy(abyDescriptorData, length, abyTemp, 0, remaining);
            abyDescriptorData = abyTemp;
         }

         // Stacks the controls in the panel's control order by their heights. Example: heights
         // 120, 80 and 60 give tops 0, 120 and 200.
         foreach(Control c in detailsPanel.Controls)
         {
            c.Top = nPositionTop;
            nPositionTop += c.Height;
         }
      }

      /// <summary>
      /// Decodes the two-byte Get Status reply for the recipient taken from the setup packet. Only
      /// byte 0 carries decoded bits for a device or an endpoint; the interface and unknown cases
      /// list both bytes raw.
      /// </summary>
      private void m_DisplayStatus(Panel detailsPanel, Recipient recipient)
      {
         byte[] abyStatusPayload = GetPayLoadBytes();
         ArrayList gridItems = new ArrayList();

         // Fewer than two bytes means no complete reply was collected, so a placeholder row is
         // shown instead of indexing past the array.
         if (abyStatusPayload.Length < 2)
         {
            gridItems.Add(new DataGridItem("Insufficient Status Data", "0", "0", "0"));
            new PacketDetailsForm(detailsPanel, gridItems, "Insufficient Status Data");
            return;
         }

         switch (recipient)
         {
            case Recipient.Device:
               {
                  // Bit 0 is self-powered and bit 1 is remote wakeup. Example: 0x03 shows both as
                  // Enabled, while 0x02 shows self-powered Disabled and remote wakeup Enabled.
                  bool bSelfPowered = (abyStatusPayload[0] & 0x01) == 0x01;
                  bool bRemoteWakeup = (abyStatusPayload[0] & 0x02) == 0x02;

                  gridItems.Add(new DataGridItem("Self Powered", bSelfPowered ? "Enabled" : "Disabled", String.Format("{0}", (abyStatusPayload[0] & 0x01)), String.Format("{0:X2}", (abyStatusPayload[0] & 0x01))));
                  // The decimal and hex columns show the masked bit in place, so a set remote
                  // wakeup bit appears as 2 and 02, not as 1.
                  gridItems.Add(new DataGridItem("Remote Wakeup", bRemoteWakeup ? "Enabled" : "Disabled", String.Format("{0}", (abyStatusPayload[0] & 0x02)), String.Format("{0:X2}", (abyStatusPayload[0] & 0x02))));

                  new PacketDetailsForm(detailsPanel, gridItems, "Device Status Details");
               }
               break;

            case Recipient.Interface:
               // Interface status has no decoded bits, so both bytes are listed with their hex
               // text repeated in the value column.
               gridItems.Add(new DataGridItem("Reserved 0", String.Format("{0:X2}", abyStatusPayload[0]), String.Format("{0}", abyStatusPayload[0]), String.Format("{0:X2}", abyStatusPayload[0])));
               gridItems.Add(new DataGridItem("Reserved 1", String.Format("{0:X2}", abyStatusPayload[1]), String.Format("{0}", abyStatusPayload[1]), String.Format("{0:X2}", abyStatusPayload[1])));

               new PacketDetailsForm(detailsPanel, gridItems, "Interface Status Details");
               break;

            case Recipient.Endpoint:
               {
                  // Only bit 0 (halt) is decoded; byte 1 is not shown for endpoints.
                  bool bHalt = (abyStatusPayload[0] & 0x01) == 0x01;

                  gridItems.Add(new DataGridItem("Halt", bHalt ? "1" : "0", String.Format("{0}", (abyStatusPayload[0] & 0x01)), String.Format("{0:X2}", (abyStatusPayload[0] & 0x01))));

                  new PacketDetailsForm(detailsPanel, gridItems, "Endpoint Status Details");
               }
               break;

            default:
               // Recipients other than device, interface and endpoint get both bytes listed raw.
               gridItems.Add(new DataGridItem("Byte 0", String.Format("{0:X2}", abyStatusPayload[0]), String.Format("{0}", abyStatusPayload[0]), String.Format("{0:X2}", abyStatusPayload[0])));
               gridItems.Add(new DataGridItem("Byte 1", String.Format("{0:X2}", abyStatusPayload[1]), String.Format("{0}", abyStatusPayload[1]), String.Format("{0:X2}", abyStatusPayload[1])));
               new PacketDetailsForm(detailsPanel, gridItems, "Unknown Status Details");
               break;
         }
      }
      #endregion

      #region Properties
      /// <summary>
      /// Builds the one-line label from the setup packet alone, so it is available even when no
      /// data stage was captured. Status compares against one of these exact strings, so changing
      /// the Get Descriptor: Device text also changes what Status reports.
      /// </summary>
      public override String _Item
      {
         get
         {
            TreeNodeSetupTransaction setupTransaction = (TreeNodeSetupTransaction) this.ChildTreeNodes[0];
            byte[] abySetupPacket = setupTransaction.GetPayLoadBytes();

            // A missing or empty setup packet gives the generic label before any byte is indexed.
            if (abySetupPacket == null || abySetupPacket.Length == 0)
            {
               return "Device Request (Unknown)";
            }

            // Uses the same request-type extraction as the details pane, from bits 6 and 5 of
            // bmRequestType. Example: 0x80 gives 0, and 0x40 gives 2.
            int nRequestType = (abySetupPacket[0] >> 5) & 3;
            switch(nRequestType)
            {
               case (int) RequestType.Class:
                  return "Device Request (Class-specific)";
               case (int) RequestType.Vendor:
                  return "Device Request (Vendor-specific)";
               case (int) RequestType.Standard:
               {
                  byte bRequest = abySetupPacket[1];
                  switch (bRequest)
                  {
                     case Common.USB_REQUEST_GET_STATUS:
                        // The low five bits of bmRequestType pick the recipient; for example, 0x81
                        // & 0x1F is 1.
                        switch(abySetupPacket[0] & 0x1F)
                        {
                           case Common.USB_REQUEST_RECIPIENT_DEVICE:
                              return "Device Request (Get Status: Device)";
                           case Common.USB_REQUEST_RECIPIENT_INTERFACE:
                              return "Device Request (Get Status: Interface)";
                           case Common.USB_REQUEST_RECIPIENT_ENDPOINT:
                              return "Device Request (Get Status: Endpoint)";
                           default:
                              return "Device Request (Get Status: Unknown)";
                        }

                     case Common.USB_REQUEST_CLEAR_FEATURE:
                        // The feature selector is byte 2, the low byte of wValue. The recipient is
                        // not consulted, so a selector gets the same name whatever it is addressed
                        // to.
                        byte selector = abySetupPacket[2];
                        switch (selector)
                        {
                           case Common.USB_REQUEST_FEATURE_ENDPOINT_HALT:
                              return "Device Request (Clear Feature: Endpoint Halt)";
                           case Common.USB_REQUEST_FEATURE_DEVICE_REMOTE_WAKEUP:
                              return "Device Request (Clear Feature: Device Remote Wakeup)";
                           case Common.USB_REQUEST_FEATURE_TEST_MODE:
                              return "Device Request (Clear Feature: Test Mode)";

                           default:
                              return "Device Request (Clear Feature: Unknown)";
                        }

                     case Common.USB_REQUEST_SET_FEATURE:
                        byte bFeature = abySetupPacket[2];
                        switch(bFeature)
                        {
                           // The three OTG selectors are named only when the licence flag is set.
                           // Otherwise they read as Unknown, matching how OTG descriptors are
                           // shown in the details pane.
                           case Common.USB_REQUEST_FEATURE_DEVICE_OTG_B_HNP_ENABLE:
                              if (LicenseManager.OtgFeatureEnabled == true)
                                 return "Device Request (Set Feature: b_hnp_enable)";
                              else
                                 return "Device Request (Set Feature: Unknown)";            

                           case Common.USB_REQUEST_FEATURE_DEVICE_OTG_A_HNP_SUPPORT:
                              if (LicenseManager.OtgFeatureEnabled == true)
                                 return "Device Request (Set Feature: a_hnp_support)";
                              else
                                 return "Device Request (Set Feature: Unknown)"; 

                           case Common.USB_REQUEST_FEATURE_DEVICE_OTG_A_ALT_HNP_SUPPORT:
                              if (LicenseManager.OtgFeatureEnabled == true)
                                 return "Device Request (Set Feature: a_alt_hnp_support)";
                              else
                                 return "Device Request (Set Feature: Unknown)"; 

                           case Common.USB_REQUEST_FEATURE_DEVICE_REMOTE_WAKEUP:
                              return "Device Request (Set Feature: Device Remote Wakeup)";

                           case Common.USB_REQUEST_FEATURE_ENDPOINT_HALT:
                              return "Device Request (Set Feature: Endpoint Halt)";

                           case Common.USB_REQUEST_FEATURE_TEST_MODE:
                              return "Device Request (Set Feature: Test Mode)";

                           default:
                              return "Device Request (Set Feature: Unknown)";
                        }

                     case Common.USB_REQUEST_SET_ADDRESS:
                        // The new address is byte 2, the low byte of wValue. Example: the packet
                        // 00 05 07 00 00 00 00 00 gives Set Address: 7.
                        return String.Format("Device Request (Set Address: {0})", abySetupPacket[2]);

                     case Common.USB_REQUEST_GET_DESCRIPTOR:
                     {
                        // Get Descriptor keeps the type in byte 3 (the high byte of wValue) and
                        // the index in byte 2, which is why the configuration and string labels
                        // print byte 2.
                        byte bDescriptorType = abySetupPacket[3];
                        switch(bDescriptorType)
                        {
                           case Common.USB_DEVICE_DESCRIPTOR_TYPE:
                              return "Device Request (Get Descriptor: Device)";

                           case Common.USB_CONFIGURATION_DESCRIPTOR_TYPE:
                              return String.Format("Device Request (Get Descriptor: Configuration {0})", abySetupPacket[2]);

                           case Common.USB_STRING_DESCRIPTOR_TYPE:
                              return String.Format("Device Request (Get Descriptor: String {0})", abySetupPacket[2]);

                           case Common.USB_DEVICE_QUALIFIER_DESCRIPTOR_TYPE:
                              return "Device Request (Get Descriptor: Device Qualifier)";

                           case Common.USB_OTHER_SPEED_CONFIGURATION_DESCRIPTOR_TYPE:
                              return "Device Request (Get Descriptor: Other_Speed_Configuration)";

                           default:
                              return "Device Request (Get Descriptor: Unknown)";
                        }
                     }

                     case Common.USB_REQUEST_SET_DESCRIPTOR:
                        // Set Descriptor names only the device, configuration and string types;
                        // any other type reads as Unknown.
                        switch (abySetupPacket[3])
                        {
                           case Common.USB_DEVICE_DESCRIPTOR_TYPE:
                              return "Device Request (Set Descriptor - Device)";

                           case Common.USB_CONFIGURATION_DESCRIPTOR_TYPE:
                              return String.Format("Device Request (Set Descriptor: Configuration {0})", abySetupPacket[2]);

                           case Common.USB_STRING_DESCRIPTOR_TYPE:
                              return String.Format("Device Request (Set Descriptor: String {0})", abySetupPacket[2]);

                           default:
                              return "Device Request (Set Descriptor: Unknown)";
                        }

                     case Common.USB_REQUEST_GET_CONFIGURATION:
                        return String.Format("Device Request (Get Configuration {0})", abySetupPacket[2]);

                     case Common.USB_REQUEST_SET_CONFIGURATION:
                        // Set Configuration takes the configuration value from byte 2, the low
                        // byte of wValue.
                        return String.Format("Device Request (Set Configuration {0})", abySetupPacket[2]);

                     case Common.USB_REQUEST_GET_INTERFACE:
                        // Byte 4 is the low byte of wIndex. It holds the interface number for Get
                        // and Set Interface and the endpoint for Synch Frame.
                        return String.Format("Device Request (Get Interface {0})", abySetupPacket[4]);

                     case Common.USB_REQUEST_SET_INTERFACE:
                        return String.Format("Device Request (Set Interface {0})", abySetupPacket[4]);

                     case Common.USB_REQUEST_SYNCH_FRAME:
                        return String.Format("Device Request (Synch Frame {0})", abySetupPacket[4]);

                     default:
                        return "Device Request (Unknown)";
                  }
               }
               // Any request type that matches none of Standard, Class or Vendor gets the generic
               // label.
               default:
                  return "Device Request (Unknown)";
            }
         }
      }

      /// <summary>
      /// Device, Endpoint, Interface and Time are taken from the setup transaction, so the whole
      /// transfer is attributed to its setup stage.
      /// </summary>
      public override String Device
      {
         get
         {
            TreeNodeSetupTransaction setupTransaction = (TreeNodeSetupTransaction) this.ChildTreeNodes[0];
            return setupTransaction.Device;
         }
      }

      public override String Endpoint
      {
         get
         {
            TreeNodeSetupTransaction setupTransaction = (TreeNodeSetupTransaction) this.ChildTreeNodes[0];
            return setupTransaction.Endpoint;
         }
      }

      public override String Interface
      {
         get
         {
            TreeNodeSetupTransaction setupTransaction = (TreeNodeSetupTransaction) this.ChildTreeNodes[0];
            return setupTransaction.Interface;
         }
      }

      /// <summary>
      /// Reports STALL, OK or Incomplete from the last child. A last IN or OUT transaction that
      /// stalled gives STALL, and one that was acknowledged gives OK. Anything else gives
      /// Incomplete, including a transfer that has only its setup child.
      /// </summary>
      public override String Status
      {
         get
         {
				// Determine whether or not the get descriptor request is complete.
				if (_Item == "Device Request (Get Descriptor: Device)")
				{
					// A full device descriptor is 18 bytes, so a Get Device Descriptor whose
					// joined data is shorter is Incomplete even if its last transaction was
					// acknowledged. This check works only while _Item returns exactly the compared
					// text.
					byte[] payload = GetPayLoadBytes();
					if (payload == null || payload.Length < 18)
					{
						return "Incomplete";
					}
				}

            // With only the setup child there is no later transaction to judge, so control falls
            // through to Incomplete.
            if (ChildTreeNodes.Count > 1)
            {
               // Only the last child is examined, so earlier stalled or unacknowledged
               // transactions do not change the result when the final one was acknowledged.
               TreeNodeObject tno = (TreeNodeObject) ChildTreeNodes[ChildTreeNodes.Count - 1];
               if (tno is TreeNodeInTransaction || tno is TreeNodeOutTransaction)
               {
                  if (tno.Status == "STALL")
                  {
                     return "STALL";
                  }
                  else if (tno.Status == "ACK")
                  {
                     return "OK";
                  }
                  else
                  {
                     return "Incomplete";
                  }
               }
            }

            return "Incomplete";
         }
      }

      /// <summary>
      /// This pass-through casts only to TreeNodeObject, so unlike the others it does not need the
      /// first child to be a setup transaction.
      /// </summary>
      public override String Speed
      {
         get
         {
            TreeNodeObject setupTransaction = (TreeNodeObject) this.ChildTreeNodes[0];
            return setupTransaction.Speed;
         }
      }

      /// <summary>
      /// Depth-first search for the first TreeNodeData1Packet below parentNodeObject, without
      /// testing parentNodeObject itself. For each child, the loop tests the child and then asks
      /// the recursive call for a match in that child's subtree. A match is returned on the next
      /// test, and null ends the loop so the search moves on to the next child. Returns null when
      /// the subtree holds no such packet.
      /// </summary>
      private TreeNodeData1Packet GetChildData1Packet(TreeNodeObject parentNodeObject)
      {
         foreach (TreeNodeObject childNodeObject in parentNodeObject.ChildTreeNodes)
         {
            for (TreeNodeObject tno = childNodeObject; tno != null; tno = GetChildData1Packet(tno))
            {
               if (tno is TreeNodeData1Packet)
               {
                  return (TreeNodeData1Packet) tno;
               }
            }
         }

         return null;
      }

      /// <summary>
      /// Formats the joined data-stage bytes as a count plus hex pairs. Example: bytes 0x12 and
      /// 0x01 give 2 bytes (12 01), one byte 0xFF gives 1 byte (FF), and an empty array gives No
      /// data.
      /// </summary>
      public override String Payload
      {
			get
			{
				byte[] payloadArray = GetPayLoadBytes();
				System.Text.StringBuilder sbPayload = new System.Text.StringBuilder();

				int nByteCount = payloadArray.Length;
				for (int i = 0; i < nByteCount; i++)
				{
					sbPayload.AppendFormat("{0:X2} ", payloadArray[i]);
				}

				if (nByteCount > 0)
				{
					// Drops the trailing space left by the last AppendFormat, so the bracket
					// closes right after the final hex pair.
					sbPayload.Length -= 1;
					return String.Format("{0} byte{1} ({2})", nByteCount, (nByteCount == 1) ? "" : "s", sbPayload);
				}

				return "No data";
			}
      }

      public override String Time
      {
         get
         {
            TreeNodeSetupTransaction setupTransaction = (TreeNodeSetupTransaction) this.ChildTreeNodes[0];
            return setupTransaction.Time;
         }
      }
      #endregion

      #region Public Functions
      /// <summary>
      /// Joins the data-stage bytes of the transfer, in child order. When the setup transaction
      /// says device-to-host, it concatenates the payloads of acknowledged IN transactions; when it
      /// says host-to-device, those of acknowledged OUT transactions. With fewer than two children
      /// there is no data stage, and an empty array is returned rather than null.
      /// </summary>
      public override byte[] GetPayLoadBytes()
      {
         ArrayList alPayload = new ArrayList();
         if (this.ChildTreeNodes.Count >= 2)
         {
            TreeNodeSetupTransaction setupTransaction;

            // The first child's TransferDirection decides which kind of transaction counts as
            // data.
            setupTransaction = this.ChildTreeNodes[0] as TreeNodeSetupTransaction;

            // If the transfer is from device-to-host, look for Data stages...
            // We are looking for IN transactions that are ACK'd
            if (setupTransaction.TransferDirection == TransferDirection.DeviceToHost)
            {
               // Transactions whose status is anything but ACK add nothing, and a null payload is
               // skipped, so only acknowledged data reaches the result.
               foreach (TreeNodeObject childTransaction in this.ChildTreeNodes)
               {
                  if (childTransaction is TreeNodeInTransaction &&
                      childTransaction.Status == "ACK")
                  {
                     TreeNodeInTransaction childTreeNodeInTransaction = childTransaction as TreeNodeInTransaction;
                     byte[] childPayloadByteArray = childTreeNodeInTransaction.GetPayLoadBytes();
                     if (childPayloadByteArray != null)
                        alPayload.AddRange(childPayloadByteArray);
                  }
               }
            }

            // If the transfer is from host-to-device, look for Data Out stages...
            // We are looking for OUT transactions that are ACK'd
            if (setupTransaction.TransferDirection == TransferDirection.HostToDevice)
            {
               foreach (TreeNodeObject childTransaction in this.ChildTreeNodes)
               {
                  if (childTransaction is TreeNodeOutTransaction &&
                      childTransaction.Status == "ACK")
                  {
                     TreeNodeOutTransaction childTreeNodeOutTransaction = childTransaction as TreeNodeOutTransaction;
                     byte[] childPayloadByteArray = childTreeNodeOutTransaction.GetPayLoadBytes();
                     if (childPayloadByteArray != null)
                        alPayload.AddRange(childPayloadByteArray);
                  }
               }
            }
         }

         // The ArrayList holds boxed bytes, and CopyTo unboxes them into a newly allocated byte
         // array, so callers receive a fresh array on every call.
         byte[] payloadByteArray = new byte[alPayload.Count];
         alPayload.CopyTo(payloadByteArray);

         return payloadByteArray;
      }
      #endregion
    }
}

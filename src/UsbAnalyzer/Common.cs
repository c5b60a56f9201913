/*
 * Groups the byte values that a decoder compares with fields of a standard request, and since
 * several groups reuse the same numbers (0 is a request code, a recipient, a feature selector and
 * a string index), a value only has a meaning once the field it came from is known.
 */
namespace BRIVIREN.UsbAnalyzer
{
    /// <summary>
    /// USB 2.0 (and OTG supplement) constants used when decoding standard device requests:
    /// descriptor types, request codes, recipients and feature selectors.
    /// </summary>
    public static class Common
    {
        // Descriptor types (bDescriptorType, wValue high byte of GET_DESCRIPTOR)
        public const byte USB_DEVICE_DESCRIPTOR_TYPE                      = 1;
        public const byte USB_CONFIGURATION_DESCRIPTOR_TYPE               = 2;
        public const byte USB_STRING_DESCRIPTOR_TYPE                      = 3;
        public const byte USB_INTERFACE_DESCRIPTOR_TYPE                   = 4;
        public const byte USB_ENDPOINT_DESCRIPTOR_TYPE                    = 5;
        public const byte USB_DEVICE_QUALIFIER_DESCRIPTOR_TYPE            = 6;
        public const byte USB_OTHER_SPEED_CONFIGURATION_DESCRIPTOR_TYPE   = 7;
        /// <summary>
        /// Descriptor type 8 has no constant here, so 9 follows 7.
        /// </summary>
        public const byte USB_OTG_DESCRIPTOR_TYPE                         = 9;

        // String descriptor index 0 holds the supported language IDs
        public const byte USB_STRING_DESCRIPTOR_LANGUAGE_ID_INDEX         = 0;

        // Standard request codes (bRequest)
        public const byte USB_REQUEST_GET_STATUS                          = 0;
        /// <summary>
        /// Request codes 2 and 4 have no constants here, so a decoder that looks codes up in this
        /// group finds no name for them.
        /// </summary>
        public const byte USB_REQUEST_CLEAR_FEATURE                       = 1;
        public const byte USB_REQUEST_SET_FEATURE                         = 3;
        public const byte USB_REQUEST_SET_ADDRESS                         = 5;
        public const byte USB_REQUEST_GET_DESCRIPTOR                      = 6;
        public const byte USB_REQUEST_SET_DESCRIPTOR                      = 7;
        public const byte USB_REQUEST_GET_CONFIGURATION                   = 8;
        public const byte USB_REQUEST_SET_CONFIGURATION                   = 9;
        public const byte USB_REQUEST_GET_INTERFACE                       = 10;
        public const byte USB_REQUEST_SET_INTERFACE                       = 11;
        public const byte USB_REQUEST_SYNCH_FRAME                         = 12;

        // Recipients (bmRequestType bits 4..0)
        public const byte USB_REQUEST_RECIPIENT_DEVICE                    = 0;
        /// <summary>
        /// These sit in the low five bits of bmRequestType, so compare them with bmRequestType
        /// &amp; 0x1F; the upper bits hold type and direction.
        /// </summary>
        public const byte USB_REQUEST_RECIPIENT_INTERFACE                 = 1;
        public const byte USB_REQUEST_RECIPIENT_ENDPOINT                  = 2;

        // Feature selectors (wValue of CLEAR_FEATURE / SET_FEATURE)
        public const byte USB_REQUEST_FEATURE_ENDPOINT_HALT               = 0;
        /// <summary>
        /// A selector alone is ambiguous: 0 applies to an endpoint recipient, while 1 to 5 apply to
        /// the device, so check the recipient as well.
        /// </summary>
        public const byte USB_REQUEST_FEATURE_DEVICE_REMOTE_WAKEUP        = 1;
        public const byte USB_REQUEST_FEATURE_TEST_MODE                   = 2;
        public const byte USB_REQUEST_FEATURE_DEVICE_OTG_B_HNP_ENABLE     = 3;
        public const byte USB_REQUEST_FEATURE_DEVICE_OTG_A_HNP_SUPPORT    = 4;
        public const byte USB_REQUEST_FEATURE_DEVICE_OTG_A_ALT_HNP_SUPPORT = 5;
    }
}

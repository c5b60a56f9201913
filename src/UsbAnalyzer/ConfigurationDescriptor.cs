/*
 * Parses a USB configuration descriptor from a byte array and exposes each field as display
 * strings in three forms: an interpreted value, a decimal number and a hexadecimal number. The
 * constructor reads the bytes in wire order into the public fields and counts how many fields it
 * managed to read, so a caller can tell a truncated descriptor from a complete one through
 * NumberOfInitializedFields. The accessors only format those fields, so they can be called in any
 * order after construction. Fields that were never read stay zero and format as zero.
 */
using System;
using System.IO;

namespace BRIVIREN.UsbAnalyzer
{
    internal class ConfigurationDescriptor
    {
        //---------------------
        // Data members

        public byte m_byLength;
        public byte m_byDescriptorType;
        /// <summary>
        /// BinaryReader reads this little-endian, so the bytes 0x20 0x00 give 32.
        /// </summary>
        public UInt16 m_ui16TotalLength;
        public byte m_byNumInterfaces;
        public byte m_byConfigurationValue;
        public byte m_byConfiguration;
        /// <summary>
        /// Bit-packed: the accessors below split it into bit 7, bit 6, bit 5 and the low five bits.
        /// </summary>
        public byte m_byAttributes;
        /// <summary>
        /// Stored raw; MaxPower_Value doubles it for display, so 50 is shown as 100 mA.
        /// </summary>
        public byte m_byMaxPower;
        /// <summary>
        /// Counts the fields read before the input ran out, from 0 to 8, and is set right after
        /// each read succeeds.
        /// </summary>
        int m_iSuccessfullyInitializedFields;

        //---------------------
        // Constructor

        public ConfigurationDescriptor(byte[] abyDescriptorData)
        {
            // Reading starts at offset 0 and takes at most nine bytes, so any bytes after the
            // ninth are ignored.
            MemoryStream msDescriptor = new MemoryStream(abyDescriptorData);
            BinaryReader brDescriptor = new BinaryReader(msDescriptor);

            m_iSuccessfullyInitializedFields = 0;

            // On a short array a Read call throws EndOfStreamException; the empty catch stops
            // parsing there and keeps the count reached so far instead of failing the constructor.
            try
            {
                m_byLength = brDescriptor.ReadByte();
                m_iSuccessfullyInitializedFields = 1;
                m_byDescriptorType = brDescriptor.ReadByte();
                m_iSuccessfullyInitializedFields = 2;
                // This read needs two bytes; with a 3-byte array only one is left, so it throws
                // and the count stays at 2.
                m_ui16TotalLength = brDescriptor.ReadUInt16();
                m_iSuccessfullyInitializedFields = 3;
                m_byNumInterfaces = brDescriptor.ReadByte();
                m_iSuccessfullyInitializedFields = 4;
                m_byConfigurationValue = brDescriptor.ReadByte();
                m_iSuccessfullyInitializedFields = 5;
                m_byConfiguration = brDescriptor.ReadByte();
                m_iSuccessfullyInitializedFields = 6;
                m_byAttributes = brDescriptor.ReadByte();
                m_iSuccessfullyInitializedFields = 7;
                m_byMaxPower = brDescriptor.ReadByte();
                // Reaching 8 means all nine bytes were present.
                m_iSuccessfullyInitializedFields = 8;
            }
            catch (Exception)
            {

            }

        } // ConfigurationDescriptor::ConfigurationDescriptor

        //---------------------
        // Get methods

        public int NumberOfInitializedFields
        {
            get
            {
                // For example, a 5-byte array yields 4 (length, type, total length and interface
                // count), and an empty array yields 0.
                return m_iSuccessfullyInitializedFields;
            }

        } // ConfigurationDescriptor::NumberOfInitializedFields

        //---------------------
        // Accessors

        public string Length_Value
        {
            get
            {
                // Compares only the length byte with 9, the size of a standard configuration
                // descriptor; it does not consider the type byte or how many bytes were actually
                // read.
                if (m_byLength == 9)
                {
                    return "Valid";
                }
                else
                {
                    return "Invalid";
                }

            } // get

        } // ConfigurationDescriptor::Length_Value

        public string DescriptorType_Value
        {
            get
            {
                // This is a constant that does not depend on m_byDescriptorType, so a descriptor
                // with another type byte still shows this text; DescriptorType_Decimal shows the
                // byte that was read.
                return "CONFIGURATION";
            }

        } // ConfigurationDescriptor::DescriptorType_Value

        public string TotalLength_Value
        {
            get
            {
                // The interpreted values of the plain numeric fields reuse the decimal formatting,
                // so changing a Decimal accessor also changes them.
                return TotalLength_Decimal;
            }

        } // ConfigurationDescriptor::TotalLength_Value

        public string NumInterfaces_Value
        {
            get
            {
                return NumInterfaces_Decimal;
            }

        } // ConfigurationDescriptor::NumInterfaces_Value

        public string ConfigurationValue_Value
        {
            get
            {
                return ConfigurationValue_Decimal;
            }

        } // ConfigurationDescriptor::ConfigurationValue_Value

        public string Configuration_Value
        {
            get
            {
                return Configuration_Decimal;
            }

        } // ConfigurationDescriptor::Configuration_Value

        public string Attributes_Reserved1_Value
        {
            get
            {
                // Tests bit 7 (0x80) on its own; attributes 0xE0 give "1".
                if ((m_byAttributes & 0x80) == 0x80)
                {
                    return "1";
                }
                else
                {
                    return "0";
                }

            } // get

        } // ConfigurationDescriptor::Attributes_Reserved1_Value

        public string Attributes_SelfPowered_Value
        {
            get
            {
                // Tests bit 6 (0x40); 0xE0 reads Self-powered, while 0xA0 reads Bus-powered.
                if ((m_byAttributes & 0x40) == 0x40)
                {
                    return "Self-powered";
                }
                else
                {
                    return "Bus-powered";
                }

            } // get

        } // ConfigurationDescriptor::Attributes_SelfPowered_Value

        public string Attributes_RemoteWakeup_Value
        {
            get
            {
                // Tests bit 5 (0x20); 0xE0 and 0xA0 both read Supported.
                if ((m_byAttributes & 0x20) == 0x20)
                {
                    return "Supported";
                }
                else
                {
                    return "Not supported";
                }

            } // get

        } // ConfigurationDescriptor::Attributes_RemoteWakeup_Value

        public string Attributes_Reserved2_Value
        {
            get
            {
                // The low five bits (0x1F) are shown as plain decimal from 0 to 31; 0xE3 gives
                // "3".
                return string.Format("{0}", (m_byAttributes & 0x1F));
            }

        } // ConfigurationDescriptor::Attributes_Reserved2_Value

        public string MaxPower_Value
        {
            get
            {
                // The multiplication is done in int, so the largest byte, 255, gives "510 mA"
                // without wrapping.
                return string.Format("{0} mA", m_byMaxPower * 2);
            }

        } // ConfigurationDescriptor::MaxPower_Value

        //---------------------
        // Decimal accessors

        public string Length_Decimal
        {
            get
            {
                // The n0 format adds no decimals and no grouping here, because a byte never goes
                // above 255.
                return string.Format("{0:n0}", m_byLength);
            }

        } // ConfigurationDescriptor::Length_Decimal

        public string DescriptorType_Decimal
        {
            get
            {
                return string.Format("{0:n0}", m_byDescriptorType);
            }

        } // ConfigurationDescriptor::DescriptorType_Decimal

        public string TotalLength_Decimal
        {
            get
            {
                // The n0 format inserts the current culture's group separator, so 1024 shows as
                // 1,024 under an English culture.
                return string.Format("{0:n0}", m_ui16TotalLength);
            }

        } // ConfigurationDescriptor::TotalLength_Decimal

        public string NumInterfaces_Decimal
        {
            get
            {
                return string.Format("{0:n0}", m_byNumInterfaces);
            }

        } // ConfigurationDescriptor::NumInterfaces_Decimal

        public string ConfigurationValue_Decimal
        {
            get
            {
                return string.Format("{0:n0}", m_byConfigurationValue);
            }

        } // ConfigurationDescriptor::ConfigurationValue_Decimal

        public string Configuration_Decimal
        {
            get
            {
                return string.Format("{0:n0}", m_byConfiguration);
            }

        } // ConfigurationDescriptor::Configuration_Decimal

        /// <summary>
        /// Each single-bit attribute returns "1" or "0" identically in its Value, Decimal and Hex
        /// forms, because one bit reads the same in every base.
        /// </summary>
        public string Attributes_Reserved1_Decimal
        {
            get
            {
                if ((m_byAttributes & 0x80) == 0x80)
                {
                    return "1";
                }
                else
                {
                    return "0";
                }

            } // get

        } // ConfigurationDescriptor::Attributes_Reserved1_Decimal

        public string Attributes_SelfPowered_Decimal
        {
            get
            {
                if ((m_byAttributes & 0x40) == 0x40)
                {
                    return "1";
                }
                else
                {
                    return "0";
                }

            } // get

        } // ConfigurationDescriptor::Attributes_SelfPowered_Decimal

        public string Attributes_RemoteWakeup_Decimal
        {
            get
            {
                if ((m_byAttributes & 0x20) == 0x20)
                {
                    return "1";
                }
                else
                {
                    return "0";
                }

            } // get

        } // ConfigurationDescriptor::Attributes_RemoteWakeup_Decimal

        public string Attributes_Reserved2_Decimal
        {
            get
            {
                // Formats the same way as Attributes_Reserved2_Value, as a decimal with no
                // grouping.
                return string.Format("{0}", (m_byAttributes & 0x1F));
            }

        } // ConfigurationDescriptor::Attributes_Reserved2_Decimal

        public string MaxPower_Decimal
        {
            get
            {
                // Shows the raw byte in its 2 mA units, unlike MaxPower_Value; 50 gives "50".
                return string.Format("{0}", m_byMaxPower);
            }

        } // ConfigurationDescriptor::MaxPower_Decimal

        //---------------------
        // Hex accessors

        public string Length_Hex
        {
            get
            {
                // X2 pads to two uppercase digits, so 9 becomes "09".
                return string.Format("{0:X2}", m_byLength);
            }

        } // ConfigurationDescriptor::Length_Hex

        public string DescriptorType_Hex
        {
            get
            {
                return string.Format("{0:X2}", m_byDescriptorType);
            }

        } // ConfigurationDescriptor::DescriptorType_Hex

        public string TotalLength_Hex
        {
            get
            {
                // X4 suits the 16-bit field: 32 becomes "0020", written in numeric order rather
                // than in the little-endian byte order it was read in.
                return string.Format("{0:X4}", m_ui16TotalLength);
            }

        } // ConfigurationDescriptor::TotalLength_Hex

        public string NumInterfaces_Hex
        {
            get
            {
                return string.Format("{0:X2}", m_byNumInterfaces);
            }

        } // ConfigurationDescriptor::NumInterfaces_Hex

        public string ConfigurationValue_Hex
        {
            get
            {
                return string.Format("{0:X2}", m_byConfigurationValue);
            }

        } // ConfigurationDescriptor::ConfigurationValue_Hex

        public string Configuration_Hex
        {
            get
            {
                return string.Format("{0:X2}", m_byConfiguration);
            }

        } // ConfigurationDescriptor::Configuration_Hex

        public string Attributes_Reserved1_Hex
        {
            get
            {
                if ((m_byAttributes & 0x80) == 0x80)
                {
                    return "1";
                }
                else
                {
                    return "0";
                }

            } // get

        } // ConfigurationDescriptor::Attributes_Reserved1_Hex

        public string Attributes_SelfPowered_Hex
        {
            get
            {
                if ((m_byAttributes & 0x40) == 0x40)
                {
                    return "1";
                }
                else
                {
                    return "0";
                }

            } // get

        } // ConfigurationDescriptor::Attributes_SelfPowered_Hex

        public string Attributes_RemoteWakeup_Hex
        {
            get
            {
                if ((m_byAttributes & 0x20) == 0x20)
                {
                    return "1";
                }
                else
                {
                    return "0";
                }

            } // get

        } // ConfigurationDescriptor::Attributes_RemoteWakeup_Hex

        public string Attributes_Reserved2_Hex
        {
            get
            {
                // The masked value is at most 0x1F, so two digits always suffice; 0xE3 gives "03".
                return string.Format("{0:X2}", (m_byAttributes & 0x1F));
            }

        } // ConfigurationDescriptor::Attributes_Reserved2_Hex

        public string MaxPower_Hex
        {
            get
            {
                // 50 gives "32".
                return string.Format("{0:X2}", m_byMaxPower);
            }

        } // ConfigurationDescriptor::MaxPower_Hex

    } // ConfigurationDescriptor

} // BRIVIREN.UsbAnalyzer

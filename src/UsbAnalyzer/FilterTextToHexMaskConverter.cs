using System;

namespace BRIVIREN.UsbAnalyzer
{
    // This class converts the filter strings entered by the user to
    // bit masks used for filtering.
    class FilterTextToHexMaskConverter
    {
        public FilterTextToHexMaskConverter()
        {
        }

        // Takes a list of deviceIds and constructs a corresponding 128-bit mask 
        // to be used for filtering.
        public static ulong[] ConvertDeviceIdFilters(String strDeviceIdFilters)
        {
            ulong[] deviceIdFilters = new ulong[2];

            if (strDeviceIdFilters.Length > 0)
            {
                // Remove spaces between the commas, hypens, and numbers.
                strDeviceIdFilters = strDeviceIdFilters.Replace(" ", "");

                // First separate the list into each item that the user specified
                // The delimiter is a comma
                char[] commaDelimiter = { ',' };
                // Empty items, as from "1,,2" or a trailing comma, reach int.Parse with an empty
                // string, and that throws a FormatException.
                string[] deviceIdFilterLists = strDeviceIdFilters.Split(commaDelimiter);

                foreach (string deviceIdFilterItem in deviceIdFilterLists)
                {
                    // Check if this current item is a range of items
                    if (deviceIdFilterItem.Contains("-"))
                    {
                        // Separate the range of items that the user specified
                        // The delimiter is a hypen
                        char[] hypenDelimiter = { '-' };
                        // For "3-", the split yields "3" and an empty string, so the second Parse
                        // throws. For "-3", the first part is empty.
                        string[] indvItems = deviceIdFilterItem.Split(hypenDelimiter);

                        // A plain Exception with no message signals bad input; callers cannot tell
                        // which item failed.
                        if (indvItems.Length < 2)
                        {
                            throw (new System.Exception());
                        }

                        // Parse each of these into ints
                        int firstNbr = 0;
                        int lastNbr = 0;
                        firstNbr = int.Parse(indvItems[0]);
                        lastNbr = int.Parse(indvItems[1]);

                        // The DeviceAddress (also known as DeviceId) is seven-bits, so the value cannot be greater than 127.
                        if ((firstNbr < 0) || (firstNbr > 127) ||
                            (lastNbr < 0) || (lastNbr > 127) ||
                            (firstNbr > lastNbr))
                        {
                            // Throw exception (Parse failed)
                            throw (new System.Exception());
                        }

                        // Iterate over all values inclusively in this range 
                        for (int i = firstNbr; i <= lastNbr; i++)
                        {
                            // The bit must be a ulong before shifting. An int 1 would shift by
                            // the count mod 32, so bits 32-63 would never be set.
                            ulong ui64Bit = 1;

                            // if i < 64 to i mask otherwise we have to come munge it over to deviceIdFilters[1]
                            if (i < 64)
                            {
                                deviceIdFilters[0] |= ui64Bit << i;
                            }
                            else
                            {
                                // Rebasing by 64 keeps the shift in 0-63. For example, address 127
                                // becomes bit 63 of element 1.
                                deviceIdFilters[1] |= ui64Bit << (i - 64);
                            }
                        }
                    }
                    else
                    {
                        // If not a range, we have just one value to parse
                        int parsedDeviceId = int.Parse(deviceIdFilterItem);

                        // Throw exception if the DeviceID is greater than 127
                        if ((parsedDeviceId < 0) || (parsedDeviceId > 127))
                        {
                            // Throw exception (Parse failed)
                            throw (new System.Exception());
                        }

                        ulong ui64Bit = 1;

                        // if parsedDeviceId <64 to parsedDeviceId otherwise we have to come munge it over to deviceIdFilters[1]
                        if (parsedDeviceId < 64)
                        {
                            deviceIdFilters[0] |= ui64Bit << parsedDeviceId;
                        }
                        else
                        {
                            deviceIdFilters[1] |= ui64Bit << (parsedDeviceId - 64);
                        }
                    }
                }
            }

            return deviceIdFilters;
        }

		// Takes a list of endpoints and constructs a corresponding 16-bit mask
		// to be used for filtering.
        public static ushort ConvertEndpointFilters(String strEndpointFilters)
        {
            ushort endpointFilters = 0;
            if (strEndpointFilters.Length > 0)
            {
                // Remove spaces between the commas, hypens, and numbers.
                strEndpointFilters = strEndpointFilters.Replace(" ", "");

                // First separate the list into each item that the user specified
                // The delimiter is a comma
                char[] commaDelimiter = { ',' };
                string[] endpointFilterLists = strEndpointFilters.Split(commaDelimiter);

                foreach (string endpointFilterItem in endpointFilterLists)
                {
                    // Check if this current item is a range of items
                    if (endpointFilterItem.Contains("-"))
                    {
                        // Separate the range of items that the user specified
                        // The delimiter is a hypen
                        char[] hypenDelimiter = { '-' };
                        string[] indvItems = endpointFilterItem.Split(hypenDelimiter);

                        // Guards against an item such as "-" that splits into fewer than two parts
                        // before indexing.
                        if (indvItems.Length < 2)
                        {
                            throw (new System.Exception());
                        }

                        // Parse each of these into ints
                        int firstNbr = 0;
                        int lastNbr = 0;
                        firstNbr = int.Parse(indvItems[0]);
                        lastNbr = int.Parse(indvItems[1]);

                        // The whole range MUST be withing 0 to 15.
                        if ((firstNbr < 0) || (firstNbr > 15) ||
                            (lastNbr < 0) || (lastNbr > 15) ||
                            (firstNbr > lastNbr))
                        {
                            // Throw exception (Parse failed)
                            throw (new System.Exception());
                        }

                        // Iterate over all values inclusively in this range 
                        for (int i = firstNbr; i <= lastNbr; i++)
                        {
                            endpointFilters |= (ushort)(1 << i);
                        }

                    }
                    else
                    {
                        // If not a range, we have just one value to parse
                        int parsedEndpoint = int.Parse(endpointFilterItem);

                        // Throw exception if parsedEndpoint is out of bounds
                        if ((parsedEndpoint < 0) || (parsedEndpoint > 15))
                        {
                            // Throw exception (Parse failed)
                            throw (new System.Exception());
                        }

                        endpointFilters |= (ushort)(1 << parsedEndpoint);
                    }
                }
            }
            return endpointFilters;
        }
    }
}

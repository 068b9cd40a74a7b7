using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;
using EvteTo.CustomControls.Localization;
using System.Globalization;

namespace EvteTo.CustomControls.Util
{
    /// <summary>
    /// Provides a list of utilities to handle network address related operations.
    /// </summary>
    public class NetworkAddress
    {
        #region Constants

        /// <summary>
        /// The largest valid IPv4 address prefix (in bits).
        /// </summary>
        public static readonly int MAX_IPV4_ADDRESS_PREFIX = 32;

        /// <summary>
        /// The largest valid IPv6 address prefix (in bits).
        /// </summary>
        public static readonly int MAX_IPV6_ADDRESS_PREFIX = 128;

        /// <summary>
        /// The largest valid fully-qualified domain name length (in bytes).
        /// </summary>
        public static readonly int MAX_FQDN_LENGTH = 255;

        /// <summary>
        /// The largest valid fully-qualified domain name label length (in bytes).
        /// </summary>
        public static readonly int MAX_FQDN_LABEL_LENGTH = 63;

        #endregion

        #region Private data members

        /// <summary>
        /// Regular expression to detect zero sequence in an IPv6 address.
        /// For example, 0:0, 0:0:0, ::
        /// </summary>
        private static readonly Regex ZERO_SEQUENCE_DETECTOR_REGEX = new Regex(@"(^(0:)*0$)|(^(0:)*0:)|(:(0:)*0$)|(:(0:)*0:)", RegexOptions.Compiled);

        #endregion

        #region Network Address check routines

        /// <summary>
        /// Validates a network address for the specified type.
        /// </summary>
        /// <param name="networkAddress">The address.</param>
        /// <param name="addressType">The type of the address.</param>
        /// <returns>True if the address matches the given type.</returns>
        public static bool ValidateNetworkAddress(string networkAddress, NetworkAddressType addressType)
        {
            // The message is discarded; callers that need the reason use the overload with the out
            // parameter.
            string errorMessage = null;
            return ValidateNetworkAddress(networkAddress, addressType, out errorMessage);
        }

        /// <summary>
        /// Validates a network address for the specified type.
        /// </summary>
        /// <param name="networkAddress">The address.</param>
        /// <param name="addressType">The type of the address.</param>
        /// <param name="errorMessage">The error message returned.</param>
        /// <returns>True if the address matches the given type.</returns>
        public static bool ValidateNetworkAddress(string networkAddress, NetworkAddressType addressType, out string errorMessage)
        {
            // The message always reflects the last check that ran, so with several types allowed a
            // host failure hides an earlier IPv4 or IPv6 message.
            errorMessage = null;
            string errMsg = null;

            // Check IPv4 address
            if ((addressType & NetworkAddressType.IPv4) != 0)
            {
                if (ValidateIPv4Address(networkAddress, false, out errMsg))
                {
                    errorMessage = null;
                    return true;
                }
                errorMessage = errMsg;
            }

            // No need to continue if the error is not IPv4 AND
            // the network address type is only IPv4
            // For example, if we have an IPv6 address and the address type is
            // only IPv4, no need to continue.
            if (errorMessage != null && ((addressType & NetworkAddressType.IPv6) == 0) && ((addressType & NetworkAddressType.Host) == 0))
            {
                // Only IPv4 was requested and it failed, so the IPv4 message is returned rather
                // than a host or IPv6 one.
                return false;
            }

            // Check IPv6 address
            if ((addressType & NetworkAddressType.IPv6) != 0)
            {
                // Runs even after an IPv4 failure when IPv6 is allowed; the IPv6 message then
                // replaces the IPv4 one.
                if (ValidateIPv6Address(networkAddress, false, out errMsg))
                {
                    errorMessage = null;
                    return true;
                }
                errorMessage = errMsg;
            }

            // No need to continue if the error is not IPv6 AND
            // the network address type is only IPv6
            // For example, if we have an IPv4 address and the address type is
            // only IPv6, no need to continue.
            if (errorMessage != null && ((addressType & NetworkAddressType.Host) == 0))
            {
                // Reached only when at least one IP check failed; if neither IPv4 nor IPv6 was
                // requested, errorMessage is still null and the host check runs.
                return false;
            }

            // Host address check continues here...
            if (ValidateHostAddress(networkAddress, addressType, out errMsg))
            {
                errorMessage = null;
                return true;
            }

            errorMessage = errMsg;
            return false;
        }

        /// <summary>
        /// Validates an IPv4 address.
        /// If the address is in dotted decimal form, determine whether it contains a prefix,
        /// and whether it is a valid prefix if a prefix is present.
        /// </summary>
        /// <param name="dottedDecimalAddress">Dotted decimal address (may contain a subnet mask).</param>
        /// <param name="allowSubnetMask">Whether to allow subnet mask in the address.</param>
        /// <returns>True when the given address is a valid IPv4 address in dotted decimal form.</returns>
        public static bool ValidateIPv4Address(string dottedDecimalAddress, bool allowSubnetMask)
        {
            string errorMessage = null;
            return ValidateIPv4Address(dottedDecimalAddress, allowSubnetMask, out errorMessage);
        }

        /// <summary>
        /// Validates an IPv4 address.
        /// If the address is in dotted decimal form, determine whether it contains a prefix,
        /// and whether it is a valid prefix if a prefix is present.
        /// </summary>
        /// <param name="dottedDecimalAddress">Dotted decimal address (may contain a subnet mask).</param>
        /// <param name="allowSubnetMask">Whether to allow subnet mask in the address.</param>
        /// <param name="errorMessage">The error message returned.</param>
        /// <returns>True when the given address is a valid IPv4 address in dotted decimal form.</returns>
        public static bool ValidateIPv4Address(string dottedDecimalAddress, bool allowSubnetMask, out string errorMessage)
        {
            errorMessage = null;

            // The dot test is a cheap first filter: IPAddress.TryParse alone would also accept
            // IPv6 text and bare integers such as "1".
            if (dottedDecimalAddress == null || dottedDecimalAddress.IndexOf('.') == -1)
            {
                errorMessage = Resource.GetString("EvteTo.CustomControls.Util.NetworkAddress.InvalidIPv4NetworkAddress");
                return false;
            }

            string addr;
            string prefix;
            // The prefix is split off first because IPAddress.TryParse does not accept a '/'
            // suffix.
            ExtractAddressPrefix(dottedDecimalAddress, out addr, out prefix);

            // Make sure address portion is in valid form
            IPAddress address;
            // TryParse also accepts short forms such as "10.1", which the dot test lets through,
            // and IPv6 text with a dotted IPv4 tail, which the family test turns away.
            if (!IPAddress.TryParse(addr, out address) || address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
            {
                errorMessage = Resource.GetString("EvteTo.CustomControls.Util.NetworkAddress.InvalidIPv4NetworkAddress");
                return false;
            }

            // An address starting with 0 (like 0.0.0.0) is not a valid network address
            if (address.GetAddressBytes()[0] == 0)
            {
                errorMessage = Resource.GetString("EvteTo.CustomControls.Util.NetworkAddress.InvalidIPv4NetworkAddress");
                return false;
            }

            if (prefix != null)
            {
                // prefix is not allowed but still specified
                if (!allowSubnetMask)
                {
                    errorMessage = Resource.GetString("EvteTo.CustomControls.Util.NetworkAddress.SubnetPrefixNotAllowed");
                    return false;
                }

                // The prefix is only range checked (0 to 32); it is not compared with the address
                // bits.
                if (!ValidateAddressPrefix(prefix, false))
                {
                    errorMessage = Resource.GetString("EvteTo.CustomControls.Util.NetworkAddress.InvalidSubnetPrefix");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Validates an IPv6 address.
        /// If the address is in colon hexadecimal form, determine whether it contains a prefix,
        /// and whether it is a valid prefix if a prefix is present.
        /// IPv6 address format is defined in:
        /// <a href="http://tools.ietf.org/html/rfc2373">RFC 2373 - IP Version 6 Addressing Architecture</a>.
        /// The client supports IPv6 address for connection, in which case we need to make sure the address
        /// has valid IPv6 format or valid IPv6 with address prefix format.
        /// Valid format can be, for example:
        /// <list type="bullet">
        /// <item>An IPv6 address in its full form: 1080:0000:0000:0000:0008:0800:200C:417A</item>
        /// <item>An IPv6 address whose portion of zeros is compressed: 1080::8:800:200C:417A</item>
        /// <item>An IPv6 address with a 65-bit prefix has 64 bits of host portion ignored: 1080:0:0:0:0:0:A0:
        /// 800:200C:417A/65</item>
        /// </list>
        /// </summary>
        /// <param name="colonHexadecimalAddress">An IPv6 address in colon hexadecimal form (and may contain a prefix,
        /// if allowed).</param>
        /// <param name="allowAddressPrefix">Whether the address prefix is allowed to be included.</param>
        /// <returns>True when the given address is a valid IPv6 address in colon hexadecimal form (with
        /// address prefix, if allowed).</returns>
        public static bool ValidateIPv6Address(string colonHexadecimalAddress, bool allowAddressPrefix)
        {
            string errorMessage = null;
            return ValidateIPv6Address(colonHexadecimalAddress, allowAddressPrefix, out errorMessage);
        }

        /// <summary>
        /// Validates an IPv6 address.
        /// If the address is in colon hexadecimal form, determine whether it contains a prefix,
        /// and whether it is a valid prefix if a prefix is present.
        /// IPv6 address format is defined in:
        /// <a href="http://tools.ietf.org/html/rfc2373">RFC 2373 - IP Version 6 Addressing Architecture</a>.
        /// The client supports IPv6 address for connection, in which case we need to make sure the address
        /// has valid IPv6 format or valid IPv6 with address prefix format.
        /// Valid format can be, for example:
        /// <list type="bullet">
        /// <item>An IPv6 address in its full form: 1080:0000:0000:0000:0008:0800:200C:417A</item>
        /// <item>An IPv6 address whose portion of zeros is compressed: 1080::8:800:200C:417A</item>
        /// <item>An IPv6 address with a 65-bit prefix has 64 bits of host portion ignored: 1080:0:0:0:0:0:A0:
        /// 800:200C:417A/65</item>
        /// </list>
        /// </summary>
        /// <param name="colonHexadecimalAddress">An IPv6 address in colon hexadecimal form (and may contain a prefix,
        /// if allowed).</param>
        /// <param name="allowAddressPrefix">Whether the address prefix is allowed to be included.</param>
        /// <param name="errorMessage">The error message returned.</param>
        /// <returns>True when the given address is a valid IPv6 address in colon hexadecimal form (with
        /// address prefix, if allowed).</returns>
        public static bool ValidateIPv6Address(string colonHexadecimalAddress, bool allowAddressPrefix, out string errorMessage)
        {
            errorMessage = null;

            // A colon is required so IPv4 text, which TryParse would also accept, fails here.
            if (colonHexadecimalAddress == null || colonHexadecimalAddress.IndexOf(':') == -1)
            {
                errorMessage = Resource.GetString("EvteTo.CustomControls.Util.NetworkAddress.InvalidIPv6NetworkAddress");
                return false;
            }

            string addr;
            string prefix;
            // A zone id after '%' stays on the address part; TryParse is left to accept or reject
            // it.
            ExtractAddressPrefix(colonHexadecimalAddress, out addr, out prefix);

            IPAddress address;
            // Use .NET validation routine
            if (!IPAddress.TryParse(addr, out address))
            {
                errorMessage = Resource.GetString("EvteTo.CustomControls.Util.NetworkAddress.InvalidIPv6NetworkAddress");
                return false;
            }

            // again, since IPAddress.TryParse doesn't allow the address to contain a '/',
            // we have to strip out the netmask manually!
            if (prefix != null)
            {
                // prefix is not allowed but still specified
                if (!allowAddressPrefix)
                {
                    errorMessage = Resource.GetString("EvteTo.CustomControls.Util.NetworkAddress.AddressPrefixNotAllowed");
                    return false;
                }

                // Accepts 0 to 128, so "::1/0" is valid.
                if (!ValidateAddressPrefix(prefix, true))
                {
                    errorMessage = Resource.GetString("EvteTo.CustomControls.Util.NetworkAddress.InvalidAddressPrefix");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Validates a host address.
        /// </summary>
        /// <param name="hostAddress">Host address.</param>
        /// <param name="type">Type of network address to allow.</param>
        /// <returns>True when the given address is a valid host address.</returns>
        public static bool ValidateHostAddress(string hostAddress, NetworkAddressType type)
        {
            string errorMessage = null;
            return ValidateHostAddress(hostAddress, type, out errorMessage);
        }

        /// <summary>
        /// Validates a host address.
        /// </summary>
        /// <param name="hostAddress">Host address.</param>
        /// <param name="type">Type of network address to allow.</param>
        /// <param name="errorMessage">The error message returned.</param>
        /// <returns>True when the given address is a valid host address.</returns>
        public static bool ValidateHostAddress(string hostAddress, NetworkAddressType type, out string errorMessage)
        {
            errorMessage = null;

            // Use .NET Uri class to validate URI
            Uri uri = null;
            try
            {
                // ToUri adds a scheme and brackets as needed; any UriFormatException text becomes
                // the error message.
                uri = ToUri(hostAddress);
            }
            catch (Exception se)
            {
                errorMessage = se.Message;
                return false;
            }

            // Host address must have a host part and cannot end with a '/' and cannot contain query and ref
            if (hostAddress.EndsWith("/") ||
                uri.Host.Equals("") ||
                !uri.UserInfo.Equals("") ||
                !uri.AbsolutePath.Equals("/") ||
                !uri.Query.Equals("") ||
                !uri.Fragment.Equals(""))
            {
                errorMessage = Resource.GetString("EvteTo.CustomControls.Util.NetworkAddress.InvalidHostAddress");
                return false;
            }

            // So... the host part can be a domain name, IPv4 address, or an IPv6 address.
            // Now check if IPv4 and IPv6 host addresses are allowed.
            if (((type & NetworkAddressType.IPv4) == 0) && ValidateIPv4Address(uri.Host, true))
            {
                errorMessage = Resource.GetString("EvteTo.CustomControls.Util.NetworkAddress.InvalidHostAddressIPv4NotAllowed");
                return false;
            }

            // uri.Host keeps the brackets, e.g. "[::1]", so this check sees the text as it appears
            // in the Uri.
            if (((type & NetworkAddressType.IPv6) == 0) && ValidateIPv6Address(uri.Host, true))
            {
                errorMessage = Resource.GetString("EvteTo.CustomControls.Util.NetworkAddress.InvalidHostAddressIPv6NotAllowed");
                return false;
            }

            return true;
        }

        #endregion

        #region Conversion routines

        /// <summary>
        /// Converts the given host address to a URI.
        /// </summary>
        /// <param name="hostAddress">The host address to convert</param>
        /// <returns>URI for the host address</returns>
        public static Uri ToUri(string hostAddress)
        {
            // Need to surround IPv6 address in a host address with '[' and ']' before
            // validation for accuracy
            if (ValidateIPv6Address(hostAddress, false) && !hostAddress.StartsWith("["))
            {
                // Brackets let Uri tell address colons apart from a port colon, e.g. "::1" becomes
                // "[::1]".
                hostAddress = "[" + hostAddress + "]";
            }

            // Uri class stipulates that in order to have a port number, URI scheme must be included.
            // We need to force https in this case, otherwise https with port number will be rejected
            // as an invalid URI!
            if ((hostAddress != null) && (!hostAddress.Contains("://")))
            {
                hostAddress = Uri.UriSchemeHttps + "://" + hostAddress;
            }

            return new Uri(hostAddress);
        }

        #endregion

        #region IPv6 Address Convenience Functions

        /// <summary>
        /// Compresses an IPv6 address.
        /// IPv6 address format is defined in:
        /// <a href="http://tools.ietf.org/html/rfc2373">RFC 2373 - IP Version 6 Addressing Architecture</a>.
        /// In particular, for anywhere we need to compress the map, use double-colon (i.e. ::) as defined
        /// in RFC 2373 section 2.2 (b).
        /// </summary>
        /// <param name="colonHexadecimalAddress">An IPv6 address in colon hexadecimal form.</param>
        /// <returns>An IPv6 address in compressed colon hexadecimal form (if needed).</returns>
        public static string CompressIPv6Address(string colonHexadecimalAddress)
        {
            // At this point, the address portion is supposedly being validated.
            // Just do some simple address scanning here. No thorough validation needed.
            string addr;
            string prefix;
            // Prefix and zone id are removed first so that their digits are left untouched by the
            // zero stripping and the regex.
            ExtractAddressPrefix(colonHexadecimalAddress, out addr, out prefix);

            string zoneId;
            ExtractZoneId(addr, out addr, out zoneId);

            // The loop below removes leading zeros from each segment.
            // Use StringBuilder since string concatenation takes a long time in .NET framework.
            StringBuilder builder = new StringBuilder();
            // Segments are trimmed textually; a segment of "0000" becomes "0" and an empty segment
            // stays empty.
            string[] segments = addr.Split(':');
            for (int i = 0; i < segments.Length; i++)
            {
                if (i != 0)
                {
                    builder.Append(":");
                }

                int segLen = segments[i].Length;
                // At most three leading zeros are dropped, leaving at least one digit, e.g. "0008"
                // becomes "8", "0800" becomes "800".
                if (segments[i].StartsWith("000") && segLen > 3)
                {
                    builder.Append(segments[i].Substring(3));
                }
                else if (segments[i].StartsWith("00") && segLen > 2)
                {
                    builder.Append(segments[i].Substring(2));
                }
                else if (segments[i].StartsWith("0") && segLen > 1)
                {
                    builder.Append(segments[i].Substring(1));
                }
                else
                {
                    builder.Append(segments[i]);
                }
            }

            // Now let's do the double-colon compression
            // AGAIN, we only do a simple check here since the prefixes have already been stripped!
            string compressedAddress = builder.ToString();
            // An address that already has "::" is left alone, since a second "::" would make it
            // ambiguous.
            if (compressedAddress.IndexOf("::") == -1)
            {
                // we use matchObj for storing the current longest matched sub-sequence.
                Match matchObj = null;

                // Matches start at a segment boundary, so "10:0" does not count the 0 in "10" as a
                // zero run.
                for (Match match = ZERO_SEQUENCE_DETECTOR_REGEX.Match(compressedAddress);
                     match.Success;
                     match = match.NextMatch())
                {
                    // replace this occurrence only if matchObj is null (first occurrence) or
                    // is shorter than this occurrence
                    if (matchObj == null || matchObj.Length < match.Length)
                    {
                        matchObj = match;
                    }
                }

                if (matchObj != null)
                {
                    // Example: "1080:0:0:0:8:800:200C:417A" matches ":0:0:0:", which becomes "::",
                    // giving "1080::8:800:200C:417A".
                    compressedAddress = compressedAddress.Substring(0, matchObj.Index) + "::" +
                        compressedAddress.Substring(matchObj.Index + matchObj.Length);
                }
            }
            // Add in the zone-id portion
            if (zoneId != null)
            {
                // Zone id and prefix are put back in the same order they were split off: '%'
                // first, then '/'.
                compressedAddress = compressedAddress + "%" + zoneId;
            }
            // Add in the prefix portion
            if (prefix != null)
            {
                compressedAddress = compressedAddress + "/" + prefix;
            }

            return compressedAddress;
        }

        /// <summary>
        /// Decompresses an IPv6 address from compressed format.
        /// IPv6 address format is defined in:
        /// <a href="http://tools.ietf.org/html/rfc2373">RFC 2373 - IP Version 6 Addressing Architecture</a>.
        /// </summary>
        /// <param name="compressedColonHexadecimalAddress">A compressed IPv6 address in colon hexadecimal form.</param>
        /// <returns>A decompressed IPv6 address in colon hexadecimal form.</returns>
        public static string DecompressIPv6Address(string compressedColonHexadecimalAddress)
        {
            // At this point, the address portion is supposedly being validated.
            // Just do some simple address scanning here. No thorough validation needed.
            string addr;
            string prefix;
            ExtractAddressPrefix(compressedColonHexadecimalAddress, out addr, out prefix);

            string zoneId;
            // The zone id is taken from the part before '/', matching the order used when the
            // suffixes are put back.
            ExtractZoneId(addr, out addr, out zoneId);

            // First we need to decompress the address portion if it contains a double-colon zero sequence compression.
            string[] segments;
            if (addr.IndexOf("::") == -1)
            {
                // No double-colon compression, get the address portion split
                segments = addr.Split(':');
            }
            else
            {
                // Has double-colon.
                segments = new string[8];

                // Split the original address out based on double-colon
                string[] mainSplit = addr.Split(new string[1] { "::" }, StringSplitOptions.None);
                string[] segment1 = mainSplit[0].Split(':');
                string[] segment2 = mainSplit[1].Split(':');

                // Calculate number of zeroes we need to insert between the portions
                int numZeroesToInsert = 8;
                // An empty side, as in "::1", counts as zero segments instead of the one empty
                // string Split returns.
                if (!mainSplit[0].Equals(""))
                {
                    // Example: "1080::8:800:200C:417A" has 1 and 4 segments, so 3 zero segments
                    // are inserted.
                    numZeroesToInsert = numZeroesToInsert - segment1.Length;
                }
                if (!mainSplit[1].Equals(""))
                {
                    numZeroesToInsert = numZeroesToInsert - segment2.Length;
                }

                // Now fill in the array
                int offset = 0;
                if (!mainSplit[0].Equals(""))
                {
                    for (int i = 0; i < segment1.Length; i++)
                    {
                        segments[offset++] = segment1[i];
                    }
                }
                // If the two sides already hold eight or more segments, the count is zero or
                // negative and nothing is inserted; more than eight segments overflow the array.
                for (int i = 0; i < numZeroesToInsert; i++)
                {
                    segments[offset++] = "0";
                }
                if (!mainSplit[1].Equals(""))
                {
                    for (int i = 0; i < segment2.Length; i++)
                    {
                        segments[offset++] = segment2[i];
                    }
                }
            }

            // Use StringBuilder since string concatenation is slow in .NET framework.
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < segments.Length; i++)
            {
                if (i != 0)
                {
                    builder.Append(":");
                }

                int segLen = segments[i].Length;
                // Pads each segment to four digits, e.g. "8" becomes "0008"; segments of four or
                // more digits are copied as they are.
                if (segLen == 1)
                {
                    builder.Append("000");
                }
                else if (segLen == 2)
                {
                    builder.Append("00");
                }
                else if (segLen == 3)
                {
                    builder.Append("0");
                }

                builder.Append(segments[i]);
            }

            // Tack in the zone Id if needed.
            if (zoneId != null)
            {
                builder.Append("%").Append(zoneId);
            }
            // Finally stitch back the address prefix, if any
            if (prefix != null)
            {
                builder.Append("/").Append(prefix);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Extracts out the optional zone identifier portion of an address string, if present.  The
        /// zone identifier should be denoted by a '%' character appended to the end of the address
        /// string, followed by a zone identifier, like "fe80::2:4a5e:2941:1716%0".  This function
        /// simply splits the string up into two, the first item is the extracted out address portion,
        /// the second item is the zone identifier portion (excluding the '%' character).  If the
        /// zone identifier portion is not present, the second String object will be null.
        /// </summary>
        /// <param name="networkAddress">The network address to extract the zone identifier.</param>
        /// <param name="extractedNetworkAddress">The extracted network address to be returned.</param>
        /// <param name="zoneId">The zone identifier to be returned.</param>
        public static void ExtractZoneId(string networkAddress, out string extractedNetworkAddress, out string zoneId)
        {
            // Find the '%' sign which separates the address portion and the zone-id portion.
            const string zoneIdPrefixSeparator = "%";
            // Only the first '%' splits; a null address throws NullReferenceException.
            int separatorIndex = networkAddress.IndexOf(zoneIdPrefixSeparator);

            if (separatorIndex != -1)
            {
                extractedNetworkAddress = networkAddress.Substring(0, separatorIndex);
                zoneId = networkAddress.Substring(separatorIndex + 1);
            }
            else
            {
                extractedNetworkAddress = networkAddress;
                zoneId = null;
            }
        }

        /// <summary>
        /// Validates the specified optional zone identifier portion of an IPv6 address. The
        /// IPv6 address zone identifier would be denoted by a '%' character appended to the end of the IP address,
        /// followed by an integer number, like "fe80::2:4a5e:2941:1716%0". See the ipv6 address definition in
        /// <a href="http://tools.ietf.org/html/rfc2373">RFC 2373 - IP Version 6 Addressing Architecture</a>.
        /// </summary>
        /// <param name="zoneId">The optional zone identifier portion of an IPv6 address string.</param>
        /// <returns>True if the zone identifier portion is valid otherwise returns false.</returns>
        public static bool ValidateZoneId(string zoneId)
        {
            try
            {
                // The text must parse as an Int32 under the current culture, so a named zone such
                // as "eth0" fails, while a sign or surrounding whitespace passes.
                Int32.Parse(zoneId);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Extracts out the optional address prefix portion of an address string, if present.  The
        /// address prefix should be denoted by a '/' character appended to the end of the address
        /// string, followed by an integer number, like "10.27.44.192/20".  This function simply
        /// splits the string up into two, the first item is the extracted out address portion,
        /// the second item is the address prefix portion (excluding the '/' character).  If the
        /// address prefix portion is not present, the second String object will be null.
        /// </summary>
        /// <param name="networkAddress">The network address to extract the prefix.</param>
        /// <param name="extractedNetworkAddress">The extracted network address to be returned.</param>
        /// <param name="extractedAddressPrefix">The extracted network address prefix to be returned.</param>
        public static void ExtractAddressPrefix(string networkAddress, out string extractedNetworkAddress,
            out string extractedAddressPrefix)
        {
            // Get the index of the '/' character (indicating the start of a prefix length
            // portion) if any
            const string prefixSeparator = "/";
            // Only the first '/' splits, so "a/b/c" yields the prefix "b/c", which then fails the
            // prefix parse.
            int prefixSeparatorIndex = networkAddress.IndexOf(prefixSeparator);

            if (prefixSeparatorIndex != -1)
            {
                extractedNetworkAddress = networkAddress.Substring(0, prefixSeparatorIndex);
                extractedAddressPrefix = networkAddress.Substring(prefixSeparatorIndex + 1);
            }
            else
            {
                extractedNetworkAddress = networkAddress;
                extractedAddressPrefix = null;
            }
        }

        /// <summary>
        /// Validates the specified optional address prefix portion of an IPv4 or IPv6 address.  There are
        /// different rules regarding prefix length in a dual stack situation, so we need to know whether
        /// the address in question is an IPv4 or an IPv6 address for the prefix length check.
        /// The IPv4 address prefix is simply an Int that ranges from 0 to 32.  The IPv6 address prefix
        /// is an Int that ranges from 0 to 128.
        /// <list type="bullet">
        /// <item>
        /// The prefix length is specified as a suffix to the address using slash notation.
        /// For example:
        /// fe80::2:4a5e:2941:1716/64
        /// </item>
        /// <item>See the ipv6 address definition in
        /// <a href="http://tools.ietf.org/html/rfc2373">RFC 2373 - IP Version 6 Addressing Architecture</a></item>
        /// </list>
        /// </summary>
        /// <param name="addressPrefix">The optional address prefix portion of an IP address string.</param>
        /// <param name="isIPv6AddressPrefix">True if the address prefix portion is for an IPv6 address,
        /// false if the address prefix portion is for an IPv4 address.</param>
        /// <returns>True if the address prefix portion is valid otherwise returns false.</returns>
        public static bool ValidateAddressPrefix(string addressPrefix, bool isIPv6AddressPrefix)
        {
            try
            {
                // A null, empty, non-numeric or overflowing prefix throws, and the catch turns
                // that into false.
                int prefixLength = Int32.Parse(addressPrefix);

                // Both address prefix types share the same lower limit
                if (prefixLength < 0)
                {
                    return false;
                }

                // IPv6 address prefix has a different upper limit
                if (isIPv6AddressPrefix)
                {
                    return (prefixLength <= MAX_IPV6_ADDRESS_PREFIX);
                }
                else
                {
                    return (prefixLength <= MAX_IPV4_ADDRESS_PREFIX);
                }
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region IPv4 Address Convenience Functions

        /// <summary>
        /// Check if an IPv4 subnet mask is valid.
        /// Only sets of left-contiguous bits are valid in netmask.
        /// Note that IPv6 uses CIDR notation.
        /// For example, 255.0.255.0 is an invalid netmask because
        /// the left-most bit 1 is followed by zero (which contradicts
        /// the left-contiguous rule). As stipulated by RFC 950.
        /// </summary>
        /// <param name="dottedDecimalSubnetMask">IPv4 subnet mask in dotted decimal.</param>
        /// <returns>True if the netmask is valid, otherwise false.</returns>
        public static bool ValidateSubnetMask(string dottedDecimalSubnetMask)
        {
            if (!ValidateIPv4Address(dottedDecimalSubnetMask, false))
            {
                // Not a valid IPv4 address in dotted decimal form
                return false;
            }

            // Start with each portion of a netmask in dotted decimal form.
            string[] units = dottedDecimalSubnetMask.Split('.');

            // Identify portions with entire bit set (value 255).
            int unbrokenUnits = 0;

            // Go over all portions to find a portion where the entire bit is not set.
            for (int i = 0; i < units.Length; i++)
            {
                int unit = int.Parse(units[i]);
                if (unit != 255)
                {
                    // The entire bit is not set for this portion.
                    break;
                }

                unbrokenUnits++;
            }

            // All bits in all 4 portions are set, and that's valid.
            if (unbrokenUnits == units.Length)
            {
                return true;
            }

            // However if the entire bit of all portions are not set,
            // this netmask is invalid.
            int nonIntegralUnit = int.Parse(units[unbrokenUnits]);
            // Only an all-zero mask hits this, and the address check has already rejected a
            // leading 0, so it adds nothing in practice.
            if (nonIntegralUnit == 0 && unbrokenUnits == 0)
            {
                return false;
            }

            // Check each unit for left-contiguous rule using
            // a list of valid values.
            switch (nonIntegralUnit)
            {
                // Valid values for a non-integral unit of a netmask
                // In the above example, '0' in '255.0.255.0'
                // is the right-most non-integral unit.
                case 0:
                case 128:
                case 192:
                case 224:
                case 240:
                case 248:
                case 252:
                case 254:

                    // Check remaining units of a netmask
                    // For example, 255.255.255.255 has no more remaining.
                    for (int i = unbrokenUnits + 1; i < units.Length; i++)
                    {
                        // The left-contiguous rule says all remaining
                        // units are entirely off (value 0).
                        if (int.Parse(units[i]) != 0)
                        {
                            // Invalid
                            return false;
                        }
                    }
                    break;

                // Otherwise we found a unit that doesn't appear in the above valid list.
                default:
                    return false;
            }

            return true;
        }

        #endregion

        #region Domain Name and Host Name Validation Routines

        /// <summary>
        /// This function validates whether a domain name is valid, according to the
        /// HTTP specifications in:
        /// http://tools.ietf.org/html/rfc2396#section-3.2
        /// </summary>
        /// <param name="domainName">
        ///     Any fully qualified Internet host name in the form of [hostname].[domainname].[toplevel]
        /// </param>
        /// <param name="error">Not null or empty if validation is not successful</param>
        /// <returns>True if the domain name is valid, otherwise return false</returns>
        public static bool ValidateDomainName(string domainName, out string error)
        {
            error = null;

            // If the domain name contains only ASCII, do sanity checks.
            // If the domain name contains non-ASCII, by RFC 3490,
            // convert it to a valid ASCII and then do sanity checks.
            if (IsNameInASCII(domainName))
            {
                // From RFC 1034, the domain name is required to be
                // less than 254 bytes.
                string[] domainLabels = domainName.Split('.');

                // RFC 1034 requires that each domain label is less than 63 chars.
                foreach (String domainLabel in domainLabels)
                {
                    if (domainLabel.Length > MAX_FQDN_LABEL_LENGTH)
                    {
                        error = Resource.GetString("EvteTo.CustomControls.Util.NetworkAddress.InvalidDomainLabelLength");
                        return false;
                    }
                }

                // Length is counted in characters, which equals bytes only because the name is
                // ASCII here.
                if (domainName.Length > MAX_FQDN_LENGTH)
                {
                    error = Resource.GetString("EvteTo.CustomControls.Util.NetworkAddress.InvalidDomainNameLength");
                    return false;
                }
            }
            else // contains non-ASCII characters
            {
                IdnMapping idnMapping = new IdnMapping();
                try
                {
                    // IdnMapping throws ArgumentException on invalid names, caught below;
                    // converted names skip the length checks above.
                    domainName = idnMapping.GetAscii(domainName);
                }
                catch
                {
                    error = Resource.GetString("EvteTo.CustomControls.Util.NetworkAddress.InvalidI18nDomainNameFormat");
                    return false;
                }
            }

            //1. Domain name is in ASCII format.
            // 2. Not too long in either domain name or domain labels.
            // Finally use our Uri class to do final check.
            try
            {
                Uri uri = ToUri(domainName);
                // A name containing ':' could be read as host plus port, so any colon is rejected
                // outright.
                if ((uri.HostNameType != UriHostNameType.Dns) ||
                    domainName.Contains(":"))
                {
                    error = Resource.GetString("EvteTo.CustomControls.Util.NetworkAddress.InvalidDomainNameFormat");
                    return false;
                }

                return true;
            }
            catch
            {
                error = Resource.GetString("EvteTo.CustomControls.Util.NetworkAddress.InvalidDomainNameFormat");
                return false;
            }
        }

        /// <summary>
        /// This function validates whether a host name is valid, according to the
        /// HTTP specifications in:
        /// http://tools.ietf.org/html/rfc2396#section-3.2.2.1
        /// </summary>
        /// <param name="hostName">Any local host name in the form of [hostname]. For example, "host1"</param>
        /// <param name="error">Not null or empty if validation is not successful</param>
        /// <returns>True if the host name is valid, otherwise return false</returns>
        public static bool ValidateHostName(string hostName, out string error)
        {
            error = null;

            // Local host name cannot have a '.' because we are not going to support subdomain syntax.
            if (hostName.Contains("."))
            {
                error = Resource.GetString("EvteTo.CustomControls.Util.NetworkAddress.InvalidHostNameWithPeriod");
                return false;
            }

            // As we do in ValidateDomainName...
            // ASCII host names are checked for length; non-ASCII host names
            // are converted to ASCII first.
            if (IsNameInASCII(hostName))
            {
                // The 63-character label limit applies because a host name is a single label.
                if (hostName.Length > MAX_FQDN_LABEL_LENGTH)
                {
                    error = Resource.GetString("EvteTo.CustomControls.Util.NetworkAddress.InvalidHostNameLength");
                    return false;
                }
            }
            else // contains non-ASCII characters
            {
                IdnMapping idnMapping = new IdnMapping();
                try
                {
                    hostName = idnMapping.GetAscii(hostName);
                }
                catch
                {
                    error = Resource.GetString("EvteTo.CustomControls.Util.NetworkAddress.InvalidI18nHostNameFormat");
                    return false;
                }
            }

            try
            {
                Uri uri = ToUri(hostName);
                if ((uri.HostNameType != UriHostNameType.Dns) ||
                    hostName.Contains(":"))
                {
                    error = Resource.GetString("EvteTo.CustomControls.Util.NetworkAddress.InvalidHostNameFormat");
                    return false;
                }

                return true;
            }
            catch
            {
                error = Resource.GetString("EvteTo.CustomControls.Util.NetworkAddress.InvalidHostNameFormat");
                return false;
            }
        }

        /// <summary>
        /// This function determines if a given name (domain or host name) contains
        /// ASCII character only.
        /// Name is really an IDN name aka RFC3490 name, and we are trying to determine if this name
        /// contains ASCII only.  In strings like "", we don't care if they are encoded properly.
        /// All we need to know is there are non-ASCII characters in this string.
        /// </summary>
        /// <param name="name">Domain or host name</param>
        /// <returns>True if the given name contains ASCII only, false otherwise.</returns>
        private static bool IsNameInASCII(string name)
        {
            // Using UTF-8 encoding rules, if the string has all ASCII characters,
            // the UTF-8 length should be the same as the string length.
            return !string.IsNullOrEmpty(name) && (Encoding.UTF8.GetByteCount(name) == name.Length);
        }
        #endregion
    }
}

/*
 * Tests the static NetworkAddress helpers. IPv4, IPv6 and host addresses are validated against a
 * set of allowed NetworkAddressType flags, with a readable error text on failure. The file also
 * checks domain and host names, IPv6 compression and expansion, and splitting the zone ID and
 * prefix off an address.
 */
using EvteTo.CustomControls.Util;
using Xunit;

namespace EvteTo.CustomControls.Tests
{
   public class NetworkAddressTests
   {
      /// <summary>
      /// Returns the error text for an address and asserts the out contract along the way: a valid
      /// result must come with a null error and an invalid one with a non-null error.
      /// </summary>
      private static string Error(string address, NetworkAddressType type)
      {
         string error;
         bool valid = NetworkAddress.ValidateNetworkAddress(address, type, out error);
         Assert.Equal(valid, error == null);
         return error;
      }

      [Fact]
      public void AddressesAreValidatedWithTheLocalizedErrorText()
      {
         // The flags combine, so an address passes when it fits any one of the allowed kinds.
         NetworkAddressType any = NetworkAddressType.IPv4 | NetworkAddressType.IPv6 | NetworkAddressType.Host;
         Assert.Null(Error("10.0.0.1", NetworkAddressType.IPv4));
         Assert.Null(Error("fe80::1", NetworkAddressType.IPv6));
         Assert.Null(Error("host.example.com:8443", NetworkAddressType.Host));
         Assert.Null(Error("10.0.0.1", any));
         // Each rejection carries its own message. The cases are a bad IPv4 value, a prefix where
         // none is allowed, an IPv4 address where only IPv6 or only a host is allowed, and a host
         // followed by a path.
         Assert.Equal("The IPv4 address is not valid.", Error("0.1.2.3", NetworkAddressType.IPv4));
         Assert.Equal("A subnet prefix is not allowed in this address.", Error("10.0.0.0/24", NetworkAddressType.IPv4));
         Assert.Equal("The IPv6 address is not valid.", Error("10.0.0.1", NetworkAddressType.IPv6));
         Assert.Equal("An IPv4 address is not allowed as the host address.", Error("10.0.0.1", NetworkAddressType.Host));
         Assert.Equal("The host address is not valid. Enter a host name or an IP address, with an optional port.",
            Error("host.example.com/path", NetworkAddressType.Host));

         string error;
         // With the prefix argument true, /24 and /64 are accepted, while /33 and /129 exceed the
         // 32-bit and 128-bit address lengths.
         Assert.True(NetworkAddress.ValidateIPv4Address("10.0.0.0/24", true, out error));
         Assert.False(NetworkAddress.ValidateIPv4Address("10.0.0.0/33", true, out error));
         Assert.Equal("The subnet prefix must be a number from 0 to 32.", error);
         Assert.True(NetworkAddress.ValidateIPv6Address("fe80::1/64", true, out error));
         Assert.False(NetworkAddress.ValidateIPv6Address("fe80::1/129", true, out error));
         Assert.Equal("The address prefix must be a number from 0 to 128.", error);
         Assert.True(NetworkAddress.ValidateSubnetMask("255.255.240.0"));
         Assert.False(NetworkAddress.ValidateSubnetMask("255.0.255.0"));
         // IPv6 text with an embedded IPv4 tail counts as neither an IPv4 address nor a subnet
         // mask.
         Assert.False(NetworkAddress.ValidateIPv4Address("2001:db8::10.0.0.1", false));
         Assert.False(NetworkAddress.ValidateSubnetMask("2001:db8::255.255.255.0"));
      }

      [Fact]
      public void DomainAndHostNamesAreChecked()
      {
         string error;
         Assert.True(NetworkAddress.ValidateDomainName("www.example.com", out error));
         // 64 a's exceed the 63-character label limit and get their own message. bad_name!.com
         // gets the general invalid-name message.
         Assert.False(NetworkAddress.ValidateDomainName(new string('a', 64) + ".com", out error));
         Assert.Equal("Each part of a domain name can have at most 63 characters.", error);
         Assert.False(NetworkAddress.ValidateDomainName("bad_name!.com", out error));
         Assert.Equal("The domain name is not valid.", error);
         Assert.True(NetworkAddress.ValidateHostName("server1", out error));
         // A host name is a single label, so a period or 64 characters makes it fail.
         Assert.False(NetworkAddress.ValidateHostName("server1.example", out error));
         Assert.Equal("A host name cannot contain a period.", error);
         Assert.False(NetworkAddress.ValidateHostName(new string('a', 64), out error));
         Assert.Equal("A host name can have at most 63 characters.", error);
      }

      [Fact]
      public void IPv6AddressesCompressAndDecompress()
      {
         // Compression drops leading zeros in each group and replaces the run of zero groups with
         // ::, keeping the %4 zone ID and the /64 prefix. Decompression pads every group back to
         // four digits, and ::1 expands to eight groups.
         Assert.Equal("1080::8:800:200C:417A%4/64", NetworkAddress.CompressIPv6Address("1080:0000:0000:0000:0008:0800:200C:417A%4/64"));
         Assert.Equal("1080:0000:0000:0000:0008:0800:200C:417A%4/64", NetworkAddress.DecompressIPv6Address("1080::8:800:200C:417A%4/64"));
         Assert.Equal("0000:0000:0000:0000:0000:0000:0000:0001", NetworkAddress.DecompressIPv6Address("::1"));
      }

      [Fact]
      public void ZoneIdAndPrefixAreSplitOff()
      {
         string addr, part;
         // The prefix is split off first and the zone ID stays with the address. A second call
         // then splits off the zone ID, and an address without % gives a null zone.
         NetworkAddress.ExtractAddressPrefix("fe80::1%4/64", out addr, out part);
         Assert.Equal(new[] { "fe80::1%4", "64" }, new[] { addr, part });
         NetworkAddress.ExtractZoneId(addr, out addr, out part);
         Assert.Equal(new[] { "fe80::1", "4" }, new[] { addr, part });
         NetworkAddress.ExtractZoneId("fe80::1", out addr, out part);
         Assert.Null(part);
         // Zone IDs are checked as numbers: 4 is accepted and eth0 is not.
         Assert.True(NetworkAddress.ValidateZoneId("4"));
         Assert.False(NetworkAddress.ValidateZoneId("eth0"));
      }
   }
}

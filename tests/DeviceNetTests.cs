/*
 * Tests DeviceNetAccess against DeviceNetUnit, a fake device registered with the simulated
 * controller under a unit name, which answers each request packet from a dictionary of attribute
 * bytes. Each test first resets the controller and registers the fake under PS11 with the seven
 * identity attributes of class 1, instance 1. The tests then read typed values and check how
 * requests are laid out, in which byte order values travel, and what happens on failure. Several
 * asserts check that SimulatedController.OpenStreams reports no stream left open on the unit
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DRAVEVIO.Robotics.AW.DeviceNet;
using DRAVEVIO.Robotics.Controllers;
using Xunit;

namespace DRAVEVIO.Robotics.AW.Tests
{
    /// <summary>
    /// A DeviceNet unit behind the controller's field bus: attributes by path, read with
    /// GetAttributeSingle and written with SetAttributeSingle. A reply starts with the message info
    /// byte; an unknown service or attribute gets an error reply.
    /// </summary>
    internal class DeviceNetUnit
    {
        /// <summary>
        /// Raw attribute bytes keyed by the string path that CreateStringPath builds; a Set
        /// replaces the entry and a Get returns it.
        /// </summary>
        public readonly Dictionary<string, byte[]> Attributes = new Dictionary<string, byte[]>();
        /// <summary>
        /// Every request in arrival order, so tests can check the service code and path that were
        /// sent.
        /// </summary>
        public readonly List<byte[]> Requests = new List<byte[]>();

        public static string PathOf(byte[] request)
        {
            // A request holds the path length at byte 2 and the ASCII path from byte 3, so "6,20
            // 01 24 01 30 01,2,2" (23 characters) gives request[2] = 23.
            return Encoding.ASCII.GetString(request, 3, request[2]);
        }

        public byte[] Answer(byte[] request)
        {
            Requests.Add(request);
            string path = PathOf(request);
            byte[] value;
            if (request[1] == (byte)DeviceNetAccess.ServiceCode.SetAttributeSingle)
            {
                // The value to store is whatever follows the path, so its length comes from the
                // packet rather than from a declared type.
                Attributes[path] = request.Skip(3 + request[2]).ToArray();
                return new byte[] { 0x90 };
            }
            // A successful Get returns the message info byte followed by the stored bytes, which
            // DeviceNetAccess strips before decoding.
            if (request[1] == (byte)DeviceNetAccess.ServiceCode.GetAttributeSingle && Attributes.TryGetValue(path, out value))
                return new byte[] { 0x8E }.Concat(value).ToArray();
            // This error reply covers any other service and any Get of a path that has no stored
            // attribute.
            return new byte[] { 0x94, 0x14, 0x00 };
        }
    }

    public class DeviceNetAccessTests
    {
        private static readonly byte Get = (byte)DeviceNetAccess.ServiceCode.GetAttributeSingle;
        private static readonly byte Set = (byte)DeviceNetAccess.ServiceCode.SetAttributeSingle;

        private static DeviceNetUnit PowerSource()
        {
            // Resetting first keeps devices and streams from an earlier test from answering this
            // one.
            SimulatedController.Reset();
            DeviceNetUnit unit = new DeviceNetUnit();
            // The arrays are attributes 1 to 7 in order. Multi-byte values are stored low byte
            // first: { 0xF5, 0x01 } is 501 and { 0x78, 0x56, 0x34, 0x12 } is 0x12345678. The
            // product name carries a leading length byte of 6.
            byte[][] identity = { new byte[] { 75, 0 }, new byte[] { 0x2B, 0 }, new byte[] { 0xF5, 0x01 }, new byte[] { 2, 7 }, new byte[] { 0x61, 0 },
                new byte[] { 0x78, 0x56, 0x34, 0x12 }, new byte[] { 6, (byte)'P', (byte)'S', (byte)'-', (byte)'5', (byte)'0', (byte)'0' } };
            for (int i = 0; i < identity.Length; i++)
                unit.Attributes[DeviceNetAccess.CreateStringPath(1, 1, (byte)(i + 1))] = identity[i];
            SimulatedController.RegisterDevice("PS11", unit.Answer);
            return unit;
        }

        private static string Parameter(byte attribute)
        {
            // Parameters live in class 0x64, instance 1, with one attribute number per test value.
            return DeviceNetAccess.CreateStringPath(0x64, 1, attribute);
        }

        [Fact]
        public void IdentityIsReadFromTheUnit()
        {
            DeviceNetUnit unit = PowerSource();
            using (DeviceNetAccess access = new DeviceNetAccess { UnitName = "PS11" })
            {
                Assert.Equal(75, access.VendorId);
                Assert.Equal(0x2B, access.DeviceType);
                Assert.Equal(501, access.ProductCode);
                Assert.Equal(new byte[] { 2, 7 }, access.Revision);
                Assert.Equal(new byte[] { 0x61, 0 }, access.Status);
                Assert.Equal(0x12345678u, access.SerialNumber);
                Assert.Equal("PS-500", access.ProductName);
            }
            Assert.Equal(Get, unit.Requests[0][1]);
            // Each identity property sends one Get, so the seventh request, index 6, asks for
            // attribute 7.
            Assert.Equal("6,20 01 24 01 30 01,2,2", DeviceNetUnit.PathOf(unit.Requests[0]));
            Assert.Equal("6,20 01 24 01 30 07,2,2", DeviceNetUnit.PathOf(unit.Requests[6]));
            Assert.Equal(0, SimulatedController.OpenStreams("PS11"));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TypedValuesGoToTheUnitAndBackInItsByteOrder(bool bigEndian)
        {
            DeviceNetUnit unit = PowerSource();
            byte[] reply;
            using (DeviceNetAccess access = new DeviceNetAccess { UnitName = "PS11", BigEndian = bigEndian })
            {
                access.SetUSInt(Set, Parameter(1), 200);
                Assert.Equal(200, access.GetUSInt(Get, Parameter(1)));
                // GetBool treats any nonzero byte as true, so 200 reads as true and 0 reads as
                // false.
                Assert.True(access.GetBool(Get, Parameter(1)));
                access.SetUSInt(Set, Parameter(1), 0, out reply);
                Assert.False(access.GetBool(Get, Parameter(1)));
                // The fake answers a Set with only the info byte, so nothing is left for reply
                // once that byte is stripped.
                Assert.Empty(reply);

                access.SetUInt(Set, Parameter(2), 0x1234);
                // BigEndian decides the order of the bytes on the wire: 0x1234 is stored as 12 34
                // when it is true and as 34 12 when it is false.
                Assert.Equal(bigEndian ? new byte[] { 0x12, 0x34 } : new byte[] { 0x34, 0x12 }, unit.Attributes[Parameter(2)]);
                Assert.Equal(0x1234, access.GetUInt(Get, Parameter(2)));
                access.SetUInt(Set, Parameter(2), 7, out reply);
                Assert.Equal(7, access.GetUInt(Get, Parameter(2)));

                access.SetInt(Set, Parameter(3), -2);
                Assert.Equal(-2, access.GetInt(Get, Parameter(3)));
                access.SetInt(Set, Parameter(3), -3, out reply);
                Assert.Equal(-3, access.GetInt(Get, Parameter(3)));

                access.SetUDInt(Set, Parameter(4), 0x89ABCDEF);
                Assert.Equal(bigEndian ? new byte[] { 0x89, 0xAB, 0xCD, 0xEF } : new byte[] { 0xEF, 0xCD, 0xAB, 0x89 }, unit.Attributes[Parameter(4)]);
                Assert.Equal(0x89ABCDEFu, access.GetUDInt(Get, Parameter(4)));
                access.SetUDInt(Set, Parameter(4), 5, out reply);
                Assert.Equal(5u, access.GetUDInt(Get, Parameter(4)));

                access.SetDInt(Set, Parameter(5), -100000);
                Assert.Equal(-100000, access.GetDInt(Get, Parameter(5)));
                access.SetDInt(Set, Parameter(5), 9, out reply);
                Assert.Equal(9, access.GetDInt(Get, Parameter(5)));

                unit.Attributes[Parameter(6)] = bigEndian ? new byte[] { 0, 1, 0xFF, 0xFE } : new byte[] { 1, 0, 0xFE, 0xFF };
                Assert.Equal(new ushort[] { 1, 0xFFFE }, access.GetUIntArray(Get, Parameter(6), 2));
                // The same four bytes decode as two unsigned words (1 and 0xFFFE) or as two signed
                // words (1 and -2).
                Assert.Equal(new short[] { 1, -2 }, access.GetIntArray(Get, Parameter(6), 2));

                unit.Attributes[Parameter(7)] = Encoding.ASCII.GetBytes("\u0003MIG");
                Assert.Equal("\u0003MIG", access.GetString(Get, Parameter(7)));
                // GetString keeps the length character; GetShortString uses it to cut off the
                // length and return the three letters after it.
                Assert.Equal("MIG", access.GetShortString(Get, Parameter(7)));
            }
        }

        [Fact]
        public void PacketsAndPathsAreLaidOutAsTheProtocolGives()
        {
            byte[] packet;
            DeviceNetAccess.PackDNHeader(0x0E, " 6,20 01 24 01 30 07,2,2 ", new byte[] { 9, 8 }, out packet);
            // The packet is 3 header bytes, then the 23-character path after the surrounding
            // spaces are trimmed, then 2 data bytes: 28 in all.
            Assert.Equal(28, packet.Length);
            Assert.Equal(new byte[] { 1, 0x0E, 23, (byte)'6' }, packet.Take(4));
            Assert.Equal(new byte[] { (byte)'2', 9, 8 }, packet.Skip(25));
            DeviceNetAccess.PackDNHeader(0x0E, "0,,2,2", null, out packet);
            // A null data array adds nothing, so the 6-character path gives 3 + 6 = 9 bytes.
            Assert.Equal(9, packet.Length);

            Assert.Equal("2,20 01,2,2", DeviceNetAccess.CreateStringPath(1, 0, 0));
            // Zero class, instance or attribute numbers are left out of the path. The leading
            // count gives the bytes in the segments, and numbers are written as two lowercase hex
            // digits.
            Assert.Equal("4,24 02 30 0a,2,2", DeviceNetAccess.CreateStringPath(0, 2, 10));
            Assert.Equal("0,,2,2", DeviceNetAccess.CreateStringPath(0, 0, 0));
        }

        [Fact]
        public void FailedExchangesThrowAndLeaveTheDeviceClosed()
        {
            DeviceNetUnit unit = PowerSource();
            // Three bytes cannot be decoded as a two-byte UInt, which triggers the format error.
            unit.Attributes[Parameter(1)] = new byte[] { 1, 2, 3 };
            DeviceNetAccess access = new DeviceNetAccess { UnitName = "PS11" };
            GeneralException wrongLength = Assert.Throws<GeneralException>(() => access.GetUInt(Get, Parameter(1)));
            Assert.Equal("Unknown data format", wrongLength.Message);
            Assert.Equal(0, SimulatedController.OpenStreams("PS11"));

            // Registering again under PS11 replaces the handler with one that throws, so the
            // exchange fails.
            SimulatedController.RegisterDevice("PS11", request => { throw new InvalidOperationException("bus off"); });
            Assert.Equal("Write failed", Assert.Throws<ApplicationException>(() => access.VendorId).Message);
            Assert.Equal(0, SimulatedController.OpenStreams("PS11"));

            access.UnitName = "PS99";
            Assert.Equal("Open failed", Assert.Throws<ApplicationException>(() => access.VendorId).Message);

            access.Dispose();
            Assert.Throws<NullReferenceException>(() => access.UnitName);
        }
    }
}

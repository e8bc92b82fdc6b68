using System;
using System.IO;
using System.Text;
using Xunit;

namespace IECSimulator.DriverAccess.Tests
{
    public class DriverWrapperTests
    {
        private static readonly uint SetProperty = DriverHelpers.ControlCode(40000, 2385, DriverHelpers.MethodBuffered, DriverHelpers.FileAnyAccess);

        private static readonly uint ReadFilePart = DriverHelpers.ControlCode(40000, 2423, DriverHelpers.MethodBuffered, DriverHelpers.FileAnyAccess);

        [Fact]
        public void EachFormReturnsZeroOrTheWin32Error()
        {
            using (var tree = new DeviceTree("0001"))
            {
                var file = Path.Combine(tree.Root, "part.bin");
                File.WriteAllBytes(file, new byte[] { 1, 2, 3, 4, 5 });
                var wrapper = new DriverWrapper(new NativeMethodsWrapper(), DeviceTree.DevicePath("0001"));
                var property = new DriverAccessModel.IEXP_SETPROP_REQ { pid = 1, type = 7, size = 4, value = new byte[256] };
                var buffer = new byte[3];

                Assert.True(wrapper.IsValid);
                Assert.Equal(1, wrapper.DeviceIOControl(DriverHelpers.ControlCode(40000, 1, DriverHelpers.MethodBuffered, DriverHelpers.FileAnyAccess)));
                Assert.Equal(87, wrapper.DeviceIOControl(SetProperty));
                Assert.Equal(0, wrapper.DeviceIOControl(SetProperty, property));
                Assert.Equal(0, wrapper.DeviceIOControl(ReadFilePart, Part(file), ref buffer));
                Assert.Equal(new byte[] { 1, 2, 3 }, buffer);
                Assert.Equal(0, wrapper.DeviceIOControl(ReadFilePart, Part(file), out uint value));
                Assert.Equal(0x04030201u, value);
                Assert.Equal(2, wrapper.DeviceIOControl(ReadFilePart, Part(file + ".missing"), out value));
                Assert.Equal(0u, value);
                Assert.Equal(87, wrapper.DeviceIOControl(ReadFilePart, out value));
            }
        }

        [Fact]
        public void IsNotValidWithoutTheDevice()
        {
            using (new DeviceTree("0001"))
            {
                Assert.False(new DriverWrapper(new NativeMethodsWrapper(), DeviceTree.DevicePath("0002")).IsValid);
                Assert.False(new DriverWrapper(new NativeMethodsWrapper(), string.Empty).IsValid);
            }
        }

        [Fact]
        public void ExitWindowsExSucceeds()
        {
            Assert.True(new NativeMethodsWrapper().ExitWindowsEx(0, 0));
        }

        private static DriverAccessModel.IEXP_UTIL_FILE_PART Part(string path)
        {
            var name = new byte[520];
            Encoding.Unicode.GetBytes(path).CopyTo(name, 0);
            return new DriverAccessModel.IEXP_UTIL_FILE_PART { length = 8192, path = name };
        }
    }
}

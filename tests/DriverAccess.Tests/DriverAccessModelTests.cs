using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace IECSimulator.DriverAccess.Tests
{
    public class DriverAccessModelTests
    {
        [Fact]
        public void FindsTheLastInstance()
        {
            using (new DeviceTree("0010"))
            {
                Assert.True(new DriverAccessModel().Valid);
            }
        }

        [Fact]
        public void ReadsBackTheWrittenProperties()
        {
            using (new DeviceTree("0001"))
            {
                var access = new DriverAccessModel();
                Assert.Equal(0, access.WriteProperty(42, 3));
                Assert.Equal(0, access.WriteProperty("template", 4));
                Assert.Equal(42u, access.ReadProperty(3));
                Assert.Equal("template", access.ReadProperty(4));
                Assert.Null(access.ReadProperty(5));
                Environment.SetEnvironmentVariable("IECSIM_LISTING_MS", "1500");
                Assert.Equal(42u, access.ReadProperty(3));
            }
        }

        [Fact]
        public void ReadsTheStartOfAFileAndFailsWhereThereIsNone()
        {
            using (var tree = new DeviceTree("0001"))
            {
                var content = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("IEC 61850 template ", 20)));
                var file = Path.Combine(tree.Root, "part.bin");
                File.WriteAllBytes(file, content);
                var access = new DriverAccessModel();

                var output = access.ReadFile(file);

                Assert.Equal(8194, output.Length);
                Assert.Equal(content, output.Take(content.Length));
                Assert.All(output.Skip(content.Length), b => Assert.Equal(0, b));
                Assert.Equal(2, Assert.Throws<Win32Exception>(() => access.ReadFile(file + ".missing")).NativeErrorCode);
            }
        }
    }
}

using System;
using System.Diagnostics;
using Xunit;

namespace IECSimulator.DriverAccess.Tests
{
    /// <summary>
    /// Runs the built SetTemplate.exe under mono as a user does.
    /// </summary>
    public class SetTemplateTests
    {
        [Fact]
        public void SetsTheTemplateAndKeepsItWhenNoneIsGiven()
        {
            using (new DeviceTree("0001"))
            {
                Assert.Equal(0, Run("5"));
                Assert.Equal(5u, new DriverAccessModel().ReadProperty(10));
                Assert.Equal(0, Run());
                Assert.Equal(5u, new DriverAccessModel().ReadProperty(10));
            }
        }

        [Fact]
        public void SetsOneWhereNoTemplateWasSetAndTheArgumentIsNoNumber()
        {
            using (new DeviceTree("0001"))
            {
                Assert.Equal(0, Run("abc"));
                Assert.Equal(1u, new DriverAccessModel().ReadProperty(10));
            }
        }

        [Fact]
        public void FailsWhenTheTemplateReadBackDiffers()
        {
            using (new DeviceTree("0001"))
            {
                Assert.Equal(-2, Run("-3"));
            }
        }

        [Fact]
        public void FailsWithoutDevice()
        {
            using (new DeviceTree())
            {
                Assert.Equal(-1, Run("5"));
            }
        }

        private static int Run(params string[] args)
        {
            var start = new ProcessStartInfo("mono", "SetTemplate.exe " + string.Join(" ", args))
            {
                UseShellExecute = false,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
            };
            using (var process = Process.Start(start))
            {
                process.WaitForExit();
                return (sbyte)process.ExitCode;
            }
        }
    }
}

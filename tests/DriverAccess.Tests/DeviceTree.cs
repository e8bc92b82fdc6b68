using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IECSimulator.DriverAccess.Tests
{
    /// <summary>
    /// A temporary IECSIM_DEVICES folder for the driver stand-in, with the device instances installed in it.
    /// </summary>
    public sealed class DeviceTree : IDisposable
    {
        private const string InterfaceClass = "#{e0233468-18dc-4d78-b714-db88573f9c56}";

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceTree"/> class and points IECSIM_DEVICES at it.
        /// </summary>
        /// <param name="instances">
        /// The instances to install, such as "0001".
        /// </param>
        public DeviceTree(params string[] instances)
        {
            this.Root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(this.Root);
            foreach (var instance in instances)
            {
                Directory.CreateDirectory(Path.Combine(this.Root, "ROOT#SYSTEM#" + instance + InterfaceClass));
            }

            Environment.SetEnvironmentVariable("IECSIM_DEVICES", this.Root);
        }

        /// <summary>
        /// Gets the folder of the device tree.
        /// </summary>
        public string Root { get; }

        /// <summary>
        /// Gives the name that opens a device instance.
        /// </summary>
        /// <param name="instance">
        /// The instance, such as "0001".
        /// </param>
        /// <returns>
        /// The device interface path.
        /// </returns>
        public static string DevicePath(string instance)
        {
            return "\\\\?\\ROOT#SYSTEM#" + instance + InterfaceClass;
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            Environment.SetEnvironmentVariable("IECSIM_DEVICES", null);
            Environment.SetEnvironmentVariable("IECSIM_LISTING_MS", null);
            Directory.Delete(this.Root, true);
        }
    }
}

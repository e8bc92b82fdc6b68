// Stand-in for the Windows Runtime's Windows.Devices.Enumeration, which does not run on Linux.
// It lists the devices of the driver stand-in (win32.c beside this file) under the folder named
// by IECSIM_DEVICES and reads the properties that the stand-in driver keeps in each device's folder.
// IECSIM_LISTING_MS, where set, is how many milliseconds the listing takes, as on a slow machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Windows.Devices.Enumeration
{
    /// <summary>
    /// A device interface found by <see cref="FindAllAsync"/>, with the properties asked for.
    /// </summary>
    public sealed class DeviceInformation
    {
        private const string DriverPropertyPrefix = "{97B3C382-2717-46F9-AC04-7FAB8DFA3547} ";

        private DeviceInformation(IReadOnlyDictionary<string, object> properties)
        {
            this.Properties = properties;
        }

        /// <summary>
        /// Gets the requested properties by key; a property never set has a null value.
        /// </summary>
        public IReadOnlyDictionary<string, object> Properties { get; }

        /// <summary>
        /// Starts listing the device interfaces whose class GUID is the filter's System.Devices.InterfaceClassGuid.
        /// </summary>
        /// <param name="aqsFilter">
        /// The AQS filter naming the interface class.
        /// </param>
        /// <param name="additionalProperties">
        /// The property keys to read for each device.
        /// </param>
        /// <returns>
        /// The operation whose results are the devices found.
        /// </returns>
        public static DeviceInformationOperation FindAllAsync(string aqsFilter, IEnumerable<string> additionalProperties)
        {
            var keys = additionalProperties.Distinct().ToList();
            var classGuid = Regex.Match(aqsFilter, "System\\.Devices\\.InterfaceClassGuid:=\"(\\{[^}]+\\})\"").Groups[1].Value;
            var root = Environment.GetEnvironmentVariable("IECSIM_DEVICES");
            int.TryParse(Environment.GetEnvironmentVariable("IECSIM_LISTING_MS"), out var listingTime);
            return new DeviceInformationOperation(Task.Delay(listingTime).ContinueWith(listing =>
                (IReadOnlyList<DeviceInformation>)(classGuid.Length == 0 || !Directory.Exists(root)
                    ? new List<DeviceInformation>()
                    : Directory.GetDirectories(root)
                        .Where(device => device.EndsWith("#" + classGuid, StringComparison.OrdinalIgnoreCase))
                        .OrderBy(device => device, StringComparer.Ordinal)
                        .Select(device => new DeviceInformation(keys.ToDictionary(key => key, key => ReadProperty(device, key))))
                        .ToList())));
        }

        private static object ReadProperty(string device, string key)
        {
            var file = key.StartsWith(DriverPropertyPrefix, StringComparison.Ordinal)
                       ? Path.Combine(device, key.Substring(DriverPropertyPrefix.Length))
                       : null;
            if (!File.Exists(file))
            {
                return null;
            }

            // The driver stand-in's file: the property type (4 bytes), then the value.
            var data = File.ReadAllBytes(file);
            switch (BitConverter.ToInt32(data, 0))
            {
                case 7:
                    return BitConverter.ToUInt32(data, 4);
                case 18:
                    return Encoding.Unicode.GetString(data, 4, data.Length - 4).TrimEnd('\0');
                default:
                    return data.Skip(4).ToArray();
            }
        }
    }

    /// <summary>
    /// The listing started by <see cref="DeviceInformation.FindAllAsync"/>.
    /// </summary>
    public sealed class DeviceInformationOperation
    {
        private readonly Task<IReadOnlyList<DeviceInformation>> task;

        internal DeviceInformationOperation(Task<IReadOnlyList<DeviceInformation>> task)
        {
            this.task = task;
        }

        /// <summary>
        /// Gets the devices found.
        /// </summary>
        /// <returns>
        /// The devices found.
        /// </returns>
        /// <exception cref="InvalidOperationException">
        /// The listing has not ended yet.
        /// </exception>
        public IReadOnlyList<DeviceInformation> GetResults()
        {
            if (!this.task.IsCompleted)
            {
                throw new InvalidOperationException("A method was called at an unexpected time.");
            }

            return this.task.Result;
        }

        /// <summary>
        /// Gives the listing as a task, to wait for its end.
        /// </summary>
        /// <returns>
        /// The task whose result is the devices found.
        /// </returns>
        public Task<IReadOnlyList<DeviceInformation>> AsTask()
        {
            return this.task;
        }
    }
}

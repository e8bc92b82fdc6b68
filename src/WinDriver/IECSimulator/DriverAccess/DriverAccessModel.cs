/*
 * Opens the first responding device interface among ten numbered root paths, then sends it
 * buffered I/O control requests to set properties or read a file. Property reads skip that handle
 * and go through Windows device enumeration instead. The constructor must run first, since it
 * picks the path held in wrapper, and each request struct is flattened by StructSerializer inside
 * the DriverWrapperExtensions overloads.
 */
using Windows.Devices.Enumeration;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace IECSimulator.DriverAccess
{
    public class DriverAccessModel
    {
        private DriverWrapper wrapper;

        public DriverAccessModel()
        {

            // Indices 1 to 10 become two-digit suffixes after "00", so i=3 gives "#0003#" and i=10
            // gives "#0010#"; the loop stops at the first path whose handle opens.
            for (int i = 1; i < 11; i++)
            {
                wrapper = new DriverWrapper(new NativeMethodsWrapper(),
                                                    "\\\\?\\ROOT#SYSTEM#00" + i.ToString().PadLeft(2, '0') +
                                                    "#{e0233468-18dc-4d78-b714-db88573f9c56}");
                if (wrapper.IsValid)
                {
                    break;
                }
            }

            // If no path opens, wrapper keeps the i=10 attempt and Valid is false; Program checks
            // it before any request.
            Valid = wrapper.IsValid;

        }

        public bool Valid { get; set; }

        public long WriteProperty(string property, byte pid)
        {
            byte[] buffer = new byte[256];
            // Size counts the UTF-16 bytes plus a two-byte terminator, so "abc" gives 8. The fresh
            // buffer already holds that zero terminator, and text over 128 characters makes CopyTo
            // throw.
            int size = 2 * (property.Length + 1);
            byte[] encoded = Encoding.Unicode.GetBytes(property);
            encoded.CopyTo(buffer, 0);
            var request = new IEXP_SETPROP_REQ
            {
                guid = Guid.NewGuid(),
                pid = pid,
                type = 18,
                size = size,
                value = buffer
            };

            return wrapper.DeviceIOControl(DriverHelpers.ControlCode(40000, 2385, DriverHelpers.MethodBuffered, DriverHelpers.FileAnyAccess), request);
        }

        public long WriteProperty(int property, byte pid)
        {
            byte[] buffer = new byte[256];
            // The int fills the first four bytes in machine byte order, and the rest of the buffer
            // stays zero.
            BitConverter.GetBytes(property).CopyTo(buffer, 0);
            var request = new IEXP_SETPROP_REQ
            {
                guid = Guid.NewGuid(),
                pid = pid,
                type = 7,
                size = 4,
                value = buffer
            };

            return wrapper.DeviceIOControl(DriverHelpers.ControlCode(40000, 2385, DriverHelpers.MethodBuffered, DriverHelpers.FileAnyAccess), request);
        }

        public byte[] ReadFile(string path)
        {
            // The 520 bytes hold 260 UTF-16 characters, matching the fixed path array; a longer
            // path makes CopyTo throw.
            byte[] buffer = new byte[520];
            byte[] encoded = Encoding.Unicode.GetBytes(path);
            encoded.CopyTo(buffer, 0);
            var request = new IEXP_UTIL_FILE_PART
            {
                length = 8192,
                offset = 0,
                path = buffer
            };

            // The whole array is returned even when the driver fills fewer bytes, because the
            // extension overload discards the returned byte count.
            byte[] output = new byte[8194];
            var result = wrapper.DeviceIOControl(DriverHelpers.ControlCode(40000, 2423, DriverHelpers.MethodBuffered, DriverHelpers.FileAnyAccess), request, ref output);
            if (result != 0)
                throw new Win32Exception((int)result);
            return output;
        }

        public object ReadProperty(int pid)
        {
            string aqsFilter = "System.Devices.InterfaceClassGuid:=\"{E0233468-18DC-4D78-B714-DB88573F9C56}\" AND System.Devices.InterfaceEnabled:=System.StructuredQueryType.Boolean#True";
            string wpdProperty = "{97B3C382-2717-46F9-AC04-7FAB8DFA3547} " + pid;

            var requestedProperties = new List<string>
            {
                wpdProperty
            };

            var task = DeviceInformation.FindAllAsync(aqsFilter, requestedProperties);
            task.AsTask().Wait();
            // If no enabled interface matches, FirstOrDefault yields null and the Properties
            // lookup throws, which Program reports as -3.
            var deviceInformation = task.GetResults().FirstOrDefault();
            if (deviceInformation.Properties.ContainsKey(wpdProperty))
                return deviceInformation.Properties[wpdProperty];
            else
                throw new KeyNotFoundException("Results did not contain key " + wpdProperty);

        }

        /// <summary>
        /// Pack = 1 removes padding, so the serialized request is 16+1+4+4+256 = 281 bytes, the
        /// input size Marshal.SizeOf reports.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct IEXP_SETPROP_REQ
        {
            public Guid guid;
            public byte pid; // Property ID
            public int type; // Property VT type
            public int size; // Property value buffer size
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] value;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct IEXP_UTIL_FILE_PART
        {
            public long offset; //file offset to read starting from
            public uint length; //number of bytes to read
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 520)]
            public byte[] path; // MAX_PATH WCHARs
        }

    }
}

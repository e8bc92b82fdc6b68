using System;
using System.Runtime.InteropServices;

namespace IECSimulator.DriverAccess
{
    /// <summary>
    /// A structure serializer helper class.
    /// </summary>
    public static class StructSerializer
    {
        /// <summary>
        /// Deserializes a byte array into the specific structure.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the structure.
        /// </typeparam>
        /// <param name="rawData">
        /// The byte array from which to deserialize.
        /// </param>
        /// <param name="position">
        /// The start position of the byte array.
        /// </param>
        /// <returns>
        /// The instance of the specific structure.
        /// </returns>
        public static T RawDeserialize<T>(byte[] rawData, int position)
        {

            int rawSize = Marshal.SizeOf(typeof(T));
            if (rawData == null || rawData.Length < rawSize)
            {
                return default(T);
            }

            IntPtr buffer = Marshal.AllocHGlobal(rawSize);
            Marshal.Copy(rawData, position, buffer, rawSize);
            // PtrToStructure copies into a managed object, so the unmanaged block can be freed
            // next.
            var retObj = Marshal.PtrToStructure(buffer, typeof(T));
            Marshal.FreeHGlobal(buffer);
            return (T)retObj;

        }

        /// <summary>
        /// Serializes an instance of a structure.
        /// </summary>
        /// <param name="anything">
        /// The instance of a structure.
        /// </param>
        /// <returns>
        /// The byte array of the serialized structure.
        /// </returns>
        public static byte[] RawSerialize(object anything)
        {

            int rawSize = Marshal.SizeOf(anything);
            IntPtr buffer = Marshal.AllocHGlobal(rawSize);
            // false because the block is freshly allocated and holds no prior structure to
            // release.
            Marshal.StructureToPtr(anything, buffer, false);
            byte[] rawDatas = new byte[rawSize];
            Marshal.Copy(buffer, rawDatas, 0, rawSize);
            Marshal.FreeHGlobal(buffer);
            return rawDatas;

        }
    }
}

/*
 * Holds Win32 access, sharing and I/O control constants plus small byte helpers. OpenDriver takes
 * its CreateFile flags from here, and DriverAccessModel builds its request codes with ControlCode.
 */
namespace IECSimulator.DriverAccess
{
    public static class DriverHelpers
    {
        public const uint FileAnyAccess = 0;
        public const uint MethodBuffered = 0;
        public const int FileDeviceIocBios = 0x89FF;
        public const int FileDeviceUnknown = 0x00000022;
        public const int FileDeviceAcpi = 50;
        public const uint FileShareRead = 0x1;
        public const uint FileShareWrite = 0x2;
        public const uint FileShareDelete = 0x4;
        public const int FileReadEA = 0x8;
        public const long Synchronize = 0x00100000L;
        public const long ReadControl = 0x00020000L;
        public const uint OpenExisting = 3;
        public const int FileReadData = 0x1;
        public const long StandardRightsRead = 0x00020000L;
        public const long FileGenericRead = FileReadData | FileReadAttributes | FileReadEA | ReadControl | Synchronize;
        public const uint GenericRead = 0x80000000;
        public const uint GenericWrite = 0x40000000;
        public const uint FileFlagNoBuffering = 0x20000000;
        public const uint FileReadAttributes = 0x0080;
        public const uint FileWriteAttributes = 0x0100;
        public const uint ErrorInsufficientBuffer = 122;
        public const uint FileAttributeNormal = 0x00000080;

        /// <summary>
        /// Characters below 256 map to their own code, so 'A' gives 65; any higher character
        /// becomes 0.
        /// </summary>
        public static byte CharToByte(char c)
        {

            if (c < 256)
            {
                return (byte)c;
            }
            else
            {
                return 0;
            }

        }

        /// <summary>
        /// Returns null if either input is null; otherwise it copies the first array and then the
        /// second, so {1,2} and {3} give {1,2,3}.
        /// </summary>
        public static byte[] AppendBuffer(byte[] firstBuffer, byte[] secondBuffer)
        {

            if (firstBuffer == null || secondBuffer == null)
            {
                return null;
            }
            byte[] dstBuffer = new byte[firstBuffer.Length + secondBuffer.Length];

            for (int i = 0; i < firstBuffer.Length; i++)
            {

                dstBuffer[i] = firstBuffer[i];

            }

            for (int i = 0; i < secondBuffer.Length; i++)
            {

                dstBuffer[i + firstBuffer.Length] = secondBuffer[i];

            }

            return dstBuffer;

        }

        /// <summary>
        /// Packs device type into bits 16 and up, access into bits 14-15, function into bits 2-13
        /// and method into bits 0-1, so ControlCode(0x22, 1, 0, 0) gives 0x220004. A value wider
        /// than its slot spills into the neighbouring bits.
        /// </summary>
        public static uint ControlCode(uint deviceType, uint function, uint method, uint access)
        {
            return (deviceType << 16) | (access << 14) | (function << 2) | method;
        }

        /// <summary>
        /// Uses the same packing with FileDeviceIocBios as device type, the buffered method and any
        /// access.
        /// </summary>
        public static uint CreateCode(uint function)
        {
            return ControlCode(FileDeviceIocBios, function, MethodBuffered, FileAnyAccess);
        }
    }
}

using System;

namespace IECSimulator.DriverAccess
{
    /// <summary>
    /// A driver access wrapper interface.
    /// </summary>
    public interface IDriverWrapper
    {
        /// <summary>
        /// Gets a value indicating whether the device driver is valid.
        /// </summary>
        bool IsValid { get; }

        /// <summary>
        /// Returns 0 on success, otherwise a Win32 error code. outBufferSize should not exceed
        /// outBuffer's length.
        /// </summary>
        long DeviceIOControl(
            uint functionId,
            byte[] inputBuffer,
            uint inputBufferSize,
            ref byte[] outBuffer,
            uint outBufferSize,
            ref uint bytesReturned,
            IntPtr overlapped);
    }
}

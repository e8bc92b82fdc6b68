/*
 * Implements the native-call interface by passing each method through to NativeMethods. The one
 * change is in DeviceIOControl, which turns the boolean result into 0 on success or the thread's
 * last Win32 error code.
 */
using System;
using System.Runtime.InteropServices;

namespace IECSimulator.DriverAccess
{
    /// <summary>
    /// A wrapper for the native methods.
    /// </summary>
    public class NativeMethodsWrapper : INativeMethodsWrapper
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NativeMethodsWrapper"/> class.
        /// </summary>
        public NativeMethodsWrapper()
        {

        }
        /// <summary>
        /// On failure the handle comes back invalid rather than null, so TryOpenHandle in
        /// DriverWrapper checks IsInvalid and IsClosed before using it.
        /// </summary>
        public SafeHandle CreateFile(
                                            string fileName,
                                            uint desiredAccess,
                                            uint shareMode,
                                            IntPtr securityAttributes,
                                            uint creationDisposition,
                                            uint flagsAndAttributes,
                                            IntPtr templateFile)
        {

            return NativeMethods.CreateFile(
                                    fileName,
                                    desiredAccess,
                                    shareMode,
                                    securityAttributes,
                                    creationDisposition,
                                    flagsAndAttributes,
                                    templateFile);

        }

        public long DeviceIOControl(
                                       SafeHandle handle,
                                       uint functionId,
                                       byte[] inputBuffer,
                                       uint inputBufferSize,
                                       ref byte[] outBuffer,
                                       uint outBufferSize,
                                       ref uint bytesReturned,
                                        IntPtr overlapped)
        {

            // The array goes to the native call directly, so the driver writes its reply into the
            // caller's outBuffer, and bytesReturned receives the byte count.
            bool success = NativeMethods.DeviceIoControl(
                                            handle,
                                            functionId,
                                            inputBuffer,
                                            inputBufferSize,
                                            outBuffer,
                                            outBufferSize,
                                            ref bytesReturned,
                                            overlapped);
            // The error is read straight after the call, before any other call can replace it; on
            // success it is read but discarded.
            var errorCode = Marshal.GetLastWin32Error();
            return success ? 0 : errorCode;

        }

        /// <summary>
        /// Passes flags and reason straight through and returns the native success value.
        /// </summary>
        public bool ExitWindowsEx(int flags, int reason)
        {
            return NativeMethods.ExitWindowsEx(flags, reason);
        }
    }
}

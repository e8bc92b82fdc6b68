/*
 * Puts the Win32 calls behind an interface so DriverWrapper can take another implementation.
 * DriverWrapper opens a handle through the OpenDriver extension, which calls CreateFile, and
 * passes that handle to DeviceIOControl.
 */
using System;
using System.Runtime.InteropServices;

namespace IECSimulator.DriverAccess
{
    public interface INativeMethodsWrapper
    {
        SafeHandle CreateFile(
                        string fileName,
                        uint desiredAccess,
                        uint shareMode,
                        IntPtr securityAttributes,
                        uint creationDisposition,
                        uint flagsAndAttributes,
                        IntPtr templateFile);

        /// <summary>
        /// Returns 0 on success or a Win32 error code, which is the value the extension overloads
        /// test.
        /// </summary>
        long DeviceIOControl(
                        SafeHandle handle,
                        uint functionId,
                        byte[] inputBuffer,
                        uint inputBufferSize,
                        ref byte[] outBuffer,
                        uint outBufferSize,
                        ref uint bytesReturned,
                         IntPtr overlapped);

        bool ExitWindowsEx(int flags, int reason);
    }
}

using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;

namespace IECSimulator.DriverAccess
{
        /// <summary>
        /// A wrapper for a device driver.
        /// </summary>
        public class DriverWrapper : IDriverWrapper
        {
            private readonly INativeMethodsWrapper wrapper;

            private readonly string driverName;

            /// <summary>
            /// Initializes a new instance of the <see cref="DriverWrapper"/> class.
            /// </summary>
            /// <param name="wrapper">
            /// The native method wrapper.
            /// </param>
            /// <param name="driverNameFormat">
            /// The formatted name of the device driver.
            /// </param>
            /// <param name="args">
            /// Arguments to the format operation.
            /// </param>
            public DriverWrapper(
                INativeMethodsWrapper wrapper,
                string driverNameFormat,
                params object[] args)
                : this(wrapper, string.Format(CultureInfo.InvariantCulture, driverNameFormat, args))
            {
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="DriverWrapper"/> class.
            /// </summary>
            /// <param name="wrapper">
            /// The native method wrapper.
            /// </param>
            /// <param name="driverName">
            /// The name of the device driver.
            /// </param>
            public DriverWrapper(INativeMethodsWrapper wrapper, string driverName)
            {

            if (string.IsNullOrEmpty(driverName))
                {
                    this.IsValid = false;
                    return;
                }

                this.driverName = driverName;
                this.wrapper = wrapper;
                // Sets the principal for the current thread only.
                Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                // Validity reflects only whether a handle could be opened here. It is not
                // rechecked on later calls.
                this.IsValid = this.TryInitialize();
            }

            /// <summary>
            /// Gets a value indicating whether the device driver is valid.
            /// </summary>
            public bool IsValid { get; private set; }

            /// <summary>
            ///  Issues the device I/O control.
            /// </summary>
            /// <param name="functionId">
            /// The function identifier.
            /// </param>
            /// <param name="inputBuffer">
            /// A buffer which contains the input data.
            /// </param>
            /// <param name="inputBufferSize">
            /// The size of the input buffer.
            /// </param>
            /// <param name="outBuffer">
            /// A buffer to receive the output data.
            /// </param>
            /// <param name="outBufferSize">
            /// The size of the output buffer.
            /// </param>
            /// <param name="bytesReturned">
            /// Receives the number of bytes stored in the output buffer.
            /// </param>
            /// <param name="overlapped">
            /// An optional asynchronous input/output (I/O) callback routine.
            /// </param>
            /// <returns>
            /// Returns 0 if the operation succeed; otherwise returns the error code.
            /// </returns>
            public long DeviceIOControl(
                uint functionId,
                byte[] inputBuffer,
                uint inputBufferSize,
                ref byte[] outBuffer,
                uint outBufferSize,
                  ref uint bytesReturned,
                 IntPtr overlapped)
            {

                using (var handle = this.TryOpenHandle())
                {
                    return this.wrapper.DeviceIOControl(
                            handle,
                            functionId,
                            inputBuffer,
                            inputBufferSize,
                            ref outBuffer,
                            outBufferSize,
                            ref bytesReturned,
                            overlapped);
                }
            }

            /// <summary>
            /// Opens and immediately closes a handle just to probe that the device exists.
            /// </summary>
            private bool TryInitialize()
            {
                using (var handle = this.TryOpenHandle())
                {
                    return handle != null;
                }
            }

            /// <summary>
            /// Returns an open handle owned by the caller, or null on any failure. Exceptions from
            /// opening are swallowed.
            /// </summary>
            private SafeHandle TryOpenHandle()
            {

                SafeHandle safeHandle = null;
                SafeHandle resultHandle = null;

                try
                {

                    safeHandle = this.wrapper.OpenDriver(this.driverName);

                    if (safeHandle != null && !safeHandle.IsInvalid && !safeHandle.IsClosed)
                    {
                        /* to the caller */
                        resultHandle = safeHandle;
                        /* avoid disposing */
                        safeHandle = null;
                    }

                }
                catch (Exception)
                {
                    /* intentionally no throw */
                }
                finally
                {

                    // Still set only when the handle was unusable, so it is released here rather
                    // than leaked.
                    if (safeHandle != null)
                    {
                        safeHandle.Dispose();
                        safeHandle = null;
                    }
                }

                return resultHandle;

            }

        }
    }

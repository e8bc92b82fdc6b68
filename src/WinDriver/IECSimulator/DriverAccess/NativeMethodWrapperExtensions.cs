using System;
using System.Runtime.InteropServices;

namespace IECSimulator.DriverAccess
{
    /// <summary>
    /// Native method wrapper extensions.
    /// </summary>
    public static class NativeMethodWrapperExtensions
    {
        /// <summary>
        /// Opens the device driver.
        /// </summary>
        /// <param name="wrapper">
        /// The instance of the native method wrapper.
        /// </param>
        /// <param name="driverName">
        /// The name of the device driver.
        /// </param>
        /// <returns>
        /// Returns the handle of the device driver.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="wrapper"/> is null.
        /// </exception>
        public static SafeHandle OpenDriver(
            this INativeMethodsWrapper wrapper,
            string driverName)
        {

            if (wrapper == null)
            {
                throw new ArgumentNullException("wrapper");
            }

            return wrapper.CreateFile(
                    driverName,
                    DriverHelpers.GenericRead | DriverHelpers.GenericWrite,
                    DriverHelpers.FileShareRead | DriverHelpers.FileShareWrite,
                    IntPtr.Zero,
                    DriverHelpers.OpenExisting,
                    DriverHelpers.FileAttributeNormal,
                    IntPtr.Zero);

        }
    }
}

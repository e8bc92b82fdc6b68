using System;
using System.Runtime.InteropServices;

namespace IECSimulator.DriverAccess
{
    /// <summary>
    /// Device driver wrapper extensions.
    /// </summary>
    public static class DriverWrapperExtensions
    {
        /// <summary>
        /// Issues the device I/O control.
        /// </summary>
        /// <param name="wrapper">
        /// The device driver wrapper.
        /// </param>
        /// <param name="function">
        /// The function identifier.
        /// </param>
        /// <returns>
        /// Returns 0 if the operation succeed; otherwise returns the error code.
        /// </returns>
        public static long DeviceIOControl(
            this IDriverWrapper wrapper,
            uint function)
        {

            if (wrapper == null)
            {
                throw new ArgumentNullException("wrapper");
            }

            uint returned = 0;
            byte[] output = new byte[0];
            return wrapper.DeviceIOControl(
                function,
                null,
                0,
                ref output,
                0,
                ref returned,
                IntPtr.Zero);

        }

        /// <summary>
        /// Issues the device I/O control.
        /// </summary>
        /// <param name="wrapper">
        /// The device driver wrapper.
        /// </param>
        /// <param name="function">
        /// The function identifier.
        /// </param>
        /// <param name="input">
        /// An optional buffer which contains the input data.
        /// </param>
        /// <returns>
        /// Returns 0 if the operation succeed; otherwise returns the error code.
        /// </returns>
        public static long DeviceIOControl(
            this IDriverWrapper wrapper,
            uint function,
            object input)
        {

            if (wrapper == null)
            {
                throw new ArgumentNullException("wrapper");
            }

            // Size comes from the marshaled layout, not from the managed object. Null input sends
            // a zero-length buffer.
            var inputBufferSize = (uint)(input == null ? 0 : Marshal.SizeOf(input));
            uint returned = 0;
            var inputBuffer = input == null
                              ? new byte[0]
                              : StructSerializer.RawSerialize(input);
            byte[] output = new byte[0];
            return wrapper.DeviceIOControl(
                function,
                inputBuffer,
                inputBufferSize,
                ref output,
                0,
                ref returned,
                IntPtr.Zero);

        }

        /// <summary>
        /// Issues the device I/O control.
        /// </summary>
        /// <param name="wrapper">
        /// The device driver wrapper.
        /// </param>
        /// <param name="function">
        /// The function identifier.
        /// </param>
        /// <param name="input">
        /// An optional buffer which contains the input data.
        /// </param>
        /// <param name="returnBuffer">
        /// A buffer to receive the output data.
        /// </param>
        /// <returns>
        /// Returns 0 if the operation succeed; otherwise returns the error code.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// One or more parameters are null.
        /// </exception>
        public static long DeviceIOControl(
            this IDriverWrapper wrapper,
            uint function,
            object input,
            ref byte[] returnBuffer)
        {

            if (wrapper == null)
            {
                throw new ArgumentNullException("wrapper");
            }

            if (returnBuffer == null)
            {
                throw new ArgumentNullException("returnBuffer");
            }

            var inputBufferSize = (uint)(input == null ? 0 : Marshal.SizeOf(input));
            uint returned = 0;
            var inputBuffer = input == null
                              ? new byte[0]
                              : StructSerializer.RawSerialize(input);
            var outputBufferSize = (uint)returnBuffer.Length;
            return wrapper.DeviceIOControl(
                function,
                inputBuffer,
                inputBufferSize,
                ref returnBuffer,
                outputBufferSize,
                ref returned,
                IntPtr.Zero);

        }

        /// <summary>
        ///  Issues the device I/O control.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the expected result value.
        /// </typeparam>
        /// <param name="wrapper">
        /// The device driver wrapper.
        /// </param>
        /// <param name="function">
        /// The function identifier.
        /// </param>
        /// <param name="output">
        /// Receives a result value in the specific type.
        /// </param>
        /// <returns>
        /// Returns 0 if the operation succeed; otherwise returns the error code.
        /// </returns>
        public static long DeviceIOControl<T>(
            this IDriverWrapper wrapper,
            uint function,
            out T output)
        {

            if (wrapper == null)
            {
                throw new ArgumentNullException("wrapper");
            }

            // Same as the overload below with no input.
            return DriverWrapperExtensions.DeviceIOControl<T>(wrapper, function, null, out output);

        }

        /// <summary>
        /// Issues the device I/O control.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the expected result value.
        /// </typeparam>
        /// <param name="wrapper">
        /// The device driver wrapper.
        /// </param>
        /// <param name="function">
        /// The function identifier.
        /// </param>
        /// <param name="input">
        /// An optional buffer which contains the input data.
        /// </param>
        /// <param name="output">
        /// Receives a result value in the specific type.
        /// </param>
        /// <returns>
        /// Returns 0 if the operation succeed; otherwise returns the error code.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="wrapper"/> is null.
        /// </exception>
        public static long DeviceIOControl<T>(
            this IDriverWrapper wrapper,
            uint function,
            object input,
            out T output)
        {

            if (wrapper == null)
            {
                throw new ArgumentNullException("wrapper");
            }

            output = default(T);
            var outputBufferSize = (uint)Marshal.SizeOf(typeof(T));
            var returnBuffer = new byte[outputBufferSize];
            long result = wrapper.DeviceIOControl(function, input, ref returnBuffer);
            if (0 == result)
            {
                output = StructSerializer.RawDeserialize<T>(returnBuffer, 0);
            }

            return result;

        }
    }
}

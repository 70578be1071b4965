/*
 * P/Invoke declarations for the Windows networking functions in mpr.dll, used to open and cancel a
 * connection to a remote machine and to read extended provider errors. A helper also turns Win32
 * error codes into the HRESULT form that IOException.HResult carries, so the two can be compared.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text;

namespace PasswordManagement.Client
{
    [ExcludeFromCodeCoverage]
    internal static class NativeMethods
    {
        private const int FACILITY_WIN32 = 7;

        public const int NO_ERROR = 0;
        public const int ERROR_INVALID_PASSWORD = 86;
        public const int ERROR_EXTENDED_ERROR = 1280;
        public const int ERROR_LOGON_FAILURE = 1326;

        [DllImport("mpr.dll", EntryPoint = "WNetAddConnection2")]
        public static extern int WNetAddConnection2(
            ref NETRESOURCE nr,
            string username,
            string password,
            [MarshalAs(UnmanagedType.U4)] ConnectionFlags flags);

        [DllImport("mpr.dll")]
        public static extern int WNetCancelConnection2(
            string name,
            [MarshalAs(UnmanagedType.U4)] ConnectionFlags flags,
            [MarshalAs(UnmanagedType.Bool)] bool force);

        [DllImport("mpr.dll")]
        public static extern int WNetGetLastError(
            ref uint errorCode,
            StringBuilder errorText,
            int errorTextBufferSize,
            StringBuilder providerName,
            int providerNameBufferSize);

        /// <summary>
        /// Positive codes get facility 7 and the failure bit, so 1326 (0x52E) becomes 0x8007052E
        /// and 86 (0x56) becomes 0x80070056. Zero and negative values pass through unchanged.
        /// </summary>
        public static int HResultFromWin32(int errorCode)
        {
            if (errorCode > 0)
            {
                return (int) ((errorCode & 0x0000FFFF | (FACILITY_WIN32 << 16) | 0x80000000));
            }

            return errorCode;
        }
    }
}

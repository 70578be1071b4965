/*
 * Fields are marshalled in declaration order to match the native structure, so their order and
 * types must not change.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace PasswordManagement.Client
{
    // The Win32 NETRESOURCE structure that WNetAddConnection2 takes
    [ExcludeFromCodeCoverage]
    [StructLayout(LayoutKind.Sequential)]
    internal struct NETRESOURCE
    {
        public int Scope;
        public int Type;
        public int DisplayType;
        public int Usage;
        public string LocalName;
        public string RemoteName;
        public string Comment;
        public string Provider;
    }
}

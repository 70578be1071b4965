using System;

namespace PasswordManagement.Client
{
    // The flags argument of WNetAddConnection2 and WNetCancelConnection2; the client passes none
    [Flags]
    internal enum ConnectionFlags : uint
    {
    }
}

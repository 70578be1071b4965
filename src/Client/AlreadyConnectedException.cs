/*
 * Exception raised when a client that already holds an open pipe is asked to connect to a
 * different server or pipe. It keeps the existing server and pipe names for callers.
 */
using System.Diagnostics.CodeAnalysis;
using PasswordManagement.Client.Properties;

namespace PasswordManagement.Client
{
    [ExcludeFromCodeCoverage]
    public class AlreadyConnectedException : System.Exception
    {
        public AlreadyConnectedException(string serverName, string pipeName)
            : base(string.Format(Resources.AlreadyConnected, serverName, pipeName))
        {
            ServerName = serverName;
            PipeName = pipeName;
        }

        public string ServerName { get; }

        public string PipeName { get; }
    }
}

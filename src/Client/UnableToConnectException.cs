/*
 * Wraps any failure to open the pipe connection in one exception type with a resource message,
 * keeping the cause as the inner exception.
 */
using System.Diagnostics.CodeAnalysis;
using PasswordManagement.Client.Properties;

namespace PasswordManagement.Client
{
    [ExcludeFromCodeCoverage]
    public class UnableToConnectException : System.Exception
    {
        public UnableToConnectException(System.Exception innerException)
            : base(Resources.UnableToConnect, innerException)
        {
        }
    }
}

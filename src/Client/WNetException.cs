/*
 * Carries the extended network error reported by WNetGetLastError: the provider's numeric code,
 * its error text and the provider name. All three are folded into the message through a resource
 * format string.
 */
using System.Diagnostics.CodeAnalysis;
using PasswordManagement.Client.Properties;

namespace PasswordManagement.Client
{
    [ExcludeFromCodeCoverage]
    public class WNetException : System.Exception
    {
        public WNetException(uint errorCode, string error, string providerName) : base(string.Format(Resources.NetProviderError, providerName, errorCode, error))
        {
            ErrorCode = errorCode;
            Error = error;
            ProviderName = providerName;
        }

        public uint ErrorCode { get; }

        public string Error { get; }

        public string ProviderName { get; }
    }
}

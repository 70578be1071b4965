/*
 * Opens a network connection to a server with an empty user name and password when constructed,
 * and cancels it on Dispose, so the object's lifetime brackets the session. Both calls send their
 * return code through one handler: in the constructor a failure throws, while in Dispose it is
 * only logged. An extended-error code triggers a WNetGetLastError lookup and is reported as a
 * WNetException. Any other nonzero code becomes a Win32Exception.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using PasswordManagement.Client.Logging;

namespace PasswordManagement.Client
{
    [ExcludeFromCodeCoverage]
    internal class NullSession : IDisposable
    {
        private readonly ILog _log = LogProvider.GetCurrentClassLogger();
        private readonly string _serverName;

        public NullSession(string serverName)
        {
            _serverName = serverName ?? throw new ArgumentNullException(nameof(serverName));

            // The local name "." is passed as it is; any other name gets a leading double
            // backslash, so "srv" becomes \\srv. Dispose repeats this rule so it cancels the same
            // name it opened.
            var nr = new NETRESOURCE { RemoteName = serverName == "." ? serverName : @"\\" + serverName };

            _log.Debug("Calling WNetAddConnection2(\"{0}\", \"\", \"\", 0)", nr.RemoteName);
            var result = NativeMethods.WNetAddConnection2(ref nr, string.Empty, string.Empty, 0);

            HandleErrorCode(result, "WNetAddConnection2", false);
        }

        public void Dispose()
        {
            _log.Debug("Calling WNetCancelConnection2(\"{0}\", 0, {1})", _serverName == "." ? _serverName : @"\\" + _serverName, false);
            var result = NativeMethods.WNetCancelConnection2(_serverName == "." ? _serverName : @"\\" + _serverName, 0, false);

            HandleErrorCode(result, "WNetCancelConnection2", true);
        }

        /// <summary>
        /// logOnly decides whether a failure is thrown or only logged. The WNetGetLastError result
        /// is checked with the same flag, so a failed lookup can throw before the WNetException is
        /// built.
        /// </summary>
        private void HandleErrorCode(int errorCode, string functionName, bool logOnly)
        {
            switch (errorCode)
            {
                case NativeMethods.NO_ERROR:
                    break;
                case NativeMethods.ERROR_EXTENDED_ERROR:
                {
                    var errorText = new StringBuilder(2048);
                    var providerName = new StringBuilder(2048);
                    uint nativeErrorCode = 0;
                    var lastErrorResult = NativeMethods.WNetGetLastError(ref nativeErrorCode, errorText, errorText.Capacity, providerName, providerName.Capacity);

                    HandleErrorCode(lastErrorResult, "WNetGetLastError", logOnly);

                    var wNetException = new WNetException(nativeErrorCode, errorText.ToString(), providerName.ToString());
                    _log.ErrorException("{function} returned {error}", wNetException, functionName, errorCode);
                    if (!logOnly)
                    {
                        throw wNetException;
                    }

                    break;
                }
                default:
                {
                    var nativeException = new System.ComponentModel.Win32Exception(errorCode);
                    _log.ErrorException("{function} returned {error}", nativeException, functionName, errorCode);
                    if (!logOnly)
                    {
                        throw nativeException;
                    }

                    break;
                }
            }
        }
    }
}

/*
 * Client side of a named-pipe protocol. Each operation sends one delimited request of command,
 * target and arguments, then reads back one message-mode reply whose first field says whether the
 * request succeeded. Connect must run before any request; it stores the open stream and the server
 * and pipe names. On a logon or bad-password failure, Connect opens a NullSession and retries
 * once. Secret replies become SecureString values, a failed reply is rebuilt from JSON into an
 * ApplicationException, and every operation logs its failure and rethrows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Security;
using Client.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PasswordManagement.Client.Logging;
using PasswordManagement.Client.Properties;
using PasswordManagement.Interfaces;

namespace PasswordManagement.Client
{
    public class PasswordManagementClient : IPasswordManagementClient
    {
        private readonly ILog _log = LogProvider.GetCurrentClassLogger();
        /// <summary>
        /// _clientStream, _serverName and _pipeName describe the current connection. The names
        /// change only on a successful connect, so a failed attempt leaves the previous names in
        /// place while the stream is null.
        /// </summary>
        private NamedPipeClientStream _clientStream;
        /// <summary>
        /// Non-null only while a retry after a logon failure holds an anonymous network session;
        /// Dispose and failed connects release it.
        /// </summary>
        private NullSession _nullSession;
        private string _pipeName;
        private string _serverName;

        [ExcludeFromCodeCoverage]
        public void Dispose()
        {
            _clientStream?.Dispose();
            _nullSession?.Dispose();
        }

        /// <inheritdoc />
        public void ChangePassword(Target target, string userName)
        {
            // Send instruction to server process
            try
            {
                SendToServer(Command.ChangePassword, target, userName);
            }
            catch (Exception ex)
            {
                _log.ErrorException("Unable to change password for \"{data}\"", ex, userName);
                throw;
            }
        }

        [ExcludeFromCodeCoverage]
        public void Connect()
        {
            Connect(Environment.MachineName);
        }

        /// <summary>
        /// Uses the fixed pipe name and a 5000 ms connect timeout.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void Connect(string server)
        {
            // Open pipe client
            Connect(server, Constants.PIPE_NAME, 5000);
        }

        /// <summary>
        /// After connecting, this asks the server for its version. An older server causes a
        /// NotSupportedException, but the pipe stays open.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void Connect(string server, Version minimumServerVersion)
        {
            // Open pipe client
            Connect(server, Constants.PIPE_NAME, 5000);

            // Check server version for compatibility
            GetServerVersion(out var displayName, out var version);
            if (version < minimumServerVersion)
            {
                throw new NotSupportedException(string.Format(
                    Resources.Unsupported_Password_Management_Server_version,
                    version, minimumServerVersion));
            }
        }

        [ExcludeFromCodeCoverage]
        public void Connect(Version minimumServerVersion)
        {
            Connect(Environment.MachineName, minimumServerVersion);
        }

        public void CreateDatabase(string name)
        {
            // Send instruction to server process
            try
            {
                SendToServer(Command.CreateResource, Target.Database, name);
            }
            catch (Exception ex)
            {
                _log.ErrorException("Unable to create database \"{data}\"", ex, name);
                throw;
            }
        }

        /// <summary>
        /// The reply text is JSON for a SecureString, read back through SecureStringJsonConverter.
        /// A null resourceName joins as an empty trailing field, so "bob" with no resource sends
        /// "CreateUser&lt;tab&gt;target&lt;tab&gt;bob&lt;tab&gt;".
        /// </summary>
        public SecureString CreateUser(Target target, string userName, string resourceName = null)
        {
            // Send instruction to server process
            try
            {
                var response = SendToServer(Command.CreateUser, target, userName, resourceName);
                return JsonConvert.DeserializeObject<SecureString>(response, new SecureStringJsonConverter());
            }
            catch (Exception ex)
            {
                _log.ErrorException("Unable to create user \"{data}\"", ex, userName);
                throw;
            }
        }

        public void CreateVirtualHost(string name)
        {
            // Send instruction to server process
            try
            {
                SendToServer(Command.CreateResource, Target.VirtualHost, name);
            }
            catch (Exception ex)
            {
                _log.ErrorException("Unable to create virtual host \"{data}\"", ex, name);
                throw;
            }
        }

        public void DeleteDatabase(string name)
        {
            // Send instruction to server process
            try
            {
                SendToServer(Command.DeleteResource, Target.Database, name);
            }
            catch (Exception ex)
            {
                _log.ErrorException("Unable to delete database \"{data}\"", ex, name);
                throw;
            }
        }

        public void DeleteUser(Target target, string userName, string resourceName = null)
        {
            // Send instruction to server process
            try
            {
                SendToServer(Command.DeleteUser, target, userName, resourceName);
            }
            catch (Exception ex)
            {
                _log.ErrorException("Unable to delete user \"{data}\"", ex, userName);
                throw;
            }
        }

        public void DeleteVirtualHost(string name)
        {
            // Send instruction to server process
            try
            {
                SendToServer(Command.DeleteResource, Target.VirtualHost, name);
            }
            catch (Exception ex)
            {
                _log.ErrorException("Unable to delete virtual host \"{data}\"", ex, name);
                throw;
            }
        }

        public SecureString GetPasswordForUser(Target target, string userName)
        {
            // Send instruction to server process
            try
            {
                var response = SendToServer(Command.GetPasswordForUser, target, userName);
                return JsonConvert.DeserializeObject<SecureString>(response, new SecureStringJsonConverter());
            }
            catch (Exception ex)
            {
                _log.ErrorException("Unable to get password for \"{data}\"", ex, userName);
                throw;
            }
        }

        /// <summary>
        /// The reply is expected to be a display name and a version separated by the delimiter, so
        /// "Server&lt;tab&gt;1.2.3" gives displayName "Server" and version 1.2.3. A missing second
        /// field throws IndexOutOfRangeException, which is logged and rethrown.
        /// </summary>
        public void GetServerVersion(out string displayName, out Version version)
        {
            // Send instruction to server process
            try
            {
                var response = SendToServer(Command.GetVersion, Target.None);
                var results = response.Split(Constants.DELIMITER.ToCharArray());

                displayName = results[0];
                version = Version.Parse(results[1]);
            }
            catch (Exception ex)
            {
                _log.ErrorException("Unable to get server version", ex);
                throw;
            }
        }

        public void SetErlangHome(string value)
        {
            try
            {
                SendToServer(Command.SetErlangHome, Target.None, value);
            }
            catch (Exception ex)
            {
                _log.ErrorException("Unable to set ERLANG_HOME for the service", ex);
                throw;
            }
        }

        /// <summary>
        /// Null names throw. The timeout must be non-negative or -1, which NamedPipeClientStream
        /// treats as infinite.
        /// </summary>
        protected internal void Connect(string serverName, string pipeName, int timeout)
        {
            if (serverName == null)
            {
                throw new ArgumentNullException(nameof(serverName));
            }

            if (pipeName == null)
            {
                throw new ArgumentNullException(nameof(pipeName));
            }

            if (timeout < 0 && timeout != -1)
            {
                throw new ArgumentOutOfRangeException(nameof(timeout));
            }

            // Verify valid IP
            if (IPAddress.TryParse(serverName, out _))
            {
                // It's a IP, but also could be an internal loop back (127.0.0.1)
                if (serverName == "127.0.0.1" || serverName == "::1")
                {
                    // The IPv4 and IPv6 loopback addresses map to ".", so they later compare equal
                    // to the other local-machine aliases.
                    serverName = ".";
                }
            }

            // With a live connection, a repeat call to the same server and pipe is a no-op. Server
            // names are compared as in EquivalentComputerName, and the pipe name ignoring case;
            // any other target throws AlreadyConnectedException. A disconnected stream and its
            // session are released so the new attempt starts from nothing.
            if (_clientStream != null)
            {
                if (_clientStream.IsConnected)
                {
                    if (!EquivalentComputerName(serverName, _serverName) ||
                        !pipeName.Equals(_pipeName, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new AlreadyConnectedException(_serverName, _pipeName);
                    }

                    return;
                }
                else
                {
                    _clientStream?.Dispose();
                    _clientStream = null;

                    _nullSession?.Dispose();
                    _nullSession = null;
                }
            }

            try
            {
                _clientStream = new NamedPipeClientStream(serverName, pipeName, PipeDirection.InOut);
                _clientStream.Connect(timeout);
                // Message read mode can only be set once the pipe is connected. SendToServer
                // relies on it to detect the end of each reply through IsMessageComplete.
                _clientStream.ReadMode = PipeTransmissionMode.Message;

                _serverName = serverName;
                _pipeName = pipeName;
            }
            catch (IOException ex)
            {
                // Try to handle most common error code
                if ((ex.HResult == NativeMethods.HResultFromWin32(NativeMethods.ERROR_LOGON_FAILURE) ||
                     ex.HResult == NativeMethods.HResultFromWin32(NativeMethods.ERROR_INVALID_PASSWORD)) &&
                    _nullSession == null)
                {
                    // The first logon or bad-password failure opens an anonymous session to the
                    // server and retries through this same method. Because _nullSession is then
                    // non-null, a second such failure falls to the else branch and is wrapped in
                    // UnableToConnectException. If the NullSession constructor throws, that
                    // exception propagates unwrapped.
                    _clientStream?.Dispose();
                    _clientStream = null;

                    _nullSession = new NullSession(serverName);
                    Connect(serverName, pipeName, timeout);
                }
                else
                {
                    // Every other failure disposes both the stream and any session before wrapping
                    // the cause, so later calls see no connection.
                    _clientStream?.Dispose();
                    _clientStream = null;

                    _nullSession?.Dispose();
                    _nullSession = null;

                    _log.ErrorException("Error creating named pipe client stream", ex);
                    throw new UnableToConnectException(ex);
                }
            }
            catch (Exception ex)
            {
                _clientStream?.Dispose();
                _clientStream = null;

                _nullSession?.Dispose();
                _nullSession = null;

                _log.ErrorException("Error creating named pipe client stream", ex);
                throw new UnableToConnectException(ex);
            }
        }

        /// <summary>
        /// Treats two server names as the same machine when they are equal, equal ignoring case, or
        /// both local aliases. A local alias is ".", "localhost", this machine's name, or a name
        /// that starts with it followed by a dot. With machine name HOST, "host.corp" and "."
        /// match, while "other" and "." do not.
        /// </summary>
        protected internal static bool EquivalentComputerName(string testValue, string currentValue)
        {
            // Are they exactly the same (or both null)?
            if (testValue == currentValue)
            {
                return true;
            }

            // If one is null and the other isn't, they can't be the same
            if (testValue == null || currentValue == null)
            {
                return false;
            }

            // Ignore the case
            if (testValue.Equals(currentValue, StringComparison.CurrentCultureIgnoreCase))
            {
                return true;
            }

            // Check for local machine alternatives
            if (testValue != "." && testValue != "localhost" &&
                !testValue.Equals(Environment.MachineName, StringComparison.CurrentCultureIgnoreCase) &&
                !testValue.StartsWith(Environment.MachineName + ".", StringComparison.CurrentCultureIgnoreCase))
            {
                return false;
            }

            return currentValue == "." || currentValue == "localhost" ||
                   currentValue.Equals(Environment.MachineName, StringComparison.CurrentCultureIgnoreCase) ||
                   currentValue.StartsWith(Environment.MachineName + ".", StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Validates both enums, joins command, target and arguments with the delimiter, encodes
        /// the text with the pipe encoding and writes it as one message. It then reads 1024-byte
        /// chunks until the reply message is complete. If the first field parses as true, the
        /// remaining fields are rejoined and returned, so "True&lt;tab&gt;Server&lt;tab&gt;1.0"
        /// returns "Server&lt;tab&gt;1.0". Otherwise the rest is read as JSON and thrown.
        /// </summary>
        private string SendToServer(Command command, Target target, params object[] args)
        {
            if (!Enum.IsDefined(typeof(Command), command))
            {
                throw new InvalidEnumArgumentException(nameof(command), (int) command, typeof(Command));
            }

            if (!Enum.IsDefined(typeof(Target), target))
            {
                throw new InvalidEnumArgumentException(nameof(target), (int) target, typeof(Target));
            }

            // Enums join by their names, and both were checked as defined, so the wire text
            // carries member names, not numbers.
            var parameters = new List<object>
            {
                command, target
            };

            parameters.AddRange(args);

            _log.Trace("Outgoing message: {message}", JsonConvert.ToString(string.Join(Constants.DELIMITER, parameters)));

            var bytes = Constants.PIPE_ENCODING.GetBytes(string.Join(Constants.DELIMITER, parameters));

            _clientStream.Write(bytes, 0, bytes.Length);

            using (var buffer = new MessageBuffer(Constants.PIPE_ENCODING))
            {
                do
                {
                    // Each Read returns at most one buffer's worth of data. IsMessageComplete
                    // stays false while parts of the same pipe message remain, so long replies are
                    // gathered across iterations.
                    buffer.AddToStream(_clientStream.Read(buffer.Buffer, 0, buffer.Buffer.Length));
                } while (!_clientStream.IsMessageComplete);

                _log.Trace("Incoming message of {length} characters", buffer.Message.Length);

                var results = buffer.Message.Split(Constants.DELIMITER.ToCharArray());

                // bool.Parse accepts only True or False, ignoring case and surrounding whitespace;
                // any other first field throws FormatException.
                if (bool.Parse(results[0]))
                {
                    return string.Join(Constants.DELIMITER, results.Skip(1));
                }

                var json = string.Join(Constants.DELIMITER, results.Skip(1));
                // ExtractType chooses the type to rebuild, and the ApplicationException message is
                // that object's ToString.
                throw new ApplicationException(JsonConvert.DeserializeObject(json, ExtractType(json)).ToString());
            }
        }

        /// <summary>
        /// Returns the type named by the JSON ClassName property when it resolves and derives from
        /// Exception. A missing property or any other type yields object, so the JSON is read as a
        /// plain object instead.
        /// </summary>
        private static Type ExtractType(string json)
        {
            var jObject = JsonConvert.DeserializeObject<JObject>(json);
            if (!jObject.ContainsKey("ClassName"))
            {
                return typeof(object);
            }

            var type = Type.GetType(jObject["ClassName"].Value<string>());
            if (type == null || !typeof(Exception).IsAssignableFrom(type))
            {
                return typeof(object);
            }

            return type;
        }
    }
}

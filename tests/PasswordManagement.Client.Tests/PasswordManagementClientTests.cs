/*
 * Unit tests for the client's connection handling. A nested subclass exposes the protected pipe
 * connect and computer-name comparison. The tests cover a failed connection, argument validation,
 * which names count as the local machine, and rejection of values outside the Target enum.
 */
using System;
using System.ComponentModel;
using PasswordManagement.Client;
using PasswordManagement.Interfaces;
using Xunit;

namespace PasswordManagement.Client.Tests
{
    public class PasswordManagementClientTests
    {
        /// <summary>
        /// Derives from the client so the tests can call its protected members.
        /// </summary>
        private class TestClient : PasswordManagementClient
        {
            public void ConnectTo(string serverName, string pipeName, int timeout)
            {
                Connect(serverName, pipeName, timeout);
            }

            public static bool Equivalent(string testValue, string currentValue)
            {
                return EquivalentComputerName(testValue, currentValue);
            }
        }

        [Fact]
        public void ConnectToAPipeThatNobodyServesThrowsUnableToConnect()
        {
            using (var client = new TestClient())
            {
                // A fresh GUID gives a pipe name that nobody serves, and the small timeout keeps
                // the failed attempt short.
                var exception = Assert.Throws<UnableToConnectException>(() => client.ConnectTo(".", Guid.NewGuid().ToString("N"), 100));

                Assert.Equal("Unable to connect to the password management service.", exception.Message);
                Assert.NotNull(exception.InnerException);
            }
        }

        [Fact]
        public void ConnectChecksItsArguments()
        {
            using (var client = new TestClient())
            {
                // Each invalid argument is reported under its own parameter name.
                Assert.Equal("serverName", Assert.Throws<ArgumentNullException>(() => client.ConnectTo(null, Constants.PIPE_NAME, 100)).ParamName);
                Assert.Equal("pipeName", Assert.Throws<ArgumentNullException>(() => client.ConnectTo(".", null, 100)).ParamName);
                Assert.Equal("timeout", Assert.Throws<ArgumentOutOfRangeException>(() => client.ConnectTo(".", Constants.PIPE_NAME, -2)).ParamName);
            }
        }

        [Fact]
        public void EquivalentComputerNameTreatsTheLocalMachineNamesAsOne()
        {
            // Comparison ignores case, and a null matches only another null. ".", "localhost" and
            // the machine name all count as the same local computer.
            Assert.True(TestClient.Equivalent("server", "server"));
            Assert.True(TestClient.Equivalent(null, null));
            Assert.False(TestClient.Equivalent("server", null));
            Assert.False(TestClient.Equivalent(null, "server"));
            Assert.True(TestClient.Equivalent("SERVER", "server"));
            Assert.True(TestClient.Equivalent(".", "localhost"));
            Assert.True(TestClient.Equivalent("localhost", Environment.MachineName));
            Assert.True(TestClient.Equivalent(Environment.MachineName.ToLowerInvariant(), "."));
            Assert.False(TestClient.Equivalent("other-" + Environment.MachineName, "."));
            Assert.False(TestClient.Equivalent(".", "other-" + Environment.MachineName));
            // A name that starts with the machine name and continues with a dot counts as local.
            // One that merely adds characters, such as a trailing "2", does not.
            Assert.True(TestClient.Equivalent(Environment.MachineName + ".example.com", "."));
            Assert.False(TestClient.Equivalent(Environment.MachineName + "2", "."));
            Assert.False(TestClient.Equivalent(".", Environment.MachineName + "2"));
        }

        [Fact]
        public void SendToServerRefusesAnUndefinedTarget()
        {
            using (var client = new TestClient())
            {
                // 42 is no member of Target, so the call fails before any connection is needed and
                // names the target parameter.
                var exception = Assert.Throws<InvalidEnumArgumentException>(() => client.ChangePassword((Target) 42, "user"));
                Assert.Equal("target", exception.ParamName);

                // The -1 target of GetServerVersion passes the check and fails only for want of a connection
                Assert.IsNotType<InvalidEnumArgumentException>(Record.Exception(() => client.GetServerVersion(out _, out _)));
            }
        }
    }
}

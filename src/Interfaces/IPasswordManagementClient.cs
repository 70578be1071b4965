using System;
using System.Security;

namespace PasswordManagement.Interfaces
{
    public interface IPasswordManagementClient : IDisposable
    {
        /// <summary>
        /// Has the password management service change the password of a user.
        /// </summary>
        /// <param name="target">The kind of resource that the user belongs to.</param>
        /// <param name="userName">The name of the user.</param>
        void ChangePassword(Target target, string userName);

        void Connect();

        void Connect(string server);

        void Connect(string server, Version minimumServerVersion);

        void Connect(Version minimumServerVersion);

        void CreateDatabase(string name);

        SecureString CreateUser(Target target, string userName, string resourceName = null);

        void CreateVirtualHost(string name);

        void DeleteDatabase(string name);

        void DeleteUser(Target target, string userName, string resourceName = null);

        void DeleteVirtualHost(string name);

        SecureString GetPasswordForUser(Target target, string userName);

        void GetServerVersion(out string displayName, out Version version);

        void SetErlangHome(string value);
    }
}

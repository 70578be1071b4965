/*
 * Runs the client once from end to end. It connects, reports the server version, creates a virtual
 * host and a user on it, then deletes both. It exits with 0, or prints the exception message and
 * exits with 1.
 */
using System;
using PasswordManagement.Client;
using PasswordManagement.Interfaces;

namespace PasswordManagement.Example
{
    public static class Program
    {
        private const string VIRTUAL_HOST = "example";
        private const string USER_NAME = "example-user";

        public static int Main(string[] args)
        {
            try
            {
                using (var client = new PasswordManagementClient())
                {
                    // An optional first argument names the server; without it the parameterless
                    // Connect is used.
                    if (args.Length > 0)
                    {
                        client.Connect(args[0]);
                    }
                    else
                    {
                        client.Connect();
                    }

                    client.GetServerVersion(out var displayName, out var version);
                    Console.WriteLine($"Connected to {displayName} {version}");

                    client.CreateVirtualHost(VIRTUAL_HOST);
                    // The returned password is a SecureString, disposed as soon as its length has
                    // been printed.
                    using (var password = client.CreateUser(Target.VirtualHost, USER_NAME, VIRTUAL_HOST))
                    {
                        Console.WriteLine($"Created user {USER_NAME} on virtual host {VIRTUAL_HOST}; its password has {password.Length} characters");
                    }

                    // Deletion runs in reverse of creation, the user before the virtual host it
                    // belongs to.
                    client.DeleteUser(Target.VirtualHost, USER_NAME, VIRTUAL_HOST);
                    client.DeleteVirtualHost(VIRTUAL_HOST);
                    Console.WriteLine($"Deleted user {USER_NAME} and virtual host {VIRTUAL_HOST}");
                }

                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}

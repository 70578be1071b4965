using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace PasswordManagement
{
    [ExcludeFromCodeCoverage]
    public static class Constants
    {
        /// <summary>
        /// Separates fields in every pipe message in both directions, so field values must not
        /// contain it.
        /// </summary>
        public const string DELIMITER = "\t";
    
        // The name of the pipe to listen on
        public const string PIPE_NAME = "BrimerelPasswordManager";
        // The name of the service
        public const string SERVICE_NAME = "BrimerelPasswordManagementEngine";

        /// <summary>
        /// UTF-16 little-endian. Client and server must encode with the same encoding.
        /// </summary>
        public static readonly Encoding PIPE_ENCODING = Encoding.Unicode;
    }
}

/*
 * Checks that the converter reads a JSON string, escapes included, into a read-only SecureString,
 * and reads a JSON null as null.
 */
using System.Net;
using System.Security;
using Client.Utilities;
using Newtonsoft.Json;
using Xunit;

namespace PasswordManagement.Client.Tests
{
    public class SecureStringJsonConverterTests
    {
        [Fact]
        public void ReadsAJsonStringIntoAReadOnlySecureStringAndNullIntoNull()
        {
            var password = JsonConvert.DeserializeObject<SecureString>("\"p@ss\\tw\\\"ord\"", new SecureStringJsonConverter());

            Assert.True(password.IsReadOnly());
            // NetworkCredential exposes the secured text as a plain string so it can be compared.
            Assert.Equal("p@ss\tw\"ord", new NetworkCredential(string.Empty, password).Password);
            Assert.Null(JsonConvert.DeserializeObject<SecureString>("null", new SecureStringJsonConverter()));
        }
    }
}

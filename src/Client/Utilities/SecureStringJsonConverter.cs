/*
 * Converts between JSON strings and SecureString for Json.NET. Reading copies each character into
 * a new SecureString and makes it read-only. Writing copies the secret into an unmanaged buffer,
 * writes it as a string value, then zeroes the buffer.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Newtonsoft.Json;

namespace Client.Utilities
{
    public class SecureStringJsonConverter : JsonConverter<SecureString>
    {
        public override SecureString ReadJson(JsonReader reader, Type objectType, SecureString existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // A JSON null reads as a null SecureString rather than an empty one.
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            var secureString = new SecureString();
            foreach (var character in (string) reader.Value)
            {
                secureString.AppendChar(character);
            }

            secureString.MakeReadOnly();
            return secureString;
        }

        public override void WriteJson(JsonWriter writer, SecureString value, JsonSerializer serializer)
        {
            var pointer = Marshal.SecureStringToGlobalAllocUnicode(value);
            try
            {
                writer.WriteValue(Marshal.PtrToStringUni(pointer));
            }
            finally
            {
                // Runs in finally, so the unmanaged copy is zeroed and freed even when writing
                // fails.
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }
    }
}

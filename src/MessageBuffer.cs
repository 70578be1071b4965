/*
 * Collects the chunks of one pipe message. Callers read into the shared 1024-byte Buffer, then
 * call AddToStream with the byte count, which appends that many bytes to a memory stream.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;

namespace PasswordManagement
{
    [ExcludeFromCodeCoverage]
    public class MessageBuffer : IDisposable
    {
        private readonly Encoding _encoding;
        private readonly MemoryStream _memoryStream = new MemoryStream();

        public MessageBuffer(Encoding encoding)
        {
            _encoding = encoding ?? throw new ArgumentNullException(nameof(encoding));
        }

        public byte[] Buffer { get; } = new byte[1024];

        /// <summary>
        /// Decodes all bytes collected so far and drops trailing NUL characters.
        /// </summary>
        public string Message => _encoding.GetString(_memoryStream.ToArray()).TrimEnd('\0');

        public void Dispose()
        {
            _memoryStream?.Dispose();
        }

        public void AddToStream(int numBytes)
        {
            _memoryStream.Write(Buffer, 0, numBytes);
        }
    }
}

/*
 * Reads a response stream to its end in chunks of BwLimitedStream._readBufferSize bytes,
 * collecting them in a MemoryStream, and keeps the result as a byte array that GetData returns.
 * GetData returns null until Read has completed.
 */
using System.Linq;
using System.IO;

namespace BelveVo.Controller.SynoRiaService.Requests
{
    class BinaryResponseReaderStrategy : IResponseReader
    {
        private byte[] _result = null;

        public void Read(Stream stream)
        {
            byte[] buffer = new byte[BwLimitedStream._readBufferSize];
            MemoryStream ms = new MemoryStream();
            try
            {
                int bytesRead;
                do
                {
                    bytesRead = stream.Read(buffer, 0, buffer.Length);
                    ms.Write(buffer, 0, bytesRead);
                }
                while (bytesRead != 0);
                _result = ms.ToArray();
            }
            finally
            {
                // The MemoryStream is disposed even when a read throws, in which case _result
                // keeps its previous value.
                ms.Dispose();
            }
        }

        public object GetData()
        {
            return _result;
        }
    }
}

/*
 * Reads a response stream to its end as text through a StreamReader in chunks of
 * BwLimitedStream._readBufferSize characters, and keeps the whole string for GetData. GetData
 * returns null until Read has run.
 */
using System.IO;
using System.Text;

namespace BelveVo.Controller.SynoRiaService.Requests
{
    class TextResponseReaderStrategy : IResponseReader
    {
        private string _data = null;

        public void Read(Stream stream)
        {
            char[] buffer = new char[BwLimitedStream._readBufferSize];

            StreamReader streamReader = new StreamReader(stream);
            //get the response
            StringBuilder sb = new StringBuilder();
            //not an elegant way of reading the response, but anyway
            int count = 0;
            do
            {
                // A count of 0 means end of stream, so appending zero characters on the last pass
                // is harmless.
                count = streamReader.Read(buffer, 0, buffer.Length);
                sb.Append(buffer, 0, count);
            } while (count != 0);
            _data = sb.ToString();
        }

        public object GetData()
        {
            return _data;
        }
    }
}

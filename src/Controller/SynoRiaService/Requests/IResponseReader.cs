/*
 * Declares a reader that reads from a stream and returns its data as an untyped object.
 */
using System;

using System.IO;

namespace BelveVo.Controller.SynoRiaService.Requests
{
    public interface IResponseReader
    {
        void Read(Stream stream);
        Object GetData();
    }
}

/*
 * Declares callbacks for a server request's lifecycle: start, success, error and stop, plus
 * progress reports that give current and total counts as 64-bit integers.
 */
using System;
using BelveVo.Controller.SynoRiaService.Requests;

namespace BelveVo.Controller.SynoRiaService
{
    public interface IRequestsManager
    {
        void OnStart(ServerRequest request);
        void OnSuccess(ServerRequest request);
        void OnError(ServerRequest request);
        void OnStoped(ServerRequest request);
        void OnProgressReport(ServerRequest request, Int64 current, Int64 total);
    }
}

/*
 * Carries one SynoRiaMedia item to an event's handlers in Data, which stays settable after
 * construction.
 */
using System;
using BelveVo.Controller.SynoRiaService;

namespace BelveVo.Controller.Events
{
    public class SynoRiaMediaEventArgs : EventArgs
    {
        public SynoRiaMediaEventArgs(SynoRiaMedia media)
        {
            this.Data = media;
        }

        public SynoRiaMedia Data { get; set; }
    }
}

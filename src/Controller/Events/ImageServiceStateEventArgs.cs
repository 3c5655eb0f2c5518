/*
 * Carries an image service state to an event's handlers in Data, which handlers may also reassign.
 */
using System;
using BelveVo.Controller.SynoRiaService;

namespace BelveVo.Controller.Events
{
    public class ImageServiceStateEventArgs : EventArgs
    {
        public ImageServiceStateEventArgs(ImageServiceState state)
        {
            this.Data = state;
        }

        public ImageServiceState Data { get; set; }
    }
}

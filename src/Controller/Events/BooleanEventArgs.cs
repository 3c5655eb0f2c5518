/*
 * Carries one true-or-false value to an event's handlers, in Data.
 */
using System;

namespace BelveVo.Controller.Events
{
    public class BooleanEventArgs : EventArgs
    {
        public BooleanEventArgs(bool value)
        {
            this.Data = value;
        }

        public bool Data { get; set; }
    }
}

/*
 * Two event payloads, one wrapping a string and one wrapping a byte array, each with a settable
 * Data property.
 */
using System;

namespace BelveVo.Controller.Events
{
    public class StringEventArgs : EventArgs
    {
        public StringEventArgs(String strVal)
        {
            this.Data = strVal;
        }

        private String strVal;
        public String Data
        {
            get { return this.strVal; }
            set { this.strVal = value; }
        }
    }

	public class BinaryEventArgs : EventArgs
	{
		public BinaryEventArgs(byte[] val)
		{
			// Stores the caller's array reference itself, so later changes to that array show
			// through Data.
			this.Data = val;
		}

		private byte[] byteVal;
		public byte[] Data
		{
			get { return this.byteVal; }
			set { this.byteVal = value; }
		}
	}
}

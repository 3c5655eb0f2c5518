/*
 * Event payload carrying an image service media state, optionally with a file name and a
 * position/total pair, all exposed as settable properties so handlers can read or change them
 * after construction.
 */
using System;
using BelveVo.Controller.SynoRiaService;

namespace BelveVo.Controller.Events
{
	public class ImageServiceMediaStateEventArgs : EventArgs
	{
		public ImageServiceMediaStateEventArgs(ImageServiceMediaState state, String fileName, long position, long total)
		{
			this.Data = state;
			this.File = fileName;
			this.Position = position;
			this.Total = total;
		}

		/// <summary>
		/// Chains to the full constructor with Position and Total both set to 0.
		/// </summary>
		public ImageServiceMediaStateEventArgs(ImageServiceMediaState state, String fileName) : this(state, fileName, 0, 0) { }

		/// <summary>
		/// Sets only the state; File stays null and Position and Total keep their default 0.
		/// </summary>
		public ImageServiceMediaStateEventArgs(ImageServiceMediaState state)
		{
			this.Data = state;
		}

		private ImageServiceMediaState state;
		public ImageServiceMediaState Data
		{
			get { return this.state; }
			set { this.state = value; }
		}

		private String fileName;
		public String File
		{
			get { return this.fileName; }
			set { this.fileName = value; }
		}

		private long position;
		public long Position
		{
			get { return this.position; }
			set { this.position = value; }
		}

		private long total;
		public long Total
		{
			get { return this.total; }
			set { this.total = value; }
		}
	}
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BelveVo.Controller
{
	/// <summary>
	/// Tray icon with a frame animation. Calls may come from any thread; every change of the
	/// underlying NotifyIcon is carried out on the thread that created this object.
	/// </summary>
	public sealed class NotifyIconEx : IDisposable
	{
		/// <summary>
		/// NotifyIcon refuses tool tips of 64 characters or more.
		/// </summary>
		private const int MaxToolTipLength = 63;

		public event EventHandler DoubleClick;

		private readonly NotifyIcon _notifyIcon;
		private readonly Control _invoker;
		private readonly Timer _animationTimer;
		private readonly Dictionary<Bitmap, Icon> _icons = new Dictionary<Bitmap, Icon>();
		private Icon[] _clip = new Icon[0];
		private int _frame;
		private bool _loop;
		private bool _shutdown;

		public NotifyIconEx(string text, Icon icon, ContextMenu menu, IContainer container)
		{
			_notifyIcon = container != null ? new NotifyIcon(container) : new NotifyIcon();
			_notifyIcon.Text = Clip(text);
			_notifyIcon.ContextMenu = menu;
			_notifyIcon.DoubleClick += (sender, e) => { if (DoubleClick != null) DoubleClick(this, e); };
			if (icon != null)
			{
				_notifyIcon.Icon = icon;
				_notifyIcon.Visible = true;
			}

			// A handle is needed for BeginInvoke from other threads.
			_invoker = new Control();
			IntPtr handle = _invoker.Handle;

			_animationTimer = new Timer();
			_animationTimer.Tick += OnAnimationTick;
		}

		public void SetIcon(Bitmap bitmap)
		{
			Run(() =>
			{
				_animationTimer.Stop();
				ShowIcon(ToIcon(bitmap));
			});
		}

		public void SetAnimationClip(Bitmap[] frames)
		{
			Run(() =>
			{
				var clip = new Icon[frames.Length];
				for (int i = 0; i < frames.Length; i++)
					clip[i] = ToIcon(frames[i]);
				_clip = clip;
			});
		}

		/// <summary>
		/// Shows the clip's frames one after another every interval milliseconds. With loop the
		/// clip repeats until SetIcon or Shutdown; otherwise it stops on the last frame. A call
		/// while the animation runs keeps the current frame.
		/// </summary>
		public void StartAnimation(int interval, bool loop)
		{
			Run(() =>
			{
				_loop = loop;
				if (_clip.Length == 0)
					return;
				_animationTimer.Interval = interval;
				if (_animationTimer.Enabled)
					return;
				_frame = 0;
				ShowIcon(_clip[0]);
				_animationTimer.Start();
			});
		}

		public void SetToolTipText(string text)
		{
			Run(() => _notifyIcon.Text = Clip(text));
		}

		/// <summary>
		/// Stops the animation and removes the icon from the tray.
		/// </summary>
		public void Shutdown()
		{
			Run(() =>
			{
				_shutdown = true;
				_animationTimer.Stop();
				_notifyIcon.Visible = false;
			});
		}

		public void Dispose()
		{
			Run(() =>
			{
				_shutdown = true;
				_animationTimer.Dispose();
				_notifyIcon.Visible = false;
				_notifyIcon.Dispose();
				foreach (Icon icon in _icons.Values)
					icon.Dispose();
				_icons.Clear();
				_invoker.Dispose();
			});
		}

		private void OnAnimationTick(object sender, EventArgs e)
		{
			_frame++;
			if (_frame >= _clip.Length)
			{
				if (!_loop)
				{
					_animationTimer.Stop();
					return;
				}
				_frame = 0;
			}
			ShowIcon(_clip[_frame]);
		}

		private void ShowIcon(Icon icon)
		{
			if (_shutdown)
				return;
			_notifyIcon.Icon = icon;
			_notifyIcon.Visible = true;
		}

		private Icon ToIcon(Bitmap bitmap)
		{
			Icon icon;
			if (!_icons.TryGetValue(bitmap, out icon))
			{
				icon = Icon.FromHandle(bitmap.GetHicon());
				_icons[bitmap] = icon;
			}
			return icon;
		}

		private static string Clip(string text)
		{
			if (text != null && text.Length > MaxToolTipLength)
				return text.Substring(0, MaxToolTipLength);
			return text;
		}

		private void Run(MethodInvoker action)
		{
			if (_invoker.IsDisposed)
				return;
			if (_invoker.InvokeRequired)
				_invoker.BeginInvoke(action);
			else
				action();
		}
	}
}

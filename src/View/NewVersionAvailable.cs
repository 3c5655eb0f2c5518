using System;
using System.Drawing;
using System.Windows.Forms;
using BelveVo.Controller;

namespace BelveVo.View
{
	/// <summary>
	/// Tells that a newer version of the program is out. One instance lives for the whole run
	/// (Services.NewVersionAvailable) and is used from other threads through BeginInvoke, so
	/// closing only hides it.
	/// </summary>
	public class NewVersionAvailable : Form
	{
		private readonly Label _message;

		public NewVersionAvailable()
		{
			Text = Program.ApplicationProperties.ProductName;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = true;
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new Size(360, 110);

			_message = new Label
			{
				Location = new Point(12, 12),
				Size = new Size(336, 50)
			};

			var okButton = new Button
			{
				Text = "OK",
				Location = new Point(273, 72),
				Size = new Size(75, 25)
			};
			okButton.Click += (sender, e) => Hide();

			Controls.Add(_message);
			Controls.Add(okButton);
			AcceptButton = okButton;
			CancelButton = okButton;
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			BringToFront();
			Activate();
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			if (Visible)
			{
				// The newest version seen is stored before the form is shown.
				_message.Text = string.Format("A newer version of {0} is available: {1}. You are running version {2}.",
					Program.ApplicationProperties.ProductName, Controller.Settings.Preferences.UserSawUpgrade, Program.ApplicationProperties.Version);
			}
			base.OnVisibleChanged(e);
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				Hide();
			}
		}
	}
}

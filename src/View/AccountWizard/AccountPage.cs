/*
 * Wizard page that checks a user name and password with a ValidateAccount request and reports to
 * its host through UpdateNavigation. OnNextClick either finishes at once, when a field is empty or
 * the request does not start, or marks the page busy, locks the fields, raises
 * UpdateNavigation(false) and waits. The success or error callback is moved onto the UI thread by
 * OnRequestAnswer and then calls Finish, which unlocks the page and raises UpdateNavigation(true).
 * Only credentials from a successful check go into _validUserName and _validPassword, and Save
 * copies those to the preferences.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BelveVo.Controller.Events;
using BelveVo.Controller.Logger;
using BelveVo.Controller.SynoRiaService.Requests;

namespace BelveVo.View.AccountWizard
{
	/// <summary>
	/// Asks for the user name and password and checks them with the service before they are
	/// stored. Empty fields are refused without a request.
	/// </summary>
	public class AccountPage : UserControl, IWizardPage
	{
		private readonly Logger _logger = new Logger(typeof(AccountPage));

		public event EventHandler<BooleanEventArgs> UpdateNavigation;

		private readonly TextBox _userName;
		private readonly TextBox _password;
		private readonly Label _status;
		/// <summary>
		/// Set only in the success callback; before any successful check both are null, and Save
		/// would store those nulls.
		/// </summary>
		private string _validUserName;
		private string _validPassword;

		public AccountPage()
		{
			var intro = new Label
			{
				Text = "Enter the user name and password of your SkyPath account.",
				Location = new Point(12, 12),
				Size = new Size(396, 30)
			};
			var userNameLabel = new Label {Text = "User name:", Location = new Point(12, 55), Size = new Size(90, 20)};
			_userName = new TextBox {Location = new Point(110, 52), Size = new Size(290, 20)};
			var passwordLabel = new Label {Text = "Password:", Location = new Point(12, 87), Size = new Size(90, 20)};
			_password = new TextBox {Location = new Point(110, 84), Size = new Size(290, 20), UseSystemPasswordChar = true};
			_status = new Label {Location = new Point(110, 120), Size = new Size(290, 20)};

			Controls.Add(intro);
			Controls.Add(userNameLabel);
			Controls.Add(_userName);
			Controls.Add(passwordLabel);
			Controls.Add(_password);
			Controls.Add(_status);
		}

		#region IWizardPage

		public UserControl Content
		{
			get { return this; }
		}

		public bool IsLastPage
		{
			// Always true, so this page alone gets the Finish button and ends the wizard.
			get { return true; }
		}

		public bool IsBusy { get; private set; }

		public bool PageValid { get; private set; }

		public string ValidationMessage { get; private set; }

		public string GetHostCaption()
		{
			return "SkyPath account setup";
		}

		public void LoadPage()
		{
			// The user name comes back from the preferences each time the page is shown, but the
			// password is always cleared and must be typed again.
			_userName.Text = Controller.Settings.Preferences.UserName ?? "";
			_password.Text = "";
			_status.Text = "";
		}

		public void Save()
		{
			Controller.Settings.Preferences.UserName = _validUserName;
			Controller.Settings.Preferences.Password = _validPassword;
		}

		/// <summary>
		/// Starts the check; the answer comes through UpdateNavigation.
		/// </summary>
		public void OnNextClick()
		{
			// The texts are copied into locals so that the success callback stores exactly the
			// values that were checked.
			string userName = _userName.Text;
			string password = _password.Text;

			if (userName.Length == 0 || password.Length == 0)
			{
				// Finish raises UpdateNavigation(true) with PageValid false, so the host shows
				// this message and no request is sent.
				Finish(false, "Enter both the user name and the password.");
				return;
			}

			// IsBusy is set before the event is raised because the host reads it to disable Back
			// and Next.
			IsBusy = true;
			PageValid = false;
			_status.Text = "Checking the account...";
			_userName.Enabled = _password.Enabled = false;
			RaiseUpdateNavigation(false);

			var request = new ValidateAccount(userName, password, true);
			request.OnValidationSuccess += (sender, e) => OnRequestAnswer(() =>
			{
				_validUserName = userName;
				_validPassword = password;
				Finish(true, null);
			});
			request.OnValidationError += (sender, e) => OnRequestAnswer(() =>
				Finish(false, "The user name or password is wrong, or the service cannot be reached."));

			// On failure Finish runs on the UI thread right away; no answer is awaited.
			if (!request.Start())
			{
				_logger.error("OnNextClick: the validation request did not start");
				Finish(false, "The account could not be checked.");
			}
		}

		#endregion

		/// <summary>
		/// The request answers off the UI thread; a page already closed ignores it.
		/// </summary>
		private void OnRequestAnswer(MethodInvoker action)
		{
			// BeginInvoke needs a window handle, so an answer that arrives after the page was
			// disposed or before its handle exists is dropped, and IsBusy stays true.
			if (IsDisposed || !IsHandleCreated)
				return;
			BeginInvoke(action);
		}

		private void Finish(bool valid, string message)
		{
			IsBusy = false;
			PageValid = valid;
			ValidationMessage = message;
			// The status line is cleared because the host shows ValidationMessage itself.
			_status.Text = "";
			_userName.Enabled = _password.Enabled = true;
			RaiseUpdateNavigation(true);
		}

		private void RaiseUpdateNavigation(bool checkDone)
		{
			// The handler is copied into a local so that an unsubscribe between the null check and
			// the call cannot leave it null.
			var handler = UpdateNavigation;
			if (handler != null)
				handler(this, new BooleanEventArgs(checkDone));
		}
	}
}

/*
 * Dialog that steps through a list of IWizardPage objects in one panel. ShowPage moves the
 * UpdateNavigation subscription to the new page, docks its Content in the panel, calls LoadPage,
 * sets the caption and refreshes the buttons. Next disables its button and hands the click to the
 * page. OnUpdateNavigation, always run on the UI thread, treats a true signal while the page is
 * not busy as the end of a check. The constructor shows page 0, so an empty page list throws.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BelveVo.Controller.Events;

namespace BelveVo.View.AccountWizard
{
	/// <summary>
	/// Hosts wizard pages one at a time. Next asks the page to check itself; the page answers
	/// with UpdateNavigation: false while it is busy checking, true once the check is over. A
	/// valid page is then saved and the wizard moves on, or ends with OK after the last page.
	/// </summary>
	public class WizardForm : Form
	{
		private readonly List<IWizardPage> _pages;
		/// <summary>
		/// A value of -1 means no page is shown yet; ShowPage checks this before unsubscribing.
		/// </summary>
		private int _current = -1;
		private readonly Panel _pageHost;
		private readonly Button _backButton;
		private readonly Button _nextButton;
		private readonly Button _cancelButton;

		public WizardForm(params IWizardPage[] pages)
		{
			_pages = new List<IWizardPage>(pages);

			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new Size(420, 220);

			_pageHost = new Panel {Location = new Point(0, 0), Size = new Size(420, 170)};
			_backButton = new Button {Text = "< Back", Location = new Point(172, 183), Size = new Size(75, 25)};
			_nextButton = new Button {Text = "Next >", Location = new Point(252, 183), Size = new Size(75, 25)};
			_cancelButton = new Button {Text = "Cancel", Location = new Point(333, 183), Size = new Size(75, 25), DialogResult = DialogResult.Cancel};

			_backButton.Click += OnBackClick;
			_nextButton.Click += OnNextClick;

			Controls.Add(_pageHost);
			Controls.Add(_backButton);
			Controls.Add(_nextButton);
			Controls.Add(_cancelButton);
			AcceptButton = _nextButton;
			CancelButton = _cancelButton;

			ShowPage(0);
		}

		private IWizardPage CurrentPage
		{
			get { return _pages[_current]; }
		}

		/// <summary>
		/// With 3 pages, index 0 is Start, 1 is Middle and 2 is End. A single page is Start,
		/// because index 0 is checked first. Only the Back button uses this.
		/// </summary>
		private WizardPageLocation GetLocation(int index)
		{
			if (index == 0) return WizardPageLocation.Start;
			return index == _pages.Count - 1 ? WizardPageLocation.End : WizardPageLocation.Middle;
		}

		private void ShowPage(int index)
		{
			// Unsubscribing keeps late answers from a page left with Back from moving the wizard.
			if (_current >= 0)
				CurrentPage.UpdateNavigation -= OnUpdateNavigation;

			_current = index;
			IWizardPage page = CurrentPage;
			page.UpdateNavigation += OnUpdateNavigation;

			// Clear removes the old page's control without disposing it, so a page keeps its state
			// and can be shown again.
			_pageHost.Controls.Clear();
			page.Content.Dock = DockStyle.Fill;
			_pageHost.Controls.Add(page.Content);
			page.LoadPage();

			Text = page.GetHostCaption();
			UpdateButtons();
		}

		private void UpdateButtons()
		{
			IWizardPage page = CurrentPage;
			_backButton.Enabled = GetLocation(_current) != WizardPageLocation.Start && !page.IsBusy;
			_nextButton.Enabled = !page.IsBusy;
			// The Finish label follows the page's own IsLastPage, not its position in the list.
			_nextButton.Text = page.IsLastPage ? "Finish" : "Next >";
		}

		private void OnBackClick(object sender, EventArgs e)
		{
			if (_current > 0)
				ShowPage(_current - 1);
		}

		private void OnNextClick(object sender, EventArgs e)
		{
			// Next is disabled at once so that a second click cannot start another check before
			// the page reports busy; UpdateButtons enables it again.
			_nextButton.Enabled = false;
			CurrentPage.OnNextClick();
		}

		private void OnUpdateNavigation(object sender, BooleanEventArgs e)
		{
			if (InvokeRequired)
			{
				// A call from another thread is queued again on the UI thread with the same
				// arguments.
				BeginInvoke(new EventHandler<BooleanEventArgs>(OnUpdateNavigation), sender, e);
				return;
			}

			IWizardPage page = CurrentPage;
			// A false signal, raised when a check starts, skips this block and only refreshes the
			// buttons, which then follow IsBusy.
			if (e.Data && !page.IsBusy)
			{
				if (page.PageValid)
				{
					// The page is saved before the wizard moves on or closes, so a valid page is
					// saved in both cases.
					page.Save();
					if (page.IsLastPage)
					{
						DialogResult = DialogResult.OK;
						Close();
						return;
					}
					ShowPage(_current + 1);
					return;
				}

				// After the warning, control falls through to UpdateButtons, which enables Next
				// again for another try.
				MessageBox.Show(this, page.ValidationMessage, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			UpdateButtons();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			// _current is at least 0 here because the constructor already showed page 0.
			CurrentPage.UpdateNavigation -= OnUpdateNavigation;
			base.OnFormClosed(e);
		}
	}
}

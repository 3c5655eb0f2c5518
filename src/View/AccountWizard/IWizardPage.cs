/*
 * Declares one account wizard page: its UserControl content, load, save and next actions, host
 * caption, status flags and validation message.
 */
using System;
using System.Windows.Forms;
using BelveVo.Controller.Events;

namespace BelveVo.View.AccountWizard
{
	public interface IWizardPage
	{
		UserControl Content { get; }
		void LoadPage();
		void Save();
		void OnNextClick();
		string GetHostCaption();
		bool IsLastPage { get; }
		bool IsBusy { get; }
		bool PageValid { get; }
		string ValidationMessage { get; }
		event EventHandler<BooleanEventArgs> UpdateNavigation;
	}
}

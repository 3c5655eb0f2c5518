/*
 * Preferences dialog that holds three pages and drives them through the IPreferencesPage calls. On
 * load each page is loaded and its SettingsChanged event turns the Apply button on. Apply pushes
 * every page's changes and turns the button off again. Closing saves every page unless the result
 * is Cancel, then removes the subscriptions. Toolbar buttons act as radio buttons, and each page's
 * Visible is bound to its button's Checked.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

namespace BelveVo.View.Preferences
{
    public partial class Preferences : Form
    {
        /// <summary>
        /// Pages are kept in this order: account, bandwidth, advanced, and every loop below walks
        /// them in that order.
        /// </summary>
        private readonly List<IPreferencesPage> _pages = new List<IPreferencesPage>();
        
        public Preferences()
        {
            InitializeComponent();

            _pages.Add(tabAccount);
            _pages.Add(tabBandwidth);
            _pages.Add(tabAdvanced);
        }

        /*
         * Events
         */
        private void OnPreferencesLoad(object sender, EventArgs e)
        {
            foreach(IPreferencesPage page in _pages)
            {
                page.LoadPage();
                page.SettingsChanged += OnPageSettingsChanged;
            }
        }

        private void OnPreferencesClosing(object sender, FormClosingEventArgs e)
        {
            // Any result other than Cancel saves, including OK and a result left at None.
            bool SaveChanged = (DialogResult != DialogResult.Cancel);

            foreach (IPreferencesPage page in _pages)
            {
                if(SaveChanged)
                    page.Save();

                // Subscriptions are removed on close to match the ones added in OnPreferencesLoad.
                page.SettingsChanged -= OnPageSettingsChanged;
            }
        }

        private void OnOkButtonClick(object sender, EventArgs e)
        {
            Close();
        }

        private void OnCancelButtonClick(object sender, EventArgs e)
        {
            Close();
        }

        private void OnApplyButtonClick(object sender, EventArgs e)
        {
            foreach (IPreferencesPage page in _pages)
            {
                page.Apply();
            }
            btnApply.Enabled = false;
        }

        private void OnPageSettingsChanged(object sender, EventArgs e)
        {
            btnApply.Enabled = true;
        }

        /// <summary>
        /// The clicked button is forced to checked even if CheckOnClick has just cleared it, so
        /// clicking the active tab keeps it shown. For example, with Account checked, clicking
        /// Bandwidth checks Bandwidth and clears Account, and the bindings then hide the account
        /// page and show the bandwidth page.
        /// </summary>
        private static void OnToolStripButtonClick(object sender, EventArgs e)
        {
            foreach (ToolStripButton button in ((ToolStripButton)sender).GetCurrentParent().Items)
            {
                if (button == sender) button.Checked = true;
                if (button != null && button != sender)
                {
                    button.Checked = false;
                }
            }
        }
    }

    /// <summary>
    /// Toolbar button that carries the same exclusive-check logic on its own Click, with no form
    /// handler needed.
    /// </summary>
    internal class RadioToolStripButton : ToolStripButton
    {
        public RadioToolStripButton()
        {
            Click += OnClick;
        }

        private void OnClick(object sender, EventArgs e)
        {
            foreach (ToolStripButton button in ((ToolStripButton)sender).GetCurrentParent().Items)
            {
                if (button == sender) button.Checked = true;
                if (button != null && button != sender)
                {
                    button.Checked = false;
                }
            } 
        }
    }
}

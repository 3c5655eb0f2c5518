/*
 * Declares a preferences page with load, save, apply and cancel actions and a settings changed
 * event.
 */
using System;

namespace BelveVo.View.Preferences
{
    public interface IPreferencesPage
    {
        void LoadPage();
        void Save();
        void Apply();
        void Cancel();
        event EventHandler SettingsChanged;
    }
}

/*
 * Contract a settings view fulfils: one method, Exit, that takes and returns nothing.
 */
namespace ThemeManager.Views
{
    public interface ISettingsView
    {
        void Exit();
    }
}

/*
 * Contract a main view fulfils: one method returning a list of Theme records.
 */
using System.Collections.Generic;
using Core.BusinessObjects;

namespace ThemeManager.Views
{
    public interface IMainView
    {
        List<Theme> GetInstallSelectedThemes();
    }
}

/*
 * Tells whether a view is a grid of license-key rows by passing the license-key row interface to
 * IsViewGrid.
 */
using Allalio.Collections;

using Allalio.Configuration;
using Allalio.Dtl;

using Allalio.Bf.Configuration;
using Allalio.Bf.Dtl;
using Allalio.Bf.Dtl.Data.AdminLicenseKeyView;
using Allalio.Bf.ServerManager.Configuration;

namespace Allalio.Bf.ServerManager.Configuration
{
    public static class CfgServerConfigurationViewExtensions
    {
        /// <summary>
        /// Определяет, является ли представление представлением - реестром лицензионных ключей
        /// </summary>
        public static bool IsAdminKeyManagmentView(this ICfgView view)
        {
            // Only the row type is handed to the check; no other property of the view is examined
            // here.
            return view.IsViewGrid<IBfdAdminLicenseKeyViewDataRow>();
        }
    }
}

/*
 * Declares what an item control must expose: a read-only id, a settable visibility, and a refresh
 * from a page and car data row.
 */
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Dorsavo.Controls;

namespace Dorsavo.CarSteward.StandingBook.Controls
{
    interface ItemControlIntf
    {
        int ItemId
        {
            get;
        }

        Visibility Visibility
        {
            get;
            set;
        }

        void RefreshData(IPageBaseIntf page, DataRow carDataRow);
    }
}

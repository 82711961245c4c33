/*
 * Declares a field control contract: bind to a page and data row, optionally read-only, and check
 * validity, returning an error message by reference.
 */
using System.Windows;
using System.Windows.Controls;
using Dorsavo.Windows;
using Dorsavo.Controls;
using Dorsavo.Common;
using Dorsavo.DataSource;
using Dorsavo.DataEntity;


namespace Dorsavo.CarSteward.Business.Pages.OAFlow
{
    interface Tellera3602_FieldIntf
    {
        void SetBindData(IPageBaseIntf page, System.Data.DataRowView dataRow, bool isReadOnly);
        bool FieldNeedIsOK(ref string errMsg);
    }
}

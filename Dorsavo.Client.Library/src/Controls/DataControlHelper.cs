/*
 * Collects the data-entry controls inside a container, ordered by TabIndex, and either validates
 * them in that order or switches their read-only state together. Both public extension methods
 * share EnumDataControl, which finds every descendant Control, sorts the list and drops entries
 * that do not implement IDataControlIntf.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Dorsavo.Controls
{
    /// <summary>
    /// 数据控件辅助类
    /// </summary>
    public static class DataControlHelper
    {
        /// <summary>
        /// 验证数据
        /// </summary>
        /// <param name="owner">数据控件所在的容器</param>
        public static bool ValidateDatas(this FrameworkElement owner)
        {
            // Validation stops at the first control whose ValidateData returns false, so later
            // controls in tab order are not checked. A container with no data controls yields
            // true. The foreach cast to IDataControlIntf relies on EnumDataControl having filtered
            // the list.
            IEnumerable<Control> ctrls = DataControlHelper.EnumDataControl(owner);
            foreach (IDataControlIntf datactrl in ctrls)
            {
                if (datactrl.ValidateData(false) == false)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 设置数据控件的ReadOnly属性
        /// </summary>
        /// <param name="owner">数据控件所在的容器</param>
        /// <param name="isReadOnly">是否只读</param>
        public static void SetIsDataReadOnly(this FrameworkElement owner, bool isReadOnly)
        {
            IEnumerable<Control> ctrls = DataControlHelper.EnumDataControl(owner);
            foreach (IDataControlIntf datactrl in ctrls)
            {
                datactrl.IsDataReadOnly = isReadOnly;
            }
        }

        /// <summary>
        /// List.Sort is not stable, so controls sharing a TabIndex may come back in any order among
        /// themselves. The filter runs from the end so RemoveAt does not shift entries still to be
        /// visited.
        /// </summary>
        private static List<Control> EnumDataControl(FrameworkElement owner)
        {
            //取所有需要验证的控件
            var ctrs = WpfCtrlUtils.FindChildren<Control>(owner).ToList();
            //按数据录入顺序排序
            if (ctrs.Count > 0)
            {
                ctrs.Sort(new TabIndexCompare());
                //过滤掉不是数据控件
                for (int c = ctrs.Count - 1; c >= 0; c--)
                {
                    if ((ctrs[c] is IDataControlIntf) == false)
                        ctrs.RemoveAt(c);
                }
            }
            return ctrs;
        }

        private class TabIndexCompare : IComparer<Control>
        {
            public int Compare(Control x, Control y)
            {
                if (x.TabIndex > y.TabIndex)
                    return 1;
                else if (x.TabIndex < y.TabIndex)
                    return -1;
                else
                    return 0;
            }
        }
    }
}

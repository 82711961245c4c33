/*
 * Carries a pager's move from one page to another: the new and old page numbers plus the page size
 * in effect. They are filled either through the three-argument constructor or through the settable
 * properties.
 */
using System;

namespace Dorsavo.Controls
{
    public class PageChangedEventArgs : EventArgs
    {
        /// <summary>
        /// 新页
        /// </summary>
        public int NewPageIndex { get; set; }
        /// <summary>
        /// 旧页
        /// </summary>
        public int OldPageIndex { get; set; }
        /// <summary>
        /// 页大小
        /// </summary>
        public int PageSize { get; set; }

        public PageChangedEventArgs() { }

        public PageChangedEventArgs(int newPageIndex, int oldPageIndex, int pageSize)
        {
            NewPageIndex = newPageIndex;
            OldPageIndex = oldPageIndex;
            PageSize = pageSize;
        }
    }
}

/*
 * Holds one grid column's print options as a row for a bindable list: whether it prints, its
 * width, its label and its share of the total width. Every row keeps the shared list it belongs
 * to, so a width or selection change on any row recomputes the shares of all rows, and each change
 * raises PropertyChanged for bound views.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;

namespace Dorsavo.Controls.DataGridPrinters
{
    public class ColumnPrintClass : INotifyPropertyChanged
    {

        /// <summary>
        /// The collection CalcPrecWidths sums over; a row is expected to be a member of the list
        /// passed here.
        /// </summary>
        private ObservableCollection<ColumnPrintClass> _parent;
        private bool _isSelect;
        private Double _columnWidth;
        private Double _widthPrec;
        private String _columnName;

        public ColumnPrintClass (ObservableCollection<ColumnPrintClass> parent)
        {
            _parent = parent;
        }

        public bool IsSelect
        {
            get
            {
                return _isSelect;
            }
            set
            {
                if (_isSelect != value)
                {
                    _isSelect = value;
                    OnPropertyChanged("IsSelect");

                    // Column is assigned last when rows are built, so values set during setup skip
                    // the recompute; once Column is set, every change refreshes all rows.
                    if (this.Column != null)
                    {
                        this.CalcPrecWidths();
                    }
                }
            }
        }

        public double ColumnWidth
        {
            get
            {
                return _columnWidth;
            }
            set
            {
                if (_columnWidth != value)
                {
                    _columnWidth = value;
                    OnPropertyChanged("ColumnWidth");

                    if (this.Column != null)
                    {
                        this.CalcPrecWidths();
                    }
                }
            }
        }

        public double WidthPrec
        {
            get
            {
                return _widthPrec;
            }
            set
            {
                if (_widthPrec != value)
                {
                    _widthPrec = value;
                    OnPropertyChanged("WidthPrec");
                }
            }
        }

        public String ColumnName
        {
            get
            {
                return _columnName;
            }
            set
            {
                if (_columnName != value)
                {
                    _columnName = value;
                    OnPropertyChanged("ColumnName");
                }
            }
        }

        internal DataGridColumn Column { get; set; }

        /// <summary>
        /// Sums all rows' widths, ticked or not, then gives each row ceil(width × 100 / total).
        /// Widths 10 and 20 give a total of 30, so 33.3 becomes 34 and 66.7 becomes 67, and the
        /// shares can add up to more than 100. A total of 0 makes 0/0, which yields NaN.
        /// </summary>
        public void CalcPrecWidths ()
        {
            double total = 0;
            foreach (ColumnPrintClass item in _parent)
            {
                total = (total + item._columnWidth);
            }

            foreach (ColumnPrintClass item in _parent)
            {
                item.WidthPrec = (Math.Ceiling(((item._columnWidth * 100) / total)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The event is raised only when a handler is attached.
        /// </summary>
        protected virtual void OnPropertyChanged (string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                this.PropertyChanged(this, e);
            }
        }

    }
}

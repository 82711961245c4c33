/*
 * Abstract base for content controls that live inside a ModuleContainer. It takes its look from
 * the theme style for its own type and exposes the template border. It loads data once through the
 * subclass's DataRefresh and can repeat that refresh on a DispatcherTimer. It also raises
 * PropertyChanged for bindings.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Dorsavo.Windows;

namespace Dorsavo.HomeModule
{
    /// <summary>
    /// 模块基类。
    /// </summary>
    public abstract class TelleraModuleBase : ContentControl, INotifyPropertyChanged
    {
        Border _moduleBorder;          //模块边框。

        static TelleraModuleBase()
        {
            // Controls of this type look up the theme style keyed to TelleraModuleBase.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TelleraModuleBase),
                    new FrameworkPropertyMetadata(typeof(TelleraModuleBase)));
        }

        /// <summary>构造一个模块</summary>
        public TelleraModuleBase()
            : base()
        {
        }

        /// <summary>构造一个模块</summary>
        public TelleraModuleBase(ModuleContainer container, int moduleNum)
            : this()
        {
            Container = container;
            ModuleNum = moduleNum;
        }

        /// <summary>模块容器。</summary>
        public ModuleContainer Container { get; private set; }

        /// <summary>模块编号。</summary>
        public int ModuleNum { get; protected set; }
        
        /// <summary>模块名称。</summary>
        public virtual string ModuleName { get; set; }

        /// <summary>
        /// Null until OnApplyTemplate finds an element named bdrModuleBorder that is a Border.
        /// </summary>
        public Border ModuleBorder { get { return _moduleBorder; } }

        //应用模板。
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (Template == null)
                return;
            
            _moduleBorder = Template.FindName("bdrModuleBorder", this) as Border;
        }

        /// <summary>模块加载。</summary>
        public virtual void ModuleLoad(TelleraContext paramContext)
        {
            // Passes null sender and arguments, so DataRefresh overrides must accept both being
            // null.
            DataRefresh(null, null);        //加载数据。
        }

        /// <summary>数据刷新函数。</summary>
        protected abstract void DataRefresh(object sender, EventArgs e);

        DispatcherTimer _refreshTimer;
        /// <summary>启动/停止定时器。</summary>
        protected void BeginTimeRefresh(bool isStart, int intervalMinute = 5)
        {
            // Reads Container, which only the two-argument constructor sets. While in edit mode,
            // both starting and stopping are ignored.
            if (Container.IsEditMode)   //设计模式下不允许启动。
                return;
            
            // The interval is fixed when the timer is created: a later start with another interval
            // keeps the first one, e.g. 5 minutes stays even if 10 is passed next.
            if (isStart && _refreshTimer == null)
            {
                _refreshTimer = new DispatcherTimer();
                _refreshTimer.Interval = TimeSpan.FromMinutes(intervalMinute);
                // Each tick calls DataRefresh with the timer as sender, on the dispatcher thread.
                _refreshTimer.Tick += new EventHandler(DataRefresh);
            }

            if (isStart && !_refreshTimer.IsEnabled)
            {
                _refreshTimer.Start();
            }
            else if (!isStart && _refreshTimer != null)
            {
                _refreshTimer.Stop();
                // Dropping the timer lets the next start build a fresh one with a new interval.
                _refreshTimer = null;
            }
        }

        #region 属性通知接口 ******************************************************

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}

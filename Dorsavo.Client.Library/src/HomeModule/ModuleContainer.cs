/*
 * Lays out a home page as a grid of modules described by a server data set. Init keeps the host
 * page and its current title. RefreshModule fetches the layout for a page number. It builds the
 * grid rows and columns from the largest ROW and COLUMN values and each layout row's size text,
 * then adds one module per layout row through CreatePageModule. CreatePageModule finds the module
 * class by name in an assembly, creates it with this container and its module number, positions it
 * and passes it its parameters. BeginFlashTitleBar and the timer tick flash the host window under
 * a prompt title and then put back the title that Init kept, so Init must run before either of
 * them or RefreshModule uses ParentPage.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Dorsavo.DataSource;
using Dorsavo.AppService;
using Dorsavo.HomeModule;
using Dorsavo.DataEntity;
using Dorsavo.Utils;

namespace Dorsavo.HomeModule
{
    /// <summary>
    /// 区块容器
    /// </summary>
    public sealed class ModuleContainer : Grid
    {
        #region 构造函数
        public ModuleContainer()
        {
        }
        #endregion

        #region 属性和方法
        /// <summary>
        /// Title of the host page as it was at Init; the timer tick restores it when the title
        /// flash ends.
        /// </summary>
        private string _initialTitle;

        /// <summary>
        /// 宿主页面
        /// </summary>
        public Controls.IPageBaseIntf ParentPage { get; private set; }

        /// <summary>
        /// 是否为编辑模式
        /// </summary>
        public bool IsEditMode { get; set; }

        /// <summary>
        /// 初始化容器
        /// </summary>
        /// <param name="parentPage"></param>
        public void Init(Controls.IPageBaseIntf parentPage)
        {
            this.ParentPage = parentPage;
            this._initialTitle = parentPage.Title;
        }

        /// <summary>
        /// 重新加载区块容器的内容
        /// </summary>
        /// <returns></returns>
        public bool RefreshModule(int pageNum)
        {
            // Table 0 holds the page header (HASPAGE, PAGE_NAME); table 1 holds one row per module
            // with its grid cell, spans, row height, column width, class path, margin and
            // parameters.
            TelleraDataSet dataSet = ClientLibraryServices.ModuleContainer_RefreshModule(pageNum);

            // In edit mode the header is not read and the page title is left alone, so the layout
            // is built even when HASPAGE is 0.
            if (!IsEditMode)
            {
                var dTable = dataSet[0];
                // A HASPAGE of 0, or one that does not convert, returns false before anything is
                // cleared, so the grid keeps whatever it showed before.
                if (DbValueConvert.ToInt32(dTable.Rows[0]["HASPAGE"], 0) == 0)
                {
                    return false;
                }

                string pageName = DbValueConvert.ToString(dTable.Rows[0]["PAGE_NAME"], "");
                this.ParentPage.Title = pageName;
            }

            this.Background = new SolidColorBrush(Color.FromArgb(255, 242, 243, 247));
            // Clearing children and definitions first lets repeated refreshes replace the layout
            // instead of stacking onto it.
            this.Children.Clear();
            this.ColumnDefinitions.Clear();
            this.RowDefinitions.Clear();

            // Rows and columns run from index 0 up to the largest value inclusive, so a largest
            // ROW of 2 gives three rows (0, 1, 2) and every module's ROW is a valid index.
            int rowCount = DbValueConvert.ToInt32(MathUtils.Max(dataSet[1], "ROW"), 0);
            int colCount = DbValueConvert.ToInt32(MathUtils.Max(dataSet[1], "COLUMN"), 0);
            for (int i = 0; i <= rowCount; i++)
            {
                var rowDef = new RowDefinition();
                this.RowDefinitions.Add(rowDef);
            }
            for (int i = 0; i <= colCount; i++)
            {
                var colDef = new ColumnDefinition();
                this.ColumnDefinitions.Add(colDef);
            }

            // Each layout row both sizes its own grid row and column and adds one module; when
            // several rows name the same row index, the last non-blank ROW_HEIGHT wins.
            foreach (System.Data.DataRow dRow in dataSet[1].Rows)
            {
                string height = DbValueConvert.ToString(dRow["ROW_HEIGHT"], "");
                if (!string.IsNullOrWhiteSpace(height))
                {
                    int row = DbValueConvert.ToInt32(dRow["ROW"], 0);

                    // A size containing "*" becomes a star weight with the star removed: "3*"
                    // gives 3 star and a bare "*" gives 1 star. "Auto" matches in any case, and
                    // any other text is read as pixels, so "120" gives 120 px and non-numeric text
                    // falls back to 0.
                    if (height.Contains("*"))
                    {
                        height = height.Replace("*", "");
                        if (string.IsNullOrWhiteSpace(height))
                        {
                            height = "1";
                        }
                        int height2 = DbValueConvert.ToInt32(height, 0);

                        this.RowDefinitions[row].Height = new GridLength(height2, GridUnitType.Star);
                    }
                    else if (string.Compare(height, "Auto", true) == 0)
                    {
                        this.RowDefinitions[row].Height = GridLength.Auto;
                    }
                    else
                    {
                        int height2 = DbValueConvert.ToInt32(height, 0);

                        this.RowDefinitions[row].Height = new GridLength(height2, GridUnitType.Pixel);
                    }
                }

                // COL_WIDTH follows the same "*", "Auto" and pixel rules as ROW_HEIGHT, applied to
                // the row's COLUMN index.
                string width = DbValueConvert.ToString(dRow["COL_WIDTH"], "");
                if (!string.IsNullOrWhiteSpace(width))
                {
                    int col = DbValueConvert.ToInt32(dRow["COLUMN"], 0);

                    if (width.Contains("*"))
                    {
                        width = width.Replace("*", "");
                        if (string.IsNullOrWhiteSpace(width))
                        {
                            width = "1";
                        }
                        int width2 = DbValueConvert.ToInt32(width, 0);

                        this.ColumnDefinitions[col].Width = new GridLength(width2, GridUnitType.Star);
                    }
                    else if (string.Compare(width, "Auto", true) == 0)
                    {
                        this.ColumnDefinitions[col].Width = GridLength.Auto;
                    }
                    else
                    {
                        int width2 = DbValueConvert.ToInt32(width, 0);

                        this.ColumnDefinitions[col].Width = new GridLength(width2, GridUnitType.Pixel);
                    }
                }

                // Modules join the grid in the order of the layout rows.
                var module = this.CreatePageModule(dRow);
                this.Children.Add(module);
            }
            return true;
        }

        private TelleraModuleBase CreatePageModule(System.Data.DataRow dRow)
        {
            // MODULE_URL is either "ClassName" or "Assembly;ClassName"; a single part uses the
            // designer assembly, and parts after the second are ignored.
            string[] urlStrs = DbValueConvert.ToString(dRow["MODULE_URL"], "").Split(';');
            string busiAsmName;
            string busiClassName;
            if (urlStrs.Length == 1)
            {
                busiAsmName = "Dorsavo.Platform.Designer.dll";
                busiClassName = urlStrs[0];
            }
            else
            {
                busiAsmName = urlStrs[0];
                busiClassName = urlStrs[1];
            }

            var moduleTypes = Common.ClientEntry.GetBusiAssembly(busiAsmName).GetTypes();
            Type embedType = null;
            // A trailing ".xaml" is dropped in any case, so "Foo.xaml" is looked up as "Foo". The
            // match is against Type.Name, the name without namespace, and the first type that
            // matches wins.
            if (busiClassName.EndsWith(".xaml", StringComparison.CurrentCultureIgnoreCase))
            {
                busiClassName = busiClassName.Substring(0, busiClassName.Length - 5);
            }

            foreach (var type in moduleTypes)
            {
                if (type.Name == busiClassName)
                {
                    embedType = type;
                    break;
                }
            }
            if (embedType == null)
            {
                throw new TelleraException(string.Format("在程序集 {0} 中不存在区块类 {1}！", busiAsmName, busiClassName));
            }

            int moduleNum = DbValueConvert.ToInt32(dRow["MODULE_NUM"], 0);
            // The module type needs a public constructor taking (ModuleContainer, int); without
            // one, Activator.CreateInstance throws instead of returning a module.
            TelleraModuleBase embedControl = (TelleraModuleBase)Activator.CreateInstance(embedType, this, moduleNum);

            embedControl.ModuleName = DbValueConvert.ToString(dRow["MODULE_NAME"], "");

            int row = DbValueConvert.ToInt32(dRow["ROW"], 0);
            int col = DbValueConvert.ToInt32(dRow["COLUMN"], 0);
            int rowSpan = DbValueConvert.ToInt32(dRow["ROWSPAN"], 0);
            int colSpan = DbValueConvert.ToInt32(dRow["COLUMNSPAN"], 0);
            string margin = DbValueConvert.ToString(dRow["MARGIN"], "");
            Grid.SetRow(embedControl, row);
            Grid.SetColumn(embedControl, col);
            // Spans of 0 or 1 leave the grid default of one cell.
            if (rowSpan > 1)
            {
                Grid.SetRowSpan(embedControl, rowSpan);
            }
            if (colSpan > 1)
            {
                Grid.SetColumnSpan(embedControl, colSpan);
            }
            if (!string.IsNullOrWhiteSpace(margin))
            {
                // MARGIN is read as "left,top,right,bottom", so "5,10,5,0" gives left 5, top 10,
                // right 5, bottom 0; a part that does not convert becomes 0.
                string[] marginStrs = margin.Split(',');
                embedControl.Margin = new Thickness(
                    DbValueConvert.ToDouble(marginStrs[0], 0),
                    DbValueConvert.ToDouble(marginStrs[1], 0),
                    DbValueConvert.ToDouble(marginStrs[2], 0),
                    DbValueConvert.ToDouble(marginStrs[3], 0)
                    );
            }

            Windows.TelleraContext context = new Windows.TelleraContext();
            string moduleParams = DbValueConvert.ToString(dRow["MODULE_PARAMS"], "");
            if (!string.IsNullOrWhiteSpace(moduleParams))
            {
                // MODULE_PARAMS is split like a query string: "a=1&b=2" sets context["a"]="1" and
                // context["b"]="2", and a part with no value, such as "c", sets context["c"] to
                // null. Because empty pieces are removed, "=x" yields the key "x" with null.
                string[] paramAry = moduleParams.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string parm in paramAry)
                {
                    string[] keyValue = parm.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                    if(keyValue.Length > 1)
                        context[keyValue[0]] = keyValue[1];
                    else
                        context[keyValue[0]] = null;
                }
            }

            // ModuleLoad runs while the module is not yet in the grid; RefreshModule adds it after
            // this returns.
            embedControl.ModuleLoad(context);
            return embedControl;
        }

        private string _promptTitle;
        private System.Windows.Threading.DispatcherTimer _promptTimer;
        private int _promptCount;

        /// <summary>
        /// Does nothing in edit mode. The timer is created once and reused; a call while it is
        /// running only swaps the prompt text and does not restart the count.
        /// </summary>
        public void BeginFlashTitleBar(string promptTitle)
        {
            if (this.IsEditMode)
            {
                return;
            }

            this._promptTitle = promptTitle;

            if (_promptTimer == null)
            {
                this._promptTimer = new System.Windows.Threading.DispatcherTimer();
                this._promptTimer.Interval = TimeSpan.FromMilliseconds(500);
                this._promptTimer.Tick += PromptTimer_Tick;
            }
            if (_promptTimer.IsEnabled == false)
            {
                this._promptCount = 0;
                _promptTimer.Start();
            }
        }

        private void PromptTimer_Tick(object sender, EventArgs e)
        {
            // The tick fires every 500 ms. Ticks 0 to 19 flash on even counts, ten flashes in all;
            // tick 20 flashes with false, stops the timer and puts back the initial title, so one
            // run lasts about ten seconds. Any exception from FlashWindow is swallowed so the
            // title cycle keeps going.
            bool isTitle = (_promptCount < 20);
            if (_promptCount % 2 == 0)
            {
                try
                {
                    Windows.WindowsApi.FlashWindow(ParentPage.Handle, isTitle);
                }
                catch
                {
                }
            }

            ParentPage.Title = this._promptTitle;

            _promptCount++;
            if (!isTitle)
            {
                _promptTimer.Stop();

                ParentPage.Title = this._initialTitle;
            }
        }
        #endregion
    }
}

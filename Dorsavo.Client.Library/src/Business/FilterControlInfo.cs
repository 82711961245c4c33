/*
 * Holds the settings of one filter control, as collected in DataGridSelecter's Filters list:
 * control kind, label, width, initial value, and the query parameter name and type it pairs with.
 */
using System;
using System.Windows;
using Dorsavo.Utils;

namespace Dorsavo.Business
{
    public class FilterControlInfo
    {
        public FilterControlType ControlType;//控件类型
        public string LabelText;//列名
        public int CtrlWidth;//控件宽度
        public object InitValue;//初始显示值
        public string ParameterName;//参数名称
        public GeneralDbType ParameterType;//参数类型
        /// <summary>
        /// Stores every argument as given without checks; the shorter constructor chains here with
        /// a text box and a string parameter type.
        /// </summary>
        public FilterControlInfo(FilterControlType ctrlType, string labelText, int ctrlWidth, object initValue, string parameterName, GeneralDbType parameterType)
        {
            this.ControlType = ctrlType;
            this.LabelText = labelText;
            this.CtrlWidth = ctrlWidth;
            this.InitValue = initValue;
            this.ParameterName = parameterName;
            this.ParameterType = parameterType;
        }
        /// <summary>
        /// 默认是文本框类型的构造函数
        /// </summary>
        public FilterControlInfo(string labelText, int ctrlWidth, object initValue, string parameterName)
            : this(FilterControlType.TextBox, labelText, ctrlWidth, initValue, parameterName, GeneralDbType.String)
        { }
    }
}

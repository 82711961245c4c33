/*
 * User control for one node in a flow diagram: setting NodeType shows or hides its add/remove
 * buttons, name labels, arrow and validity label, and NodeRow binds a data row and flags an
 * invalid one. The buttons do nothing themselves and only raise ClickEvent with 0 for remove and 1
 * for add, so the owner handles the change. NodeType should be set before NodeRow, because the row
 * is bound only for type 1.
 */
using System;  
using System.Windows;  
using System.Windows.Controls;  
using System.Windows.Ink;  
using System.Windows.Media.Animation;  
using System.Data;
using Dorsavo.DataSource; 
namespace Dorsavo.CarSteward.Business.Pages.OAFlow
{
    public partial class Tellera3941_Node : UserControl
    {
        /// <summary>
        /// Starts at 0, the same value as a start node, but no visibility changes are made until
        /// NodeType is assigned.
        /// </summary>
        private int _nodeType = 0 ;

        public Tellera3941_Node()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 0=开始结点+按钮
        /// 1=普通结点+按钮
        /// 2=结束结点
        /// </summary>
        public int NodeType
        {
            get 
            { 
                return _nodeType ; 
            }
            set
            {
                // Each branch only changes the controls it names and resets nothing, so setting a
                // second type keeps changes from the first one.
                _nodeType = value  ; 
                if( _nodeType == 0 )
                {
                    btnRemove.Visibility = Visibility.Collapsed ;
                    btnAdd.Visibility = Visibility.Visible ;
                    lblNodeName2.Visibility = Visibility.Collapsed ;
                    lblIsValid.Visibility = Visibility.Collapsed ;
                }
                else if( _nodeType == 1 )
                {
                    btnRemove.Visibility = Visibility.Visible ;
                    btnAdd.Visibility = Visibility.Visible ;
                    lblNodeName.Visibility = Visibility.Collapsed ;
                }
                else 
                {
                    grdArrow.Visibility = Visibility.Collapsed ;
                    lblNodeName2.Visibility = Visibility.Collapsed ;
                    lblIsValid.Visibility = Visibility.Collapsed ;
                    // An end node has no arrow, so the node grid spans both rows to fill that
                    // space.
                    Grid.SetRowSpan( grdNode , 2 );
                }
            }
        }

        /// <summary>
        /// 流程节点名称
        /// </summary>
        public string NodeName
        {
            get 
            {
                return lblNodeName.Text ;
            }
            set
            {
                lblNodeName.Text = value ;
            }
        }

        /// <summary>
        /// 流程节点行
        /// </summary>
        public DataRowView NodeRow
        {
            get
            {
                return grdNode.DataContext as DataRowView;
            }
            set
            {
                // Only ordinary nodes (type 1) get the row as DataContext; for other types the
                // value is dropped and NodeRow then returns whatever DataContext was there before.
                if (_nodeType == 1)
                {
                    grdNode.DataContext = value;
                    if (value == null)
                    {
                        lblIsValid.Visibility = Visibility.Collapsed;
                        return;
                    }
                    // The IS_VALID column is read with false as the fallback, so the "invalid"
                    // label appears unless the row converts to true.
                    bool isValid = DbValueConvert.ToBoolean(value["IS_VALID"], false);
                    lblIsValid.Visibility = isValid ? Visibility.Collapsed : Visibility.Visible;
                }
                else
                {
                    lblIsValid.Visibility = Visibility.Collapsed;
                }
            }
        }
        /*
         * 收件人标记
         */
        public object RecvUserTag ;
        /*
         * 抄送人标记
         */
        public object CCUserTag ;

        /// <summary>
        /// 外部控制该事件
        /// </summary>
        public event Action<Tellera3941_Node , int > ClickEvent ;

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            // The null check means a click with no subscriber is ignored.
            if( ClickEvent != null )
                ClickEvent( this , 0 ) ;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if( ClickEvent != null )
                ClickEvent( this , 1 ) ;
        }
    }
}

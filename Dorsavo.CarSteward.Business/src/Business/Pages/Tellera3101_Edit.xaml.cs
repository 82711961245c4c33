/*
 * Edits one charge record in a dialog: a charge id of zero starts a new editable row, and any
 * other id loads that charge read-only with both save buttons collapsed. The row is wrapped in a
 * dynamic entity bound to the grid, and its property-change handler drives the layout: a
 * CHARGE_TYPE change hides every field row, then shows the rows that type uses. For type 1 it also
 * syncs the oil-card checkbox. Saving checks the fields the current type needs, then, inside a
 * wait prompt, uploads attachments and records the charge before running a callback that either
 * closes the dialog or resets the form for another entry.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Dorsavo.CarSteward.Business.Services;
using Dorsavo.CarSteward.Controls;
using Dorsavo.CarSteward.Converter;
using Dorsavo.CarSteward.Services;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Utils;
using Dorsavo.Windows;

namespace Dorsavo.CarSteward.Business.Pages
{
	public partial class Tellera3101_Edit : WindowBase
	{
		/// <summary>
		/// Height given to a field row when shown; hidden rows get zero height.
		/// </summary>
		static int RowHeight = 32;

		/// <summary>
		/// Overwritten from the bound data on every CHARGE_TYPE change, and read by the save checks
		/// and by the save-and-add reset.
		/// </summary>
		int _chargeType;
		/// <summary>
		/// Zero means a new entry; a positive id means view mode and also picks the title suffix.
		/// </summary>
		long _chargeId;
		TelleraDataTable _typeTable;
		/// <summary>
		/// Starts as the enterprise's full oil-card list and is replaced by a car-filtered list
		/// when CAR_NUM changes on a type-1 charge; the combo box only sees the new list when
		/// CheckOilCard_Checked rebinds it.
		/// </summary>
		TelleraDataTable _oilCardTable;
		TelleraDataTable _chargeTable;
		TelleraDataTable _attachTable;
		/// <summary>
		/// Dynamic wrapper around the charge row; it is the grid's DataContext, and every save
		/// check reads its fields from here.
		/// </summary>
		DynamicData _chargeData;
		/// <summary>
		/// Set after any successful save, including save-and-add, so closing the window later still
		/// reports success.
		/// </summary>
		bool _hasSaved = false;

		public Tellera3101_Edit( int chargeType, long chargeId )
		{
			InitializeComponent();
			_chargeType = chargeType;
			_chargeId = chargeId;
		}

		protected override void PageLoaded( RoutedEventArgs e )
		{
			// Subscribed before the attachment table is bound, so every row added afterwards gets
			// a timestamp.
			attachControl.AddNewRow += AttachControl_AddNewRow;

			_typeTable = ChargeTypeToNameConverter.BuildChargeTypeTable(true);
			ComBoBoxType.ItemsSource = _typeTable.DefaultView;

			_oilCardTable = ECS_AppService.QueryOilCardTable( LoginUserInfo.Current.EntCode );
			OilCard.ItemsSource = _oilCardTable.DefaultView;

			// Values 0, 1 and 2; 0 is the unspecified choice and passes the save checks.
			InsuranceType.Items.Add( new Dorsavo.Utils.TextValueItem<int>( "不指定", 0 ) );
			InsuranceType.Items.Add( new Dorsavo.Utils.TextValueItem<int>( "商业险", 1 ) );
			InsuranceType.Items.Add( new Dorsavo.Utils.TextValueItem<int>( "交强险", 2 ) );

			if ( _chargeId == 0 ) //新增
			{
				btnSave.Visibility = Visibility.Visible;

				DataControlHelper.SetIsDataReadOnly( grdData, false );
				attachControl.IsReadOnly = false;
				ComboBoxCar.IsCanSelect = true;

                // Table 0 holds the charge and table 1 the attachments; the new row is appended
                // and later read back as Rows[0], so this relies on table 0 coming back empty for
                // id 0.
                TelleraDataSet data = ECS_BusinessService.QueryChargeDetail( 0 );
                _chargeTable = data[0];
                DataRow newRow = _chargeTable.NewRow();
				newRow["CHARGE_TYPE"] = _chargeType;
				// Charge time comes from the server clock, while expiry defaults to one year after
				// the local time.
				newRow["CHARGE_TIME"] = DbUtils.GetServerDateTime(1);
                newRow["EXPIRE_TIME"] = DateTime.Now.AddYears( 1 );
                 
                _chargeTable.Rows.Add( newRow );

                _attachTable = data[1];
			}
			else//修改
			{
				// View mode: with both save buttons collapsed and the fields read-only, SaveCharge
				// cannot be reached from this window.
				btnSaveAndAdd.Visibility = btnSave.Visibility = System.Windows.Visibility.Collapsed;

				DataControlHelper.SetIsDataReadOnly( grdData, true );
				attachControl.IsReadOnly = true;
				ComboBoxCar.IsCanSelect = false;

                TelleraDataSet data = ECS_BusinessService.QueryChargeDetail( _chargeId );
                _chargeTable = data[0];
                _attachTable = data[1];
			}

			// Rows[0] throws if the detail query returned no charge row.
			_chargeData = DynamicBuilder.ToDynamicEntity<DynamicData>( _chargeTable.Rows[0] );
			_chargeData.PropertyChanged += ChargeData_PropertyChanged;
			grdData.DataContext = _chargeData;
			// Subscribing does not fire for values already present, so the handler is called once
			// directly to set the title and field rows for the initial type.
			ChargeData_PropertyChanged( null, new PropertyChangedEventArgs( "CHARGE_TYPE" ) );

			attachControl.BindAttachTable( this, _attachTable );
		}

		void ChargeData_PropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			// Property names are compared case-insensitively.
			if ( string.Compare( e.PropertyName, "CHARGE_TYPE", true ) == 0 )
			{
				_chargeType = DbValueConvert.ToInt32( _chargeData["CHARGE_TYPE"], 0 );
				// The title is the type name plus a view suffix when _chargeId is positive, or an
				// entry suffix otherwise.
				Title = ChargeTypeToNameConverter.ConvertToName( _chargeType ) + ( _chargeId > 0 ? " - 查看" : " - 录入" );
				// Hiding everything before showing the new type's rows means no row from the
				// previous type stays visible.
				HideAllStackPanel();
				ShowSelectStackPanel( _chargeType );

				if ( _chargeType == 1 )
				{
					// A stored oil card id above zero checks the box; the handler call below then
					// opens or closes the card row to match.
					if ( DbValueConvert.ToInt64( _chargeData["OIL_CARDID"], 0L ) > 0 )
						CheckOilCard.IsChecked = true;
					else
						CheckOilCard.IsChecked = false;

					// A null sender suppresses the no-car warning, because this call is not a user
					// click.
					CheckOilCard_Checked( null, null );
				}
			}
			else if ( string.Compare( e.PropertyName, "CAR_NUM", true ) == 0 )
			{
				if ( _chargeType == 1 )
				{
                    string carNum = DbValueConvert.ToString( _chargeData["CAR_NUM"], "" );
                    // The list is re-queried for this car and user but not rebound here.
                    _oilCardTable = ECS_AppService.QueryOilCardTableForCharge( LoginUserInfo.Current.EntCode, carNum, LoginUserInfo.Current.UserId );
				}
			}
		}

		protected override void OnClosing( CancelEventArgs e )
		{
			if ( _hasSaved )
			{
				// Reports success to the opener whenever an earlier save succeeded, whichever path
				// closes the window.
				DialogResult = true;
			}

			base.OnClosing( e );
		}

        void HideAllStackPanel()
        {
            // A zero-height grid row collapses that field row.
            StackAmount.Height = new GridLength( 0 );
            StackChargeName.Height = new GridLength( 0 );
            StackChargeTime.Height = new GridLength( 0 );
            StackDueTime.Height = new GridLength( 0 );
            StackInsuranceAmount.Height = new GridLength( 0 );
            StackInsuranceCompany.Height = new GridLength( 0 );
            StackInsuranceNum.Height = new GridLength( 0 );
            StackInsuranceType.Height = new GridLength( 0 );
            StackMileage.Height = new GridLength( 0 );
            StackOtherPay.Height = new GridLength( 0 );
            StackSelectCar.Height = new GridLength( 0 );
            StackOilCard.Height = new GridLength( 0 );
            StackCheckOilCard.Height = new GridLength( 0 );
            // The oil description label is shown only for type 6.
            lblOilDesc.Visibility = Visibility.Collapsed;
        }

		void ShowSelectStackPanel( int chargeType )
		{
			// Types without a case, via default, leave every row hidden. For example, type 12
			// shows car, time, amount, insurance company, insurance type, policy number and due
			// date. Type 6 alone has no car row and shows the oil card row directly, which matches
			// SaveCharge skipping the car check for type 6.
			switch ( chargeType )
			{
				case 1:
					StackSelectCar.Height = new GridLength( RowHeight );
					StackChargeTime.Height = new GridLength( RowHeight );
					StackAmount.Height = new GridLength( RowHeight );
					// Type 1 shows only the checkbox; the oil card row itself is opened by
					// CheckOilCard_Checked.
					StackCheckOilCard.Height = new GridLength( RowHeight );
					break;
				case 2:
					StackSelectCar.Height = new GridLength( RowHeight );
					StackChargeTime.Height = new GridLength( RowHeight );
					StackAmount.Height = new GridLength( RowHeight );
					break;
				case 3:
					StackSelectCar.Height = new GridLength( RowHeight );
					StackChargeTime.Height = new GridLength( RowHeight );
					StackAmount.Height = new GridLength( RowHeight );
					break;
				case 4:
					StackSelectCar.Height = new GridLength( RowHeight );
					StackChargeTime.Height = new GridLength( RowHeight );
					StackAmount.Height = new GridLength( RowHeight );
					break;
				case 5:
					StackSelectCar.Height = new GridLength( RowHeight );
					StackChargeTime.Height = new GridLength( RowHeight );
					StackAmount.Height = new GridLength( RowHeight );
					break;
				case 6:
					StackChargeTime.Height = new GridLength( RowHeight );
					StackAmount.Height = new GridLength( RowHeight );
					StackOilCard.Height = new GridLength( RowHeight );
                    lblOilDesc.Visibility = Visibility.Visible;
					break;
				case 7:
					StackSelectCar.Height = new GridLength( RowHeight );
					StackChargeTime.Height = new GridLength( RowHeight );
					StackAmount.Height = new GridLength( RowHeight );
					StackChargeName.Height = new GridLength( RowHeight );
					break;
				case 10:
					StackSelectCar.Height = new GridLength( RowHeight );
					StackChargeTime.Height = new GridLength( RowHeight );
					StackAmount.Height = new GridLength( RowHeight );
					StackMileage.Height = new GridLength( RowHeight );
					StackDueTime.Height = new GridLength( RowHeight );
					break;
				case 11:
					StackSelectCar.Height = new GridLength( RowHeight );
					StackChargeTime.Height = new GridLength( RowHeight );
					StackAmount.Height = new GridLength( RowHeight );
					StackDueTime.Height = new GridLength( RowHeight );
					break;
				case 12:
					StackSelectCar.Height = new GridLength( RowHeight );
					StackChargeTime.Height = new GridLength( RowHeight );
					StackAmount.Height = new GridLength( RowHeight );
					StackInsuranceCompany.Height = new GridLength( RowHeight );
					StackInsuranceType.Height = new GridLength( RowHeight );
					StackInsuranceNum.Height = new GridLength( RowHeight );
					StackDueTime.Height = new GridLength( RowHeight );
					break;
				case 13:
					StackSelectCar.Height = new GridLength( RowHeight );
					StackChargeTime.Height = new GridLength( RowHeight );
					StackAmount.Height = new GridLength( RowHeight );
					StackMileage.Height = new GridLength( RowHeight );
					break;
				case 14:
					StackSelectCar.Height = new GridLength( RowHeight );
					StackChargeTime.Height = new GridLength( RowHeight );
					StackAmount.Height = new GridLength( RowHeight );
					StackMileage.Height = new GridLength( RowHeight );
					StackOtherPay.Height = new GridLength( RowHeight );
					StackInsuranceAmount.Height = new GridLength( RowHeight );
					break;
                case 20:
                    StackSelectCar.Height = new GridLength( RowHeight );
                    StackChargeTime.Height = new GridLength( RowHeight );
                    StackAmount.Height = new GridLength( RowHeight );
                    break;
                case 50:
                    StackSelectCar.Height = new GridLength( RowHeight );
                    StackChargeTime.Height = new GridLength( RowHeight );
                    StackAmount.Height = new GridLength( RowHeight );
                    break;
                case 51:
                    StackSelectCar.Height = new GridLength( RowHeight );
                    StackChargeTime.Height = new GridLength( RowHeight );
                    StackAmount.Height = new GridLength( RowHeight );
                    break;
                case 52:
                    StackSelectCar.Height = new GridLength( RowHeight );
                    StackChargeTime.Height = new GridLength( RowHeight );
                    StackAmount.Height = new GridLength( RowHeight );
                    break;
                case 100:
                    StackSelectCar.Height = new GridLength( RowHeight );
                    StackChargeTime.Height = new GridLength( RowHeight );
                    StackAmount.Height = new GridLength( RowHeight );
                    StackChargeName.Height = new GridLength( RowHeight );
                    break;
				default:
					break;
			}
		}

		private void CheckOilCard_Checked( object sender, RoutedEventArgs e )
		{
			// A null IsChecked counts as unchecked.
			if ( CheckOilCard.IsChecked == true )
			{
				// With no car chosen the tick is undone; the warning appears only for user clicks,
				// which have a non-null sender.
				if ( string.IsNullOrWhiteSpace( DbValueConvert.ToString( _chargeData["CAR_NUM"], "" ) ) )
				{
					CheckOilCard.IsChecked = false;
					if ( sender != null )
					{
						ShowWarning( "请先选择车辆！" );
					}
					return;
				}

				// With no cards available the box is silently unchecked.
				if ( _oilCardTable.Rows.Count == 0 )
				{
					CheckOilCard.IsChecked = false;
					return;
				}

				// Rebinding here is what makes any car-filtered list visible in the combo box.
				OilCard.ItemsSource = _oilCardTable.DefaultView;

				StackOilCard.Height = new GridLength( RowHeight );
			}
			else
			{
				StackOilCard.Height = new GridLength( 0 );
				// Unchecking clears the stored card id, so a type-1 save sends 0.
				_chargeData["OIL_CARDID"] = 0;
			}
		}

		private void AttachControl_AddNewRow( DataRowView newRow )
		{
			// New attachment rows are stamped with local time and mark the window as modified.
			newRow["ATTACHTIME"] = DateTime.Now;

			IsDataModified = true;
		}

		private void btnSaveAndAdd_Click( object sender, RoutedEventArgs e )
		{
			// After the save the form is reset for another entry of the same type: a new row is
			// added to the same charge table and bound in place of the old wrapper.
			SaveCharge( ()=>{
                DataRow newRow = _chargeTable.NewRow();
				newRow["CHARGE_TYPE"] = _chargeType;
				newRow["CHARGE_TIME"] = DbUtils.GetServerDateTime(1);
				newRow["EXPIRE_TIME"] = DateTime.Now.AddYears( 1 );
				_chargeTable.Rows.Add( newRow );

				_chargeData = DynamicBuilder.ToDynamicEntity<DynamicData>( newRow );
				_chargeData.PropertyChanged += ChargeData_PropertyChanged;
				grdData.DataContext = _chargeData;
				// Re-runs the layout and title for the new wrapper, as PageLoaded does.
				ChargeData_PropertyChanged( null, new PropertyChangedEventArgs( "CHARGE_TYPE" ) );

				// AcceptChanges after Clear leaves the attachment table empty with no pending
				// changes.
				_attachTable.Rows.Clear();
				_attachTable.AcceptChanges();
			} );
		}

		private void btnSave_Click( object sender, RoutedEventArgs e )
		{
			// A plain save closes the dialog with a true result.
			SaveCharge( () => { DialogResult = true; } );
		}

		private void SaveCharge( Action callback )
		{
            // Attachment info is checked only while an image upload is pending; a nonzero result
            // blocks the save and shows the returned message.
            if ( attachControl.HasImageUploading )
            {
			    string msg = "";
			    if ( attachControl.CheckAttachInfo(false, ref msg) != 0 )
			    {
				    ShowWarning( msg );
				    return;
			    }
            }

            // Fields the type does not use keep these empty or zero defaults when sent. The checks
            // below run in order, and the first failure warns and returns.
            int chargeTypeid = _chargeType;
            string carNum = string.Empty;
            string chargeName = string.Empty;
            double chargeAmount = 0;
            double chargeMeleage = 0;
            int insuranceTypeId = 0;
            string insuranceCompanyName = string.Empty;
            string insuranceNumber = string.Empty;
            DateTime chargeDueTime = DateUtils.DbMinValue;
            long oilCardId = 0;
            double amount2 = 0;
            double amount3 = 0;
            DateTime chargeTime;

			// Type 6 is the only type saved without a car.
			if ( chargeTypeid != 6 )
			{
				carNum = DbValueConvert.ToString( _chargeData["CAR_NUM"], "" );
				if ( string.IsNullOrEmpty( carNum ) )
				{
					ShowWarning( "请选择车辆！" );
					return;
				}
			}

			chargeTime = DbValueConvert.ToDateTime( _chargeData["CHARGE_TIME"], default( DateTime ) );
			// A missing or unreadable time falls back to default(DateTime), which is never above
			// DbMinValue, so it is rejected.
			if ( chargeTime <= DateUtils.DbMinValue )
			{
				ShowWarning( "请选择费用时间！" );
				return;
			}

			chargeAmount = DbValueConvert.ToDouble( _chargeData["AMOUNT"], 0d );
			// Zero or negative amounts are rejected.
			if ( chargeAmount <= 0 )
			{
				ShowWarning( "请输入费用金额！" );
				return;
			}

			if ( chargeTypeid == 1 )
			{
                // For type 1 a card is required only when the box is checked; otherwise oilCardId
                // stays 0.
                if ( CheckOilCard.IsChecked == true )
                {
                    oilCardId = DbValueConvert.ToInt64( _chargeData["OIL_CARDID"], 0L );
                    if ( oilCardId <= 0 )
                    {
                        ShowWarning( "请选择油卡！" );
                        return;
                    }
                }
			}

			if ( chargeTypeid == 6 )
			{
				// For type 6 a card is always required.
				oilCardId = DbValueConvert.ToInt64( _chargeData["OIL_CARDID"], 0L );
				if ( oilCardId <= 0 )
				{
					ShowWarning( "请选择油卡！" );
					return;
				}
			}

			if ( chargeTypeid == 7 || chargeTypeid == 100 )
			{
				chargeName = DbValueConvert.ToString( _chargeData["CHARGE_NAME"], "" );
				if ( string.IsNullOrEmpty( chargeName ) )
				{
					ShowWarning( "请输入费用名称！" );
					return;
				}
			}

			if ( chargeTypeid == 14 )
			{
				amount2 = DbValueConvert.ToDouble( _chargeData["AMOUNT2"], 0d );
				if ( amount2 <= 0 )
				{
					ShowWarning( "请输入保险支付金额！" );
					return;
				}

				amount3 = DbValueConvert.ToDouble( _chargeData["AMOUNT3"], 0d );
				if ( amount3 <= 0 )
				{
					ShowWarning( "请正确输入保险金额！" );
					return;
				}
			}

			// Mileage must be positive for types 10, 13 and 14.
			if ( chargeTypeid == 10 
				|| chargeTypeid == 13 
				|| chargeTypeid == 14 )
			{
				chargeMeleage = DbValueConvert.ToDouble( _chargeData["MILEAGE"], 0d );
				if ( chargeMeleage <= 0 )
				{
					ShowWarning( "请正确输入里程读数！" );
					return;
				}
			}

			if ( chargeTypeid == 12 )
			{
				// The insurance type is read but not checked, so 0 is accepted.
				insuranceTypeId = DbValueConvert.ToInt32( _chargeData["INSURANCE_TYPE"], 0 );
				insuranceCompanyName = DbValueConvert.ToString( _chargeData["INSURANCE_CORP"], "" );
				if ( string.IsNullOrEmpty( insuranceCompanyName ) )
				{
					ShowWarning( "请输入保险公司名称！" );
					return;
				}

				insuranceNumber = DbValueConvert.ToString( _chargeData["INSURANCE_NUM"], "" );
				if ( string.IsNullOrEmpty( insuranceNumber ) )
				{
					ShowWarning( "请输入保单号！" );
					return;
				}
			}

			// Expiry is read for every type, even where its row is hidden, so a new entry sends
			// the one-year default.
			chargeDueTime = DbValueConvert.ToDateTime( _chargeData["EXPIRE_TIME"], default( DateTime ) );
			string memo = Memo.Text;

            // The first delegate uploads the attachments and records the charge; the second runs
            // after it to show the success message, clear the modified flag, set _hasSaved and run
            // the callback.
            ShowWaitPromptAsync("", (ee) =>
                {
                    // Progress and step callbacks are empty; the upload is started before
                    // RecordCharge is given _attachTable.
                    attachControl.StartUpAttach( (count) =>
                        {
                        }, ( step ) =>
                        {
                        } );

                    ECS_AppService.RecordCharge(LoginUserInfo.Current.EntCode, carNum, chargeTypeid, chargeTime,
                                                chargeName, chargeAmount, amount2, amount3, chargeMeleage, insuranceTypeId, 
                                                insuranceCompanyName, insuranceNumber, chargeDueTime, oilCardId, memo, _attachTable);

                }, (ee) =>
                    {
                        ShowInformation( "费用提交成功，等待审核。" );
                        IsDataModified = false;
                        _hasSaved = true;
                        if ( callback != null )
                        {
                            callback();
                        }
                    });
		}

		private void btnClose_Click( object sender, RoutedEventArgs e )
		{
			// Clears the modified flag before Close; OnClosing still reports success if an earlier
			// save happened.
			IsDataModified = false;
			this.Close();
		}
	}
}

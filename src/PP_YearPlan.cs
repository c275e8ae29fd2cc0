/*
 * A Windows Forms bill screen for a yearly production plan. It is built on the FrmBill base form,
 * which holds the bill's operation state, its query condition and the input controls. Toolbar
 * clicks and shortcut keys pass a permission check and then go to one method per action. Each
 * action either changes OperationState (0 new, 1 edit, 2 browse) or calls a server operation named
 * by the codes set in InitializeComponent. The OperationStateChange handler re-derives button
 * availability after each state change. Edits in the grid keep each row's plan quantity split
 * between the SQForSelf and SQForSale columns.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using ZENLEREX.Win.Frm;
using ZENLEREX.Win.UserControl;
using ZENLEREX.Win.Common;
using C1.Win.C1FlexGrid;
namespace ZENLEREX.Client.PP
{
	/// <summary>
	/// 生产计划——年度计划
	/// </summary>
	public class PP_YearPlan : ZENLEREX.Win.Frm.FrmBill
	{
		/// <summary>
		/// Each real button's Tag string is the key that toolBarBase_ButtonClick and
		/// SecurityOperation switch on, so a renamed Tag must change in all three places.
		/// </summary>
		private System.Windows.Forms.ToolBarButton AddButton;
		private System.Windows.Forms.ToolBarButton UpdateButton;
		private System.Windows.Forms.ToolBarButton DelButton;
		private System.Windows.Forms.ToolBarButton SaveButton;
		private System.Windows.Forms.ToolBarButton QuitButton;
		/// <summary>
		/// toolBarButton1, toolBarButton2 and toolBarButton3 are separators with no Tag, so a click
		/// on them stops at the null-Tag check in toolBarBase_ButtonClick.
		/// </summary>
		private System.Windows.Forms.ToolBarButton toolBarButton1;
		private System.Windows.Forms.ToolBarButton HeadRowButton;
		private System.Windows.Forms.ToolBarButton TopRowButton;
		private System.Windows.Forms.ToolBarButton DownRowButton;
		private System.Windows.Forms.ToolBarButton EndRowButton;
		private System.Windows.Forms.ToolBarButton toolBarButton2;
		private System.Windows.Forms.ToolBarButton ExitButton;
		private System.Windows.Forms.ToolBarButton toolBarButton3;
		private System.Windows.Forms.ToolBarButton AbandonCheckButton;
		private System.Windows.Forms.ToolBarButton CheckButton;
		private System.Windows.Forms.ToolBarButton SysHelpButton;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public PP_YearPlan()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// components holds designer-created components and is disposed only on an explicit
				// Dispose, not during finalization.
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(PP_YearPlan));
            this.AddButton = new System.Windows.Forms.ToolBarButton();
            this.UpdateButton = new System.Windows.Forms.ToolBarButton();
            this.DelButton = new System.Windows.Forms.ToolBarButton();
            this.SaveButton = new System.Windows.Forms.ToolBarButton();
            this.QuitButton = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();
            this.HeadRowButton = new System.Windows.Forms.ToolBarButton();
            this.TopRowButton = new System.Windows.Forms.ToolBarButton();
            this.DownRowButton = new System.Windows.Forms.ToolBarButton();
            this.EndRowButton = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton2 = new System.Windows.Forms.ToolBarButton();
            this.ExitButton = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton3 = new System.Windows.Forms.ToolBarButton();
            this.AbandonCheckButton = new System.Windows.Forms.ToolBarButton();
            this.CheckButton = new System.Windows.Forms.ToolBarButton();
            this.SysHelpButton = new System.Windows.Forms.ToolBarButton();
            this.imageListBase.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListBase.ImageStream")));
            // 
            // toolBarBase
            // 
            this.toolBarBase.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.AddButton,
            this.UpdateButton,
            this.DelButton,
            this.SaveButton,
            this.QuitButton,
            this.toolBarButton3,
            this.CheckButton,
            this.AbandonCheckButton,
            this.toolBarButton1,
            this.HeadRowButton,
            this.TopRowButton,
            this.DownRowButton,
            this.EndRowButton,
            this.toolBarButton2,
            this.SysHelpButton,
            this.ExitButton});
            this.toolBarBase.ButtonSize = new System.Drawing.Size(27, 26);
            this.toolBarBase.Name = "toolBarBase";
            this.toolBarBase.Size = new System.Drawing.Size(678, 43);
            this.toolBarBase.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBarBase_ButtonClick);
            // 
            // AddButton
            // 
            this.AddButton.ImageIndex = 0;
            this.AddButton.Tag = "AddButton";
            this.AddButton.Text = "新增";
            this.AddButton.ToolTipText = "新增一张单据(F5)";
            // 
            // UpdateButton
            // 
            this.UpdateButton.ImageIndex = 1;
            this.UpdateButton.Tag = "UpdateButton";
            this.UpdateButton.Text = "修改";
            this.UpdateButton.ToolTipText = "修改当前单据(F3)";
            // 
            // DelButton
            // 
            this.DelButton.ImageIndex = 3;
            this.DelButton.Tag = "DelButton";
            this.DelButton.Text = "删除";
            // 
            // SaveButton
            // 
            this.SaveButton.ImageIndex = 2;
            this.SaveButton.Tag = "SaveButton";
            this.SaveButton.Text = "保存";
            this.SaveButton.ToolTipText = "保存单据(F6)";
            // 
            // QuitButton
            // 
            this.QuitButton.ImageIndex = 4;
            this.QuitButton.Tag = "QuitButton";
            this.QuitButton.Text = "放弃";
            // 
            // toolBarButton1
            // 
            this.toolBarButton1.Pushed = true;
            this.toolBarButton1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // HeadRowButton
            // 
            this.HeadRowButton.ImageIndex = 8;
            this.HeadRowButton.Tag = "HeadRowButton";
            this.HeadRowButton.Text = "首张";
            this.HeadRowButton.ToolTipText = "定位首张单据(Ctrl+Home)";
            // 
            // TopRowButton
            // 
            this.TopRowButton.ImageIndex = 9;
            this.TopRowButton.Tag = "TopRowButton";
            this.TopRowButton.Text = "上张";
            this.TopRowButton.ToolTipText = "定位上张单据(Ctrl+PageUp)";
            // 
            // DownRowButton
            // 
            this.DownRowButton.ImageIndex = 10;
            this.DownRowButton.Tag = "DownRowButton";
            this.DownRowButton.Text = "下张";
            this.DownRowButton.ToolTipText = "定位下张单据(Ctrl+PageDown)";
            // 
            // EndRowButton
            // 
            this.EndRowButton.ImageIndex = 11;
            this.EndRowButton.Tag = "EndRowButton";
            this.EndRowButton.Text = "末张";
            this.EndRowButton.ToolTipText = "定位末张单据(Ctrl+End)";
            // 
            // toolBarButton2
            // 
            this.toolBarButton2.Pushed = true;
            this.toolBarButton2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // ExitButton
            // 
            this.ExitButton.ImageIndex = 13;
            this.ExitButton.Tag = "ExitButton";
            this.ExitButton.Text = "退出";
            // 
            // toolBarButton3
            // 
            this.toolBarButton3.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // AbandonCheckButton
            // 
            this.AbandonCheckButton.ImageIndex = 6;
            this.AbandonCheckButton.Tag = "AbandonCheckButton";
            this.AbandonCheckButton.Text = "弃审";
            // 
            // CheckButton
            // 
            this.CheckButton.ImageIndex = 5;
            this.CheckButton.Tag = "CheckButton";
            this.CheckButton.Text = "审核";
            // 
            // SysHelpButton
            // 
            this.SysHelpButton.ImageIndex = 12;
            this.SysHelpButton.Tag = "SysHelpButton";
            this.SysHelpButton.Text = "帮助";
            this.SysHelpButton.ToolTipText = "系统帮助信息(F1)";
            // 
            // PP_YearPlan
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.BillCodeObjectCode = "YearPlanCode";
            this.BillIdNumberCode = "2131";
            this.BillIDObjectCode = "YearPlanMainID";
            this.CheckObjectCode = "Checker";
            this.ClientSize = new System.Drawing.Size(680, 403);
            this.GetKyYearPeriodDateObjectCode = "BillDate";
            this.InputTextStylesCode = "PP_YearPlan";
            this.Name = "PP_YearPlan";
            this.QueryConditionObjectCode = "YearPlanMainID";
            this.ServerAbandonCheckOperationObjectCode = "PP_YearPlan_AbandonCheck";
            this.ServerCheckOperationObjectCode = "PP_YearPlan_Check";
            this.ServerDelOperationObjectCode = "PP_YearPlan_Delete";
            this.ServerInsertOperationObjectCode = "PP_YearPlan_Insert";
            this.ServerQueryOperationObjectCode = "PP_YearPlan_QueryOne";
            this.ServerUpdateOperationObjectCode = "PP_YearPlan_Update";
            this.Text = "FrmBill---新增";
            this.InputGridCellEditChange += new ZENLEREX.Win.UserControl.GridInput.RowChangeEventHandler(this.PP_YearPlan_InputGridCellEditChange);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.PP_YearPlan_KeyDown);
            this.OperationStateChange += new System.EventHandler(this.PP_YearPlan_OperationStateChange);
            this.Load += new System.EventHandler(this.PP_YearPlan_Load);

		}
		#endregion
		#region 对空间和Grid的设置
		/// <summary>
		/// Sets the add, edit, save and navigation buttons from OperationState. States 0 and 1
		/// leave only Save and Quit enabled. State 2 enables everything else. Any other value
		/// leaves the buttons as they were. ExitButton and SysHelpButton are never touched here.
		/// </summary>
		private void ToolState()
		{
			switch(this.OperationState)
			{
				case 0://新增
					this.AddButton.Enabled=false;
					this.UpdateButton.Enabled=false;
					this.DelButton.Enabled=false;
					this.SaveButton.Enabled=true;
					this.QuitButton.Enabled=true;
					this.HeadRowButton.Enabled=false;
					this.TopRowButton.Enabled=false;
					this.DownRowButton.Enabled=false;
					this.EndRowButton.Enabled=false;
					this.CheckButton.Enabled=false;
					this.AbandonCheckButton.Enabled=false;
					break;
				case 1://修改
					this.AddButton.Enabled=false;
					this.UpdateButton.Enabled=false;
					this.DelButton.Enabled=false;
					this.SaveButton.Enabled=true;
					this.QuitButton.Enabled=true;
					this.HeadRowButton.Enabled=false;
					this.TopRowButton.Enabled=false;
					this.DownRowButton.Enabled=false;
					this.EndRowButton.Enabled=false;
					this.CheckButton.Enabled=false;
					this.AbandonCheckButton.Enabled=false;
					break;
				// Browse enables both check buttons here, and ToolStateData then narrows them to
				// one based on the loaded bill.
				case 2://浏览
					this.AddButton.Enabled=true;
					this.UpdateButton.Enabled=true;
					this.DelButton.Enabled=true;
					this.SaveButton.Enabled=false;
					this.QuitButton.Enabled=false;
					this.HeadRowButton.Enabled=true;
					this.TopRowButton.Enabled=true;
					this.DownRowButton.Enabled=true;
					this.EndRowButton.Enabled=true;
					this.CheckButton.Enabled=true;
					this.AbandonCheckButton.Enabled=true;
					break;
			}
		}
		private void ToolStateData()
		{
			// The checker field counts as empty when it is blank or holds the literal text "null".
			// A bill with a checker can only be unchecked, and one without can only be checked.
			string state=this.FindControl(this.CheckObjectCode).Text.Trim();
			if (state != "" && state != "null")
			{
				this.CheckButton.Enabled = false;
				this.AbandonCheckButton.Enabled = true;
				
			}
			else
			{
				this.CheckButton.Enabled = true;
				this.AbandonCheckButton.Enabled = false;
			}
		}

		#endregion
		#region 数据库操作
		/// <summary>
		/// 浏览
		/// </summary>
		private void BrowseOperation()
		{
			// QueryOperation fills the DataSet through ref, so it can still be non-null on failure
			// and then carries the server's Exception table.
			DataSet oBillDataSet = null;
			if(this.QueryOperation(this.ServerQueryOperationObjectCode,ref oBillDataSet))
			{
				// Passing false to BillBrowseData loads the bill into the form's controls. While a
				// copy is being opened, the check buttons are not re-derived.
				this.BillBrowseData(oBillDataSet, false);
				if(!this.Copy)
					this.ToolStateData();
			}
			else
			{
                // In browse mode a failed query clears the inputs, so stale data from the previous
                // bill is not left on screen.
                if (this.OperationState == 2)
                {
                    this.BillInputControlResume();
                }
				if(oBillDataSet!=null)
					MessageWindow.Show(oBillDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
			if(oBillDataSet!=null)
				oBillDataSet.Dispose();
		}
		/// <summary>
		/// 保存
		/// </summary>
		private void SaveButtonOperation()
		{
			// Nothing is sent when validation fails, and the state stays 0 or 1 so the user can
			// correct the entry.
			if(!this.BillDataValidity()) return;
			//新增和编辑时保存单据
			DataSet oExceptionDataSet;
			DataSet oBillDataSet = this.GetBillData;
			// Only the new and edit states save. In browse state the switch matches no case and
			// the call does nothing.
			switch(this.OperationState)
			{
				//插入记录
				case 0:
					// Success sets state 2, which runs the state-change handler and resets the
					// toolbar to browse. On failure the message is read from the first table of
					// the returned DataSet.
					if(this.SaveOperation(this.ServerInsertOperationObjectCode,oBillDataSet,out oExceptionDataSet))
						this.OperationState=2;
					else
						MessageWindow.Show(oExceptionDataSet.Tables[0].Rows[0]["Message"].ToString(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
					break;
				//更新记录
				case 1:
					if(this.SaveOperation(this.ServerUpdateOperationObjectCode,oBillDataSet,out oExceptionDataSet))
						this.OperationState=2;
					else
						MessageWindow.Show(oExceptionDataSet.Tables[0].Rows[0]["Message"].ToString(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
					break;
			}
		}
		/// <summary>
		/// 删除
		/// </summary>
		private void DelButtonOperation()
		{
			DataSet oExceptionDataSet;
			// The guards run in order: no bill id loaded, bill already checked, no query
			// condition, and then the user's confirmation. Any of them stops the delete before the
			// server is called.
			if (this.FindControl(this.QueryConditionObjectCode).Text.Trim()=="")
            {
                MessageWindow.Show("当前无可操作的单据！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
			if (this.FindControl(this.CheckObjectCode).Text.Trim()!="" && this.FindControl(this.CheckObjectCode).Text.Trim()!="null")
            {
                MessageWindow.Show("当前单据已审核,不能删除！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
			if(this.QueryCondition==null) return;
			if(MessageWindow.Show("是否删除当前单据？",StaticVariable.MessageBoxTitle,MessageBoxButtons.YesNo,MessageBoxIcon.Question)==DialogResult.No) return;
            // After a delete the inputs are cleared. If a query condition still exists, the bill
            // it points to is loaded.
            if (this.DeleteOperation(this.ServerDelOperationObjectCode, out oExceptionDataSet))
            {
                this.BillInputControlResume();
                if (this.QueryCondition != null) this.BrowseOperation();
            }
            else
                MessageWindow.Show(oExceptionDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(), StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
		/// <summary>
		/// 修改
		/// </summary>
		private void UpdateButtonOperation()
		{
			// Editing uses the same no-bill and already-checked guards as deleting. Only when both
			// pass does the state switch to 1, which disables everything but Save and Quit.
			if (this.FindControl(this.QueryConditionObjectCode).Text.Trim()=="")
            {
                MessageWindow.Show("当前无可操作的单据！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
			if (this.FindControl(this.CheckObjectCode).Text.Trim()!="" && this.FindControl(this.CheckObjectCode).Text.Trim()!="null")
            {
                MessageWindow.Show("当前单据已审核,不能修改！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
			this.OperationState=1;
		}
		/// <summary>
		/// 放弃
		/// </summary>
		private void QuitButtonOperation()
		{
			// Cancelling returns to browse, clears the inputs and reloads the bill from the
			// server, so unsaved edits are dropped.
			this.OperationState = 2;
			this.BillInputControlResume();
			if(this.QueryCondition!=null)this.BrowseOperation();
		}

		/// <summary>
		/// 审核
		/// </summary>
		private void CheckButtonOperation()
		{
			DataSet oExceptionDataSet;
			
			// An empty bill id stops here, before QueryCondition is copied.
			if (this.FindControl(this.QueryConditionObjectCode).Text.Trim()=="")
            {
                MessageWindow.Show("当前无可操作的单据！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
			// The condition table is copied so the Checker and CheckDate rows do not accumulate in
			// the form's own QueryCondition. For example, a condition of one YearPlanMainID row is
			// sent as three Name/Value rows: the id, Checker set to the current user code, and
			// CheckDate.
			DataTable oCheckCondition = this.QueryCondition.Copy();
			DataRow tmpDataRow = oCheckCondition.NewRow();
			tmpDataRow["Name"]="Checker";
			tmpDataRow["Value"]=StaticVariable.OperationUserCode;
			oCheckCondition.Rows.Add(tmpDataRow);
			tmpDataRow=oCheckCondition.NewRow();
			tmpDataRow["Name"] = "CheckDate";
			// NewDateTime is read once, so the date sent to the server is the one shown on the form below.
			string sCheckDate = StaticVariable.NewDateTime.ToString();
			tmpDataRow["Value"] =sCheckDate;
			oCheckCondition.Rows.Add(tmpDataRow);
			if (this.CheckOperation(this.ServerCheckOperationObjectCode, oCheckCondition, out oExceptionDataSet))
			{
				// On success the checker fields are filled on the form directly rather than
				// reloaded, and ToolStateData then swaps the check buttons.
				this.FindControl(this.CheckObjectCode).Text = StaticVariable.OperationUserCode;
                this.FindControl("CheckerName").Text = StaticVariable.OperationUserName;
                this.FindControl("CheckDate").Text = sCheckDate;
				this.ToolStateData();
			}
			else
				MessageWindow.Show(oExceptionDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
		
		}
		/// <summary>
		/// 弃审
		/// </summary>
		private void AbandonCheckButtonOperation()
		{
			DataSet oExceptionDataSet;
			if (this.FindControl(this.QueryConditionObjectCode).Text.Trim() == "")
            {
                MessageWindow.Show("当前无可操作的单据！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
			// Uncheck sends only the bill's own condition rows, with no user or date.
			DataTable oCheckCondition = this.QueryCondition.Copy();
			if (this.CheckOperation(this.ServerAbandonCheckOperationObjectCode, oCheckCondition, out oExceptionDataSet))
			{
				// Clearing the checker field makes ToolStateData enable Check again and disable
				// uncheck.
				this.FindControl(this.CheckObjectCode).Text = "";
				this.FindControl("CheckerName").Text = "";
				this.FindControl("CheckDate").Text = "";
				this.ToolStateData();
			}
			else
				MessageWindow.Show(oExceptionDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			// Only the uncheck path disposes the exception DataSet.
			if(oExceptionDataSet!=null)
				oExceptionDataSet.Dispose();
		}

		#endregion
		#region 定位按钮的处理
		/// <summary>
		/// 单据定位按钮的处理
		/// </summary>
		private void HeadRowButtonOperation()
		{	
			// The bill is reloaded only when the base form reports that the move succeeded.
			if(this.HeadPage())
				this.BrowseOperation();
		}
		private void EndRowButtonOperation()
		{
			if(this.EndPage())
				this.BrowseOperation();
		}
		/// <summary>
		/// When TopPage fails, the code falls back to HeadPage and loads the first bill instead.
		/// </summary>
		private void TopRowButtonOperation()
		{	
			if(this.TopPage())
			{
				this.BrowseOperation();
			}
			else if(this.HeadPage())
				this.BrowseOperation();
		}
		/// <summary>
		/// When DownPage fails, the code falls back to EndPage and loads the last bill instead.
		/// </summary>
		private void DownRowButtonOperation()
		{
			if(this.DownPage())
				this.BrowseOperation();
			else
				if(this.EndPage())
					this.BrowseOperation();
		}
		#endregion

		#region 新增时取单据号
		private void GetBillIdCodeOperation()
		{
			// The CompanyID control supplies the organisation whose number sequence is used.
			InputComboBox objOrgId = (InputComboBox)(this.FindControl("CompanyID"));
			// With no company selected, no bill number is fetched and the id and code fields stay
			// as they are.
			if (objOrgId.SelectedValue == null) return;
			string billId, billCode;
			//取单据ID号
			if (this.GetBillIdCode(
				objOrgId.SelectedValue.ToString(),
				this.BillIdNumberCode,
				this.FindControl(this.GetKyYearPeriodDateObjectCode).Text,"",false,out billId,out billCode))
			{
				// The server-issued code and id fill the bill-code and id fields. The number is
				// taken from BillIdNumberCode and the BillDate text.
				this.FindControl(this.BillCodeObjectCode).Text=billCode;
				this.FindControl(this.BillIDObjectCode).Text=billId;
			}
		}
		#endregion
		#region 事件
		/// <summary>
		/// 操作状态改变
		/// </summary>
		private void PP_YearPlan_OperationStateChange(object sender, System.EventArgs e)
		{
			// ToolState runs first, so in browse state ToolStateData can then override the two
			// check buttons it enabled.
			this.ToolState();
			if (this.OperationState == 0)
			{
				// A new bill gets its number from the server, and KjYear is set to the local
				// machine's current calendar year.
				this.GetBillIdCodeOperation();
				this.FindControl("KjYear").Text = DateTime.Today.Year.ToString();
			}
			if (this.OperationState == 2)
				ToolStateData();
		}
		/// <summary>
		/// 单据操作
		/// </summary>
		private void toolBarBase_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// The permission check runs before the switch, so a denied action does nothing. Tags
			// not listed in the switch are ignored.
			if(e.Button.Tag==null) return;
			if(this.SecurityOperation(sender,e.Button.Tag.ToString()))
			{
				switch(e.Button.Tag.ToString())
				{
					//新增
					case "AddButton":
						this.OperationState=0;
						break;
						//修改
					case "UpdateButton":
						this.UpdateButtonOperation();
						break;
						//放弃
					case "QuitButton":
						this.QuitButtonOperation();
						break;
						//保存
					case "SaveButton":
						this.SaveButtonOperation();
						break;
						//删除
					case "DelButton":
						this.DelButtonOperation();
						break;
                        //审核
                    case "CheckButton":
                        this.CheckButtonOperation();
                        break;
                        //弃审
                    case "AbandonCheckButton":
                        this.AbandonCheckButtonOperation();
                        break;
						//首行
					case "HeadRowButton":
						this.HeadRowButtonOperation();
						break;
						//末行
					case "EndRowButton":
						this.EndRowButtonOperation();
						break;
						//上行
					case "TopRowButton":
						this.TopRowButtonOperation();
						break;
						//下行
					case "DownRowButton":
						this.DownRowButtonOperation();
						break;
						//系统帮助
					case "SysHelpButton":
						// F1 is sent as a keystroke so the form's normal help-key handling runs.
						// The KeyDown handler itself does nothing for F1.
						System.Windows.Forms.SendKeys.Send("{F1}");
						break;
						//退出
					case "ExitButton":
						this.Close();
						break;
				}
			}
		}

		/// <summary>
		/// 单据打开时的处理
		/// </summary>
		private void PP_YearPlan_Load(object sender, System.EventArgs e)
		{
			this.ToolState();
			// A form opened in browse state, or as a copy, loads its bill at once. Copy is cleared
			// afterwards, so later browses derive the check buttons again.
			if(this.OperationState==2||this.Copy)
			{
				this.BrowseOperation();
				this.Copy=false;
			}
		}
		/// <summary>
		/// 快捷键处理方法
		/// </summary>
		private void PP_YearPlan_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
            //新增
            switch (e.KeyCode)
            {
                // Each shortcut acts only when its toolbar button is enabled, which keeps the keys
                // in step with ToolState. F5 and F3 also repeat the permission check.
                case Keys.F5:
                    if (this.AddButton.Enabled)
                    {
                        if (!this.SecurityOperation(sender, this.AddButton.Tag.ToString())) return;
                        this.OperationState = 0;
                    }
                    break;
                case Keys.F3:
                    if (this.UpdateButton.Enabled)
                    {
                        if (!this.SecurityOperation(sender, this.UpdateButton.Tag.ToString())) return;
                        this.UpdateButtonOperation();
                    }
                    break;
                case Keys.F6:
                    if (this.SaveButton.Enabled) this.SaveButtonOperation();
                    break;
                // Keys.Next and Keys.Prior are Page Down and Page Up. These and Home and End
                // navigate only while Ctrl is held.
                case Keys.Next:
                    if ((Control.ModifierKeys & Keys.Control) == Keys.Control && this.DownRowButton.Enabled) this.DownRowButtonOperation();
                    break;
                case Keys.Prior:
                    if ((Control.ModifierKeys & Keys.Control) == Keys.Control && this.TopRowButton.Enabled) this.TopRowButtonOperation();
                    break;
                case Keys.Home:
                    if ((Control.ModifierKeys & Keys.Control) == Keys.Control && this.HeadRowButton.Enabled) this.HeadRowButtonOperation();
                    break;
                case Keys.End:
                    if ((Control.ModifierKeys & Keys.Control) == Keys.Control && this.EndRowButton.Enabled) this.EndRowButtonOperation();
                    break;
                case Keys.F1:
                    break;
            }
		}

        #endregion
        #region 表操作
        private void PP_YearPlan_InputGridCellEditChange(object sender, ZENLEREX.Win.UserControl.GridInput.RowChangeEventArgs e)
        {
            ZENLEREX.Win.UserControl.GridInput gridInput = (ZENLEREX.Win.UserControl.GridInput)sender;
            // Events with an empty column name are ignored.
            if (e.ColumnName != "")
                ChangeGridRowCol(gridInput, e.Row, e.ColumnName);
        }
        /// <summary>
        /// 当单元格值改变时，更改内司外司计划数的值
        /// </summary>
        /// <param name="_GridInput"></param>
        /// <param name="iRow"></param>
        /// <param name="sColName"></param>
        private void ChangeGridRowCol(ZENLEREX.Win.UserControl.GridInput _GridInput, int iRow, string sColName)
        {
            decimal TotalNum = 0;//为计划数
            decimal InnerNum = 0;//为内司
            decimal OutNum = 0;//外司计划数

            // Changing the plan quantity recomputes the sale share from the self share. For
            // example, a plan of 100 with SQForSelf 30 gives SQForSale 70, and an empty SQForSelf
            // counts as 0, giving 100.
            if (sColName == "PlanQuantity")
            {
                if (_GridInput[iRow, "PlanQuantity"] != null)
                {
                    TotalNum = decimal.Parse(_GridInput[iRow, "PlanQuantity"].ToString());
                    if (_GridInput[iRow, "SQForSelf"] != null)
                        InnerNum = decimal.Parse(_GridInput[iRow, "SQForSelf"].ToString());
                    else
                        InnerNum = 0;
                    if (_GridInput[iRow, "SQForSale"] != null)
                        OutNum = decimal.Parse(_GridInput[iRow, "SQForSale"].ToString());
                    else OutNum = 0;
                    _GridInput[iRow, "SQForSale"] = TotalNum - InnerNum;
                }
                else
                {
                    // Clearing the plan quantity also clears both shares, since there is nothing
                    // left to split.
                    _GridInput[iRow, "SQForSelf"] = null;
                    _GridInput[iRow, "SQForSale"] = null;
                }
            }
            // Changing the self share sets the sale share to plan minus self: plan 100 with self
            // 40 gives sale 60. An empty self share gives sale 100. Without a plan quantity
            // nothing changes.
            if (sColName == "SQForSelf")
            {
                if (_GridInput[iRow, "PlanQuantity"] != null)
                {
                    TotalNum = decimal.Parse(_GridInput[iRow, "PlanQuantity"].ToString());
                    if (_GridInput[iRow, "SQForSelf"] != null)
                    {
                        InnerNum = decimal.Parse(_GridInput[iRow, "SQForSelf"].ToString());
                        _GridInput[iRow, "SQForSale"] = TotalNum - InnerNum;
                    }
                    else
                        _GridInput[iRow, "SQForSale"] = TotalNum;
                }
                else
                {
                    return;
                }
            }
            // Changing the sale share mirrors the case above: plan 100 with sale 25 gives self 75.
            // An empty sale share gives self 100.
            if (sColName == "SQForSale")
            {
                if (_GridInput[iRow, "PlanQuantity"] != null)
                {
                    TotalNum = decimal.Parse(_GridInput[iRow, "PlanQuantity"].ToString());
                    if (_GridInput[iRow, "SQForSale"] != null)
                    {
                        OutNum = decimal.Parse(_GridInput[iRow, "SQForSale"].ToString());
                        _GridInput[iRow, "SQForSelf"] = TotalNum - OutNum;
                    }
                    else
                        _GridInput[iRow, "SQForSelf"] = TotalNum;
                }
                else
                {
                    return;
                }
            }
        }
        #endregion
        #region 安全性检查
        /// <summary>
        /// An empty key is allowed. Add, Update and Del need the edit right, and Check and
        /// AbandonCheck need the check right. Every other tag, including Save, Quit, navigation,
        /// help and exit, is allowed without a right.
        /// </summary>
        private bool SecurityOperation(object sender, string KeyString)
        {
            if (KeyString.Trim() == "")
                return true;
            string EditRightCode = "PP_YearPlan_Edit";
            string CheckRightCode = "PP_YearPlan_Check";
            switch (KeyString)
            {
                case "AddButton":
                    return CommonFunction.Security(EditRightCode);
                case "UpdateButton":
                    return CommonFunction.Security(EditRightCode);
                case "DelButton":
                    return CommonFunction.Security(EditRightCode);
                case "CheckButton":
                    return CommonFunction.Security(CheckRightCode);
                case "AbandonCheckButton":
                    return CommonFunction.Security(CheckRightCode);
            }
            return true;
        }
        #endregion
    }
}

/*
 * Base for bill-entry forms. It builds a toolbar, lays out header inputs and a detail grid from an
 * XML style file, and copies a bill between those controls and a DataSet holding a one-row header
 * table and a detail table. The current bill is only the Name/Value table in QueryCondition that
 * holds its ID: the navigation methods replace that table, and QueryOperation and DeleteOperation
 * send it to AppServer, so a derived form loads and shows the result itself with QueryOperation
 * and BillBrowseData. OperationState decides which inputs can be edited. InputTextStylesCode must
 * be set before OperationState or any method that reads the style rows or the grid, because it
 * creates both.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using ZENLEREX.Server;
using ZENLEREX.Win.Common;
using ZENLEREX.Win.UserControl;
namespace ZENLEREX.Win.Frm
{
	/// <summary>
	/// 单据窗体基类：工具栏，按输入样式布置的输入控件，单据的浏览、保存、删除、审核和定位
	/// </summary>
	public class FrmBill : Form
	{
		protected ToolBar toolBarBase;
		protected ImageList imageListBase;
		/// <summary>
		/// Rows of the style file's Input table. The columns read here are Name, Caption, Source,
		/// ReadOnly and Required, and the two flags count only when they hold exactly the text
		/// "true".
		/// </summary>
		private DataTable oInputStyles;
		private GridInput oGridInput;
		private string sInputTextStylesCode;
		/// <summary>
		/// Starts at 2, browse, so a new form opens with its inputs locked.
		/// </summary>
		private int iOperationState = 2;

		public string BillCodeObjectCode { get; set; }
		public string BillIdNumberCode { get; set; }
		/// <summary>
		/// Name of the header column that holds the bill ID. After an insert, the value in this
		/// column becomes the new current bill.
		/// </summary>
		public string BillIDObjectCode { get; set; }
		public string CheckObjectCode { get; set; }
		/// <summary>
		/// Name of the input that receives today's date when add mode begins. It must name an
		/// existing control, or setting OperationState to 0 throws.
		/// </summary>
		public string GetKyYearPeriodDateObjectCode { get; set; }
		/// <summary>
		/// Written as the Name of the single row in every condition built by Condition.
		/// </summary>
		public string QueryConditionObjectCode { get; set; }
		public string ServerAbandonCheckOperationObjectCode { get; set; }
		public string ServerCheckOperationObjectCode { get; set; }
		public string ServerDelOperationObjectCode { get; set; }
		/// <summary>
		/// SaveOperation compares the operation name with this one to tell an insert from an
		/// update.
		/// </summary>
		public string ServerInsertOperationObjectCode { get; set; }
		public string ServerQueryOperationObjectCode { get; set; }
		public string ServerUpdateOperationObjectCode { get; set; }
		/// <summary>
		/// 以复制方式打开：浏览的数据属于新单据
		/// </summary>
		public bool Copy { get; set; }
		/// <summary>
		/// 当前单据的条件（Name、Value）；无当前单据时为null
		/// </summary>
		public DataTable QueryCondition { get; set; }
		/// <summary>
		/// Re-raises the detail grid's RowChange, so a derived form can react to finished cell
		/// edits without reaching the private grid.
		/// </summary>
		public event GridInput.RowChangeEventHandler InputGridCellEditChange;
		public event EventHandler OperationStateChange;

		public FrmBill()
		{
			this.imageListBase = new ImageList();
			this.toolBarBase = new ToolBar();
			this.toolBarBase.ImageList = this.imageListBase;
			this.toolBarBase.ShowToolTips = true;
			this.Controls.Add(this.toolBarBase);
			// With KeyPreview set, the form's OnKeyDown sees keys first even while an input or the
			// grid has focus, which the F1 help depends on.
			this.KeyPreview = true;
		}
		/// <summary>
		/// 输入样式：按样式文件（程序目录下的“样式编码.xml”）布置表头输入控件和明细表格
		/// </summary>
		public string InputTextStylesCode
		{
			get { return this.sInputTextStylesCode; }
			set
			{
				this.sInputTextStylesCode = value;
				DataSet oStyles = new DataSet();
				// The file is looked up beside the program, whatever the working directory is. It
				// must hold an Input table and a Grid table.
				oStyles.ReadXml(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, value + ".xml"));
				this.oInputStyles = oStyles.Tables["Input"];
				for (int i = 0; i < this.oInputStyles.Rows.Count; i++)
				{
					DataRow oStyle = this.oInputStyles.Rows[i];
					Label oLabel = new Label();
					oLabel.Text = oStyle["Caption"].ToString();
					oLabel.SetBounds(10 + i % 3 * 220, 53 + i / 3 * 28, 75, 20);
					// An empty Source gives a text box. Any other Source names an AppServer table
					// whose first two columns become the combo's code and shown text.
					Control oInput = oStyle["Source"].ToString() == "" ? new TextBox() : (Control)new InputComboBox(AppServer.Table(oStyle["Source"].ToString()));
					// FindControl finds inputs by this Name, and GetBillData and BillBrowseData
					// use it as the column name.
					oInput.Name = oStyle["Name"].ToString();
					oInput.SetBounds(85 + i % 3 * 220, 50 + i / 3 * 28, 130, 20);
					this.Controls.Add(oLabel);
					this.Controls.Add(oInput);
				}
				this.oGridInput = new GridInput();
				foreach (DataRow oColumn in oStyles.Tables["Grid"].Rows)
					this.oGridInput.Columns.Add(oColumn["Name"].ToString(), oColumn["Caption"].ToString());
				// Puts the grid below the last line of inputs; (n + 2) / 3 is the number of lines,
				// rounded up. With 8 inputs it is 10 / 3 = 3 lines, so iTop = 55 + 84 = 139.
				int iTop = 55 + (this.oInputStyles.Rows.Count + 2) / 3 * 28;
				// The grid fills the rest of the client area with 10-pixel margins. Because it is
				// anchored on all four sides, it grows and shrinks with the form.
				this.oGridInput.SetBounds(10, iTop, this.ClientSize.Width - 20, this.ClientSize.Height - iTop - 10);
				this.oGridInput.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
				this.oGridInput.RowChange += delegate(object sender, GridInput.RowChangeEventArgs e)
				{
					if (this.InputGridCellEditChange != null) this.InputGridCellEditChange(sender, e);
				};
				this.Controls.Add(this.oGridInput);
				// Applies the current state to the controls just created, which start editable.
				this.InputEnabled();
			}
		}
		/// <summary>
		/// 操作状态：0新增，1修改，2浏览；进入新增时清空输入并取当天为单据日期
		/// </summary>
		public int OperationState
		{
			get { return this.iOperationState; }
			set
			{
				// The field is set first because InputEnabled and the event handlers read it.
				this.iOperationState = value;
				if (value == 0)
				{
					// Clearing comes before the date is written; otherwise the date box would be
					// emptied again.
					this.BillInputControlResume();
					this.FindControl(this.GetKyYearPeriodDateObjectCode).Text = DateTime.Today.ToString("yyyy-MM-dd");
				}
				// Runs for every state, even when the value did not change. It also runs before
				// OperationStateChange, so handlers see the final read-only settings.
				this.InputEnabled();
				if (this.OperationStateChange != null) this.OperationStateChange(this, EventArgs.Empty);
			}
		}
		/// <summary>
		/// 只有新增和修改时可以录入；样式中只读的输入始终只读
		/// </summary>
		private void InputEnabled()
		{
			foreach (DataRow oStyle in this.oInputStyles.Rows)
			{
				Control oInput = this.FindControl(oStyle["Name"].ToString());
				// Browse mode locks every input. In add or edit mode, only inputs whose style
				// ReadOnly is not "true" are opened for editing.
				bool bEdit = this.iOperationState != 2 && oStyle["ReadOnly"].ToString() != "true";
				// Text boxes become read-only rather than disabled. ComboBox has no ReadOnly
				// property, so combos are disabled instead.
				if (oInput is TextBox) ((TextBox)oInput).ReadOnly = !bEdit;
				else oInput.Enabled = bEdit;
			}
			// The current cell leaves the new row before that row is taken away, so that it comes back in add mode.
			this.oGridInput.CurrentCell = null;
			this.oGridInput.ReadOnly = this.iOperationState == 2;
			// In browse mode there is no placeholder row for new lines, so nothing can be typed
			// in.
			this.oGridInput.AllowUserToAddRows = this.iOperationState != 2;
		}
		public Control FindControl(string sCode)
		{
			// Looks only at the form's direct child controls, by Name; no match gives null.
			return this.Controls[sCode];
		}
		private string InputValue(Control oInput)
		{
			// A combo gives the code of its selected item, not the shown text. Convert.ToString
			// turns "no selection" into an empty string, so callers never get null.
			return oInput is InputComboBox ? Convert.ToString(((InputComboBox)oInput).SelectedValue) : oInput.Text;
		}
		/// <summary>
		/// 当前单据：表头（一行）和明细
		/// </summary>
		public DataSet GetBillData
		{
			get
			{
				// A new DataSet is built on every read, so changes to it do not touch the form.
				DataSet oBill = new DataSet();
				DataTable oMain = oBill.Tables.Add("Main");
				// One header column per style input, in style order, all string-typed.
				foreach (DataRow oStyle in this.oInputStyles.Rows)
					oMain.Columns.Add(oStyle["Name"].ToString());
				DataRow oRow = oMain.Rows.Add();
				foreach (DataColumn oColumn in oMain.Columns)
					oRow[oColumn] = this.InputValue(this.FindControl(oColumn.ColumnName));
				DataTable oDetail = oBill.Tables.Add("Detail");
				foreach (DataGridViewColumn oColumn in this.oGridInput.Columns)
					oDetail.Columns.Add(oColumn.Name);
				foreach (DataGridViewRow oGridRow in this.oGridInput.Rows)
				{
					// The grid's placeholder row for new lines is not a bill line.
					if (oGridRow.IsNewRow) continue;
					DataRow oDetailRow = oDetail.Rows.Add();
					// Each cell is stored as text; Convert.ToString turns a null cell into an
					// empty string.
					foreach (DataColumn oColumn in oDetail.Columns)
						oDetailRow[oColumn] = Convert.ToString(this.oGridInput[oGridRow.Index, oColumn.ColumnName]);
				}
				return oBill;
			}
		}
		/// <summary>
		/// 显示单据；复制时只取可录入的数据，单据ID、单据号和审核信息仍是新单据的
		/// </summary>
		public void BillBrowseData(DataSet oBill, bool bRefresh)
		{
			// Only the first row of the first table is shown; a bill set without a header row
			// throws here.
			DataRow oRow = oBill.Tables[0].Rows[0];
			foreach (DataRow oStyle in this.oInputStyles.Rows)
			{
				Control oInput = this.FindControl(oStyle["Name"].ToString());
				// Inputs without a matching column keep what they hold. When copying, read-only
				// inputs are skipped as well, so the bill ID, number and approval fields drawn for
				// the new bill in add mode stay in place.
				if (!oRow.Table.Columns.Contains(oInput.Name) || (this.Copy && oStyle["ReadOnly"].ToString() == "true")) continue;
				// A combo is set by code. Text boxes show the value as text, and a DBNull shows as
				// empty.
				if (oInput is InputComboBox) ((InputComboBox)oInput).SelectedValue = oRow[oInput.Name];
				else oInput.Text = oRow[oInput.Name].ToString();
			}
			// Lines are replaced, not merged. Each detail row must have a column for every grid
			// column, or the lookup throws.
			this.oGridInput.Rows.Clear();
			foreach (DataRow oDetail in oBill.Tables[1].Rows)
			{
				int iRow = this.oGridInput.Rows.Add();
				foreach (DataGridViewColumn oColumn in this.oGridInput.Columns)
					this.oGridInput[iRow, oColumn.Name] = oDetail[oColumn.Name];
			}
		}
		/// <summary>
		/// 清空输入（公司保留所选）
		/// </summary>
		public void BillInputControlResume()
		{
			// Only text boxes among the direct children are emptied; combo boxes, such as the
			// company, keep their selection.
			foreach (Control oInput in this.Controls)
				if (oInput is TextBox) oInput.Text = "";
			this.oGridInput.Rows.Clear();
		}
		/// <summary>
		/// 必填的输入都有值时返回true，否则提示第一个空的输入
		/// </summary>
		public bool BillDataValidity()
		{
			foreach (DataRow oStyle in this.oInputStyles.Rows)
			{
				Control oInput = this.FindControl(oStyle["Name"].ToString());
				// Whitespace counts as empty because the value is trimmed. Inputs are checked in
				// style order, and the first empty required one stops the check; for example, an
				// empty input captioned 年度 gives 年度不能为空！ and takes the focus.
				if (oStyle["Required"].ToString() == "true" && this.InputValue(oInput).Trim() == "")
				{
					MessageWindow.Show(oStyle["Caption"] + "不能为空！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					oInput.Focus();
					return false;
				}
			}
			return true;
		}
		#region 服务器操作
		public bool QueryOperation(string sOperation, ref DataSet oBillDataSet)
		{
			// Cleared first, so the caller gets null whenever no query is made.
			oBillDataSet = null;
			// With no current bill, the server is not called and false is returned.
			return this.QueryCondition != null && AppServer.Execute(sOperation, Wrap(this.QueryCondition), out oBillDataSet);
		}
		public bool SaveOperation(string sOperation, DataSet oBillDataSet, out DataSet oExceptionDataSet)
		{
			// On failure nothing changes here, and the server's output is handed back.
			if (!AppServer.Execute(sOperation, oBillDataSet, out oExceptionDataSet)) return false;
			// After an insert, the stored bill becomes current; an update keeps the current
			// condition.
			if (sOperation == this.ServerInsertOperationObjectCode)
				this.QueryCondition = this.Condition(oBillDataSet.Tables[0].Rows[0][this.BillIDObjectCode].ToString());
			return true;
		}
		/// <summary>
		/// 删除当前单据，然后定位到下一张，没有时上一张，都没有时无当前单据
		/// </summary>
		public bool DeleteOperation(string sOperation, out DataSet oExceptionDataSet)
		{
			// QueryCondition must not be null here, because Wrap copies it.
			if (!AppServer.Execute(sOperation, Wrap(this.QueryCondition), out oExceptionDataSet)) return false;
			// The deleted ID is still in QueryCondition, so the remaining IDs are compared with
			// it. With bills 1, 2 and 3, deleting 2 goes to 3. Deleting 3 then finds no next bill
			// and goes to 1, and deleting 1 leaves no current bill.
			string sBillId = this.NearBill(true) ?? this.NearBill(false);
			this.QueryCondition = sBillId == null ? null : this.Condition(sBillId);
			return true;
		}
		public bool CheckOperation(string sOperation, DataTable oCondition, out DataSet oExceptionDataSet)
		{
			// Uses the caller's condition, not QueryCondition, so the condition can carry extra
			// rows.
			return AppServer.Execute(sOperation, Wrap(oCondition), out oExceptionDataSet);
		}
		public bool GetBillIdCode(string sOrgId, string sNumberCode, string sDate, string sParam, bool bParam, out string sBillId, out string sBillCode)
		{
			return AppServer.GetBillIdCode(sOrgId, sDate, out sBillId, out sBillCode);
		}
		private static DataSet Wrap(DataTable oCondition)
		{
			DataSet oInput = new DataSet();
			// A DataTable can belong to only one DataSet, so a copy is added; the caller's table
			// stays free to be wrapped again.
			oInput.Tables.Add(oCondition.Copy());
			return oInput;
		}
		private DataTable Condition(string sBillId)
		{
			DataTable oCondition = new DataTable("QueryCondition");
			oCondition.Columns.Add("Name");
			oCondition.Columns.Add("Value");
			// Name is QueryConditionObjectCode and Value is the bill ID. NearBill reads the ID
			// from the Value of the first row.
			oCondition.Rows.Add(this.QueryConditionObjectCode, sBillId);
			return oCondition;
		}
		#endregion
		#region 定位
		public bool HeadPage()
		{
			string[] sBillIds = AppServer.BillIds();
			// With no stored bills, MoveTo gets null and returns false, leaving QueryCondition as
			// it was.
			return this.MoveTo(sBillIds.Length > 0 ? sBillIds[0] : null);
		}
		public bool EndPage()
		{
			string[] sBillIds = AppServer.BillIds();
			return this.MoveTo(sBillIds.Length > 0 ? sBillIds[sBillIds.Length - 1] : null);
		}
		public bool TopPage()
		{
			return this.MoveTo(this.NearBill(false));
		}
		public bool DownPage()
		{
			return this.MoveTo(this.NearBill(true));
		}
		/// <summary>
		/// 当前单据的下一张或上一张单据的ID；没有时为null
		/// </summary>
		private string NearBill(bool bNext)
		{
			if (this.QueryCondition == null) return null;
			// IDs are compared as numbers, so 10 comes after 9; a non-numeric ID throws
			// FormatException.
			long lCurrent = long.Parse(this.QueryCondition.Rows[0]["Value"].ToString());
			string sNear = null;
			foreach (string sBillId in AppServer.BillIds())
				if (bNext ? sNear == null && long.Parse(sBillId) > lCurrent : long.Parse(sBillId) < lCurrent) sNear = sBillId;
			return sNear;
		}
		private bool MoveTo(string sBillId)
		{
			// At either end the current bill stays, and false tells the caller not to reload.
			if (sBillId == null) return false;
			// Only the condition changes; the caller queries and shows the bill.
			this.QueryCondition = this.Condition(sBillId);
			return true;
		}
		#endregion
		/// <summary>
		/// 工具栏按钮按文字大小排列（设计时的ButtonSize小于按钮文字）
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			// Set before base.OnLoad raises Load, so Load handlers already see the new button
			// size.
			this.toolBarBase.ButtonSize = System.Drawing.Size.Empty;
			base.OnLoad(e);
		}
		/// <summary>
		/// F1：显示帮助（工具栏按钮及其说明）
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Base first, so KeyDown handlers run before the help box appears.
			base.OnKeyDown(e);
			if (e.KeyCode != Keys.F1) return;
			string sHelp = "";
			foreach (ToolBarButton oButton in this.toolBarBase.Buttons)
				if (oButton.Style != ToolBarButtonStyle.Separator) sHelp += oButton.Text + "　" + oButton.ToolTipText + "\n";
			MessageWindow.Show(sHelp, "帮助", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
	}
}

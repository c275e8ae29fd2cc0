/*
 * xUnit tests that drive PP_YearPlan through its toolbar buttons, shortcut keys and grid cells the
 * way an operator would. They then check the form's inputs, the bills AppServer has stored, and
 * the texts of the message boxes that came up. The constructor points PP_YEARPLAN_DATA at a new
 * temporary file before the form starts, and Dispose deletes it. Tests run one at a time because
 * that variable and the operator in StaticVariable are shared by the whole process.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZENLEREX.Client.PP;
using ZENLEREX.Server;
using ZENLEREX.Win.Common;
using ZENLEREX.Win.Frm;
using ZENLEREX.Win.UserControl;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The year-plan form's jobs, started as Program.Main starts it, each test on its own copy of the
/// server's seed data. Message boxes are read and answered by a timer that ticks inside their loop.
/// </summary>
public class PP_YearPlanTests : IDisposable
{
	private PP_YearPlan oForm;
	/// <summary>
	/// Texts of the message boxes answered so far, in the order they appeared.
	/// </summary>
	private readonly List<string> oMessages = new List<string>();
	/// <summary>
	/// Result given to every box; tests switch it to No or Yes to decline or confirm a delete.
	/// </summary>
	private DialogResult oAnswer = DialogResult.OK;
	/// <summary>
	/// A Windows Forms timer ticks through the message loop, so it also fires inside
	/// MessageBox.Show's modal loop on the test thread.
	/// </summary>
	private readonly Timer oTimer = new Timer();

	public PP_YearPlanTests()
	{
		// A fresh file name per test, so no test sees bills saved by another.
		Environment.SetEnvironmentVariable("PP_YEARPLAN_DATA", Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml"));
		this.oTimer.Interval = 20;
		this.oTimer.Tick += delegate
		{
			// The newest open form that is not a bill form is taken to be the message box; with
			// none open, the tick does nothing.
			Form oBox = Application.OpenForms.Cast<Form>().LastOrDefault(f => !(f is FrmBill));
			if (oBox == null) return;
			// The text is read from the box's non-public msgbox_text field. Setting DialogResult
			// closes the modal box and becomes Show's return value.
			this.oMessages.Add((string)oBox.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(oBox));
			oBox.DialogResult = this.oAnswer;
		};
		// Started before the form, so boxes raised while the form loads are answered too.
		this.oTimer.Start();
		this.oForm = Start("0001");
	}
	public void Dispose()
	{
		// Timer first, so no tick runs against a disposed form. The file deleted is the one this
		// test's variable names.
		this.oTimer.Dispose();
		this.oForm.Dispose();
		File.Delete(AppServer.DataFile);
	}
	[Fact]
	public void OpenShowsToolbarAndInputsInBrowseMode()
	{
		Assert.Equal(16, this.ToolBar.Buttons.Count);
		Assert.Equal(3, this.ToolBar.Buttons.Cast<ToolBarButton>().Count(b => b.Style == ToolBarButtonStyle.Separator));
		// A new form opens in browse mode: add is possible, save is not.
		Assert.Equal(2, this.oForm.OperationState);
		Assert.True(this.Button("新增").Enabled);
		Assert.False(this.Button("保存").Enabled);
		// Each header input the style lays out can be found by name, and the grid has the three
		// quantity columns in order.
		foreach (string sName in new[] { "YearPlanMainID", "YearPlanCode", "CompanyID", "BillDate", "KjYear", "Checker", "CheckerName", "CheckDate" })
			Assert.NotNull(this.oForm.FindControl(sName));
		Assert.Equal(new[] { "PlanQuantity", "SQForSelf", "SQForSale" }, this.Grid.Columns.Cast<DataGridViewColumn>().Select(c => c.Name));
	}

	[Fact]
	public void AddDrawsIdAndNumberForCompanyAndDate()
	{
		// F5 is the add shortcut.
		this.Key(Keys.F5);
		Assert.Equal(0, this.oForm.OperationState);
		// With no stored bills, the first ID is 1 and the number is the company code, the date's
		// year and month, and serial 0001, joined by hyphens, as in 01-yyyyMM-0001.
		Assert.Equal("1", this.Input("YearPlanMainID"));
		Assert.Equal("01-" + DateTime.Today.ToString("yyyyMM") + "-0001", this.Input("YearPlanCode"));
		Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd"), this.Input("BillDate"));
		Assert.Equal(DateTime.Today.Year.ToString(), this.Input("KjYear"));
		// In add mode, only these four buttons stay usable.
		Assert.Equal(new[] { "保存", "放弃", "帮助", "退出" }, this.ToolBar.Buttons.Cast<ToolBarButton>().Where(b => b.Enabled && b.Style != ToolBarButtonStyle.Separator).Select(b => b.Text));
	}

	[Fact]
	public void SaveInsertsThenUpdates()
	{
		this.Press("新增");
		this.Type(0, "PlanQuantity", "100");
		this.Type(0, "SQForSelf", "30");
		// F6 saves; the year defaulted from today's date is what gets stored.
		this.Key(Keys.F6);
		Assert.Equal(2, this.oForm.OperationState);
		Assert.Equal(DateTime.Today.Year.ToString(), this.Stored("1")["KjYear"]);
		// A second save of the same bill updates it: the year changes and still only ID 1 exists.
		this.Press("修改");
		this.oForm.FindControl("KjYear").Text = "2030";
		this.Press("保存");
		Assert.Equal("2030", this.Stored("1")["KjYear"]);
		Assert.Equal(new[] { "1" }, AppServer.BillIds());
		Assert.Empty(this.oMessages);
	}

	[Fact]
	public void SaveNamesMissingInputAndSendsNothing()
	{
		this.Press("新增");
		// 年度 is the caption of KjYear. The check stops before anything is sent, so no bill is
		// stored and add mode stays.
		this.oForm.FindControl("KjYear").Text = "";
		this.Press("保存");
		Assert.Equal(new[] { "年度不能为空！" }, this.oMessages);
		Assert.Equal(0, this.oForm.OperationState);
		Assert.Empty(AppServer.BillIds());
	}

	[Fact]
	public void SaveRefusedByServerStaysInEditMode()
	{
		this.SaveNewBill();
		this.Press("修改");
		// Approves the bill behind the form's back, through AppServer, using the form's own
		// condition plus a Checker row. The form therefore still lets the save go ahead, and the
		// server refuses it.
		DataTable oCondition = this.oForm.QueryCondition.Copy();
		oCondition.Rows.Add("Checker", "0002");
		DataSet oInput = new DataSet(), oResult;
		oInput.Tables.Add(oCondition);
		Assert.True(AppServer.Execute("PP_YearPlan_Check", oInput, out oResult));
		this.Press("保存");
		Assert.Equal(new[] { "单据已审核，不能修改！" }, this.oMessages);
		// A refused save keeps edit mode, so the input isn't lost.
		Assert.Equal(1, this.oForm.OperationState);
	}

	[Fact]
	public void EditRefusedWithoutBillOrWhenApproved()
	{
		// F3 is the edit shortcut; with no bill it is refused with a message.
		this.Key(Keys.F3);
		this.SaveNewBill();
		this.Press("审核");
		this.Press("修改");
		// The form's messages use a half-width comma, unlike the server's.
		Assert.Equal(new[] { "当前无可操作的单据！", "当前单据已审核,不能修改！" }, this.oMessages);
		Assert.Equal(2, this.oForm.OperationState);
		this.Press("弃审");
		// After unapproving, F3 enters edit mode.
		this.Key(Keys.F3);
		Assert.Equal(1, this.oForm.OperationState);
	}

	[Fact]
	public void QuitShowsStoredBillAgain()
	{
		this.SaveNewBill();
		this.Press("修改");
		this.oForm.FindControl("KjYear").Text = "2030";
		this.Type(0, "PlanQuantity", "5");
		// Quitting edit mode reloads the stored bill, dropping both the header change and the grid
		// change.
		this.Press("放弃");
		Assert.Equal(2, this.oForm.OperationState);
		Assert.Equal(DateTime.Today.Year.ToString(), this.Input("KjYear"));
		Assert.Equal("100", this.Grid[0, "PlanQuantity"]);
	}

	[Fact]
	public void DeleteAsksThenShowsNextElsePreviousElseEmpty()
	{
		// Deleting with no bill gives a message.
		this.Press("删除");
		this.SaveNewBill();
		this.SaveNewBill();
		this.SaveNewBill();
		// The third save leaves bill 3 current. Once approved, it can't be deleted until it is
		// unapproved; 上张 then moves to bill 2.
		this.Press("审核");
		this.Press("删除");
		this.Press("弃审");
		this.Press("上张");
		// Answering No keeps all three bills.
		this.oAnswer = DialogResult.No;
		this.Press("删除");
		Assert.Equal(new[] { "1", "2", "3" }, AppServer.BillIds());
		this.oAnswer = DialogResult.Yes;
		this.Press("删除");
		// Deleting 2 shows the next bill, 3. Deleting 3 has no next bill and shows the previous
		// one, 1. Deleting 1 leaves nothing and empties the inputs.
		Assert.Equal("3", this.Input("YearPlanMainID"));
		this.Press("删除");
		Assert.Equal("1", this.Input("YearPlanMainID"));
		this.Press("删除");
		Assert.Equal("", this.Input("YearPlanMainID"));
		Assert.Empty(AppServer.BillIds());
		// Distinct is needed because the confirmation appears four times, three of them answered
		// Yes.
		Assert.Equal(new[] { "当前无可操作的单据！", "当前单据已审核,不能删除！", "是否删除当前单据？" }, this.oMessages.Distinct());
	}

	[Fact]
	public void ApproveAndUnapprove()
	{
		this.SaveNewBill();
		this.Press("审核");
		// The approver is the operator, whose name is looked up; the shown date equals the stored
		// one.
		Assert.Equal("0001", this.Input("Checker"));
		Assert.Equal("张三", this.Input("CheckerName"));
		Assert.Equal(this.Stored("1")["CheckDate"], this.Input("CheckDate"));
		Assert.False(this.Button("审核").Enabled);
		this.Press("弃审");
		// Unapproving clears all three fields on screen and the approver in the store, and swaps
		// which of the two buttons is enabled.
		Assert.Equal("", this.Input("Checker") + this.Input("CheckerName") + this.Input("CheckDate"));
		Assert.Equal("", this.Stored("1")["Checker"].ToString());
		Assert.True(this.Button("审核").Enabled);
		Assert.False(this.Button("弃审").Enabled);
	}

	[Fact]
	public void NavigateWithFallbacks()
	{
		this.SaveNewBill();
		this.SaveNewBill();
		this.SaveNewBill();
		string sVisited = "";
		// After three saves, bill 3 is current. 首张 gives 1; 上张 at the first bill stays on 1; 下张
		// gives 2; 末张 gives 3; 下张 at the last bill stays on 3; 上张 gives 2. Hence 112332.
		foreach (string sButton in new[] { "首张", "上张", "下张", "末张", "下张", "上张" })
		{
			this.Press(sButton);
			sVisited += this.Input("YearPlanMainID");
		}
		Assert.Equal("112332", sVisited);
	}

	[Fact]
	public void GridSplitKeepsTotal()
	{
		this.Press("新增");
		this.Type(0, "SQForSelf", "30");
		// The form keeps PlanQuantity = SQForSelf + SQForSale. With no plan, typing 30 for own use
		// leaves sale empty.
		Assert.Null(this.Grid[0, "SQForSale"]);
		this.Type(0, "PlanQuantity", "100");
		// A plan of 100 with own use 30 gives sale 100 - 30 = 70; typing sale 60 then gives own
		// use 40.
		Assert.Equal("70", this.Grid[0, "SQForSale"]);
		this.Type(0, "SQForSale", "60");
		Assert.Equal("40", this.Grid[0, "SQForSelf"]);
		this.Type(0, "SQForSelf", "");
		// Clearing own use puts the whole plan on sale; clearing the plan empties both parts.
		Assert.Equal("100", this.Grid[0, "SQForSale"]);
		this.Type(0, "PlanQuantity", "");
		Assert.Null(this.Grid[0, "SQForSelf"]);
		Assert.Null(this.Grid[0, "SQForSale"]);
	}

	[Fact]
	public void UserWithoutRightIsToldAndNothingHappens()
	{
		this.SaveNewBill();
		this.oForm.Dispose();
		// Operator 0002 may browse and delete but not approve: the approval is refused, nothing is
		// stored, and the delete that follows succeeds.
		this.oForm = Start("0002");
		this.Press("首张");
		this.Press("审核");
		Assert.Equal(new[] { "您没有[PP_YearPlan_Check]的操作权限！" }, this.oMessages);
		// Concatenating the stored DBNull approver gives an empty string.
		Assert.Equal("", this.Input("Checker") + this.Stored("1")["Checker"]);
		this.Press("删除");
		Assert.Empty(AppServer.BillIds());
		this.oForm.Dispose();
		// Operator 0003 lacks PP_YearPlan_Edit, so add is refused and the form stays in browse
		// mode.
		this.oForm = Start("0003");
		this.Press("新增");
		Assert.Equal(2, this.oForm.OperationState);
		Assert.Equal("您没有[PP_YearPlan_Edit]的操作权限！", this.oMessages.Last());
	}

	[Fact]
	public void HelpListsButtons()
	{
		this.Key(Keys.F1);
		// Assert.Single proves F1 shows exactly one box.
		Assert.Contains("新增　新增一张单据(F5)", Assert.Single(this.oMessages));
	}

	[Fact]
	public void ExitClosesForm()
	{
		this.Press("退出");
		// Closing a form that was shown modelessly disposes it.
		Assert.True(this.oForm.IsDisposed);
	}

	[Fact]
	public void OpenAsCopyKeepsNewIdAndNumber()
	{
		this.SaveNewBill();
		this.Press("审核");
		DataTable oSource = this.oForm.QueryCondition;
		this.oForm.Dispose();
		// The copy form is set up before Show: add mode, Copy, and the approved bill's condition.
		this.oForm = new PP_YearPlan();
		this.oForm.OperationState = 0;
		this.oForm.Copy = true;
		this.oForm.QueryCondition = oSource;
		this.oForm.Show();
		// The new ID and number are drawn for bill 2 and the approval fields stay empty, while the
		// lines come from bill 1.
		Assert.Equal("2", this.Input("YearPlanMainID"));
		Assert.EndsWith("-0002", this.Input("YearPlanCode"));
		Assert.Equal("", this.Input("Checker") + this.Input("CheckDate"));
		Assert.Equal("100", this.Grid[0, "PlanQuantity"]);
		// Saving stores bill 2 unapproved and leaves bill 1 approved.
		this.Press("保存");
		Assert.Equal("", this.Stored("2")["Checker"].ToString());
		Assert.Equal("0001", this.Stored("1")["Checker"]);
	}

	[Fact]
	public void BillsSurviveRestart()
	{
		this.SaveNewBill();
		this.oForm.Dispose();
		// A new form starts from the data file the earlier form wrote.
		this.oForm = Start("0001");
		this.Press("末张");
		Assert.Equal("100", this.Grid[0, "PlanQuantity"]);
	}

	private static PP_YearPlan Start(string sUserCode)
	{
		// Sets the operator as Program.Main does, but shows the form modelessly instead of using
		// Application.Run, so the test keeps control. DoEvents lets loading finish.
		StaticVariable.OperationUserCode = sUserCode;
		StaticVariable.OperationUserName = AppServer.UserName(sUserCode);
		PP_YearPlan oNewForm = new PP_YearPlan();
		oNewForm.Show();
		Application.DoEvents();
		return oNewForm;
	}
	private ToolBar ToolBar
	{
		// The toolbar is protected in FrmBill, so reflection reads it.
		get { return (ToolBar)typeof(FrmBill).GetField("toolBarBase", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this.oForm); }
	}
	private ToolBarButton Button(string sText)
	{
		// Single throws when no button, or more than one, has that text.
		return this.ToolBar.Buttons.Cast<ToolBarButton>().Single(b => b.Text == sText);
	}
	/// <summary>Presses an enabled toolbar button as a user does.</summary>
	private void Press(string sText)
	{
		// A disabled button fails the test with a message naming it. Otherwise the protected
		// OnButtonClick raises ButtonClick, as a click would.
		Assert.True(this.Button(sText).Enabled, sText);
		typeof(ToolBar).GetMethod("OnButtonClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(this.ToolBar, new object[] { new ToolBarButtonClickEventArgs(this.Button(sText)) });
	}
	private void Key(Keys oKey)
	{
		// Calls OnKeyDown through reflection; the virtual call reaches the form's most derived
		// override.
		typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(this.oForm, new object[] { new KeyEventArgs(oKey) });
	}
	private string Input(string sName)
	{
		// For a combo box this is the shown text, not the code.
		return this.oForm.FindControl(sName).Text;
	}
	private GridInput Grid
	{
		get { return this.oForm.Controls.OfType<GridInput>().Single(); }
	}
	/// <summary>Types into a grid cell and ends the edit, as a user does.</summary>
	private void Type(int iRow, string sColumn, string sText)
	{
		// Selecting the cell and calling BeginEdit(true) create the editing control; EndEdit
		// commits the text.
		this.Grid.CurrentCell = this.Grid.Rows[iRow].Cells[sColumn];
		this.Grid.BeginEdit(true);
		this.Grid.EditingControl.Text = sText;
		this.Grid.EndEdit();
		// RowChange is posted with BeginInvoke, so DoEvents runs it, along with the form's
		// reaction, before the test reads the grid.
		Application.DoEvents();
	}
	/// <summary>Adds and saves a bill with one detail row; returns its ID.</summary>
	private string SaveNewBill()
	{
		this.Press("新增");
		this.Type(0, "PlanQuantity", "100");
		this.Press("保存");
		// Insert makes the saved bill current, so the shown ID is the new bill's.
		return this.Input("YearPlanMainID");
	}
	private DataRow Stored(string sBillId)
	{
		DataTable oCondition = new DataTable();
		oCondition.Columns.Add("Name");
		oCondition.Columns.Add("Value");
		oCondition.Rows.Add("YearPlanMainID", sBillId);
		DataSet oInput = new DataSet(), oBill;
		oInput.Tables.Add(oCondition);
		// Queries the server directly. The result is null when the bill isn't stored; otherwise it
		// is the header row, which also has CheckerName.
		return AppServer.Execute("PP_YearPlan_QueryOne", oInput, out oBill) ? oBill.Tables[0].Rows[0] : null;
	}
}

// Stand-in for the ERP's application server, which can't be had here: it runs the year plan's
// server operations in process on a DataSet kept in one XML file. The file is named by the
// environment variable PP_YEARPLAN_DATA (default AppServerData.xml beside the program); while it
// does not exist, the seed AppServerSeed.xml is read. Every change is written to the file at once.
using System;
using System.Data;
using System.IO;
using System.Linq;
namespace ZENLEREX.Server
{
	public class AppServer
	{
		private const string MAIN = "YearPlanMain";
		private const string DETAIL = "YearPlanDetail";
		private const string ID = "YearPlanMainID";
		private const string CODE = "YearPlanCode";
		private const string NOT_STORED = "单据不存在或已被删除！";
		private static readonly string[][] Schema = {
			new string[] { "Company", "CompanyID", "CompanyName" },
			new string[] { "User", "UserCode", "UserName" },
			new string[] { "UserRight", "UserCode", "ObjectCode" },
			new string[] { MAIN, ID, CODE, "CompanyID", "BillDate", "KjYear", "Checker", "CheckDate" },
			new string[] { DETAIL, ID, "PlanQuantity", "SQForSelf", "SQForSale" } };

		public static string DataFile
		{
			get { return Environment.GetEnvironmentVariable("PP_YEARPLAN_DATA") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppServerData.xml"); }
		}
		private static DataSet Load()
		{
			DataSet oData = new DataSet("AppServer");
			foreach (string[] sTable in Schema)
			{
				DataTable oTable = oData.Tables.Add(sTable[0]);
				for (int i = 1; i < sTable.Length; i++) oTable.Columns.Add(sTable[i]);
			}
			oData.ReadXml(File.Exists(DataFile) ? DataFile : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppServerSeed.xml"), XmlReadMode.IgnoreSchema);
			return oData;
		}
		/// <summary>
		/// 执行单据操作（按操作名后缀：Insert、Update、Delete、QueryOne、Check、AbandonCheck）。
		/// Insert、Update的输入为单据（表头表、明细表），其余为条件表（Name、Value）；失败时输出Exception表
		/// </summary>
		public static bool Execute(string sOperation, DataSet oInput, out DataSet oOutput)
		{
			DataSet oData = Load();
			DataTable oInputTable = oInput.Tables[0];
			string sAction = sOperation.Substring(sOperation.LastIndexOf('_') + 1);
			DataRow oRow = FindBill(oData, sAction == "Insert" || sAction == "Update" ? oInputTable.Rows[0][ID].ToString() : Condition(oInputTable, ID));
			string sError = null;
			oOutput = null;
			switch (sAction)
			{
				case "Insert":
					if (oRow != null || oData.Tables[MAIN].Rows.Cast<DataRow>().Any(r => r[CODE].ToString() == oInputTable.Rows[0][CODE].ToString()))
						sError = "单据ID或单据号已存在，不能重复保存！";
					else
						Store(oData, oData.Tables[MAIN].Rows.Add(), oInput);
					break;
				case "Update":
					sError = Refusal(oRow, "修改");
					if (sError == null) Store(oData, oRow, oInput);
					break;
				case "Delete":
					sError = Refusal(oRow, "删除");
					if (sError == null)
					{
						RemoveDetail(oData, oRow[ID].ToString());
						oData.Tables[MAIN].Rows.Remove(oRow);
					}
					break;
				case "QueryOne":
					if (oRow == null) return Failure(NOT_STORED, out oOutput);
					oOutput = new DataSet();
					DataTable oMain = oData.Tables[MAIN].Clone();
					oOutput.Tables.Add(oMain);
					oMain.ImportRow(oRow);
					oMain.Columns.Add("CheckerName");
					oMain.Rows[0]["CheckerName"] = UserName(oRow["Checker"].ToString());
					DataTable oDetail = oData.Tables[DETAIL].Clone();
					oOutput.Tables.Add(oDetail);
					foreach (DataRow oDetailRow in oData.Tables[DETAIL].Rows)
						if (oDetailRow[ID].ToString() == oRow[ID].ToString()) oDetail.ImportRow(oDetailRow);
					return true;
				case "Check":
					sError = Refusal(oRow, "重复审核");
					if (sError == null)
					{
						oRow["Checker"] = Condition(oInputTable, "Checker");
						oRow["CheckDate"] = Condition(oInputTable, "CheckDate");
					}
					break;
				case "AbandonCheck":
					if (oRow == null || oRow["Checker"].ToString() == "")
						sError = oRow == null ? NOT_STORED : "单据未审核，不能弃审！";
					else
						oRow["Checker"] = oRow["CheckDate"] = DBNull.Value;
					break;
				default:
					sError = "未知的操作：" + sOperation;
					break;
			}
			if (sError != null) return Failure(sError, out oOutput);
			oData.WriteXml(DataFile);
			return true;
		}
		/// <summary>
		/// 取新单据的ID和单据号：单据号为公司-单据日期年月-流水号
		/// </summary>
		public static bool GetBillIdCode(string sOrgId, string sDate, out string sBillId, out string sBillCode)
		{
			DateTime dtBill;
			sBillId = sBillCode = null;
			if (!DateTime.TryParse(sDate, out dtBill)) return false;
			string sPrefix = sOrgId + "-" + dtBill.ToString("yyyyMM") + "-";
			DataTable oMain = Load().Tables[MAIN];
			sBillId = (oMain.Rows.Cast<DataRow>().Select(r => long.Parse(r[ID].ToString())).DefaultIfEmpty(0).Max() + 1).ToString();
			sBillCode = sPrefix + (oMain.Rows.Cast<DataRow>().Select(r => r[CODE].ToString()).Where(s => s.StartsWith(sPrefix))
				.Select(s => int.Parse(s.Substring(sPrefix.Length))).DefaultIfEmpty(0).Max() + 1).ToString("0000");
			return true;
		}
		/// <summary>
		/// 已保存单据的ID，按ID排序
		/// </summary>
		public static string[] BillIds()
		{
			return Load().Tables[MAIN].Rows.Cast<DataRow>().Select(r => r[ID].ToString()).OrderBy(s => long.Parse(s)).ToArray();
		}
		public static DataTable Table(string sName)
		{
			return Load().Tables[sName];
		}
		public static string UserName(string sUserCode)
		{
			return Load().Tables["User"].Rows.Cast<DataRow>().Where(r => r["UserCode"].ToString() == sUserCode).Select(r => r["UserName"].ToString()).FirstOrDefault();
		}
		public static bool HasRight(string sUserCode, string sObjectCode)
		{
			return Load().Tables["UserRight"].Rows.Cast<DataRow>().Any(r => r["UserCode"].ToString() == sUserCode && r["ObjectCode"].ToString() == sObjectCode);
		}

		private static DataRow FindBill(DataSet oData, string sBillId)
		{
			return oData.Tables[MAIN].Rows.Cast<DataRow>().FirstOrDefault(r => r[ID].ToString() == sBillId);
		}
		private static string Condition(DataTable oCondition, string sName)
		{
			return oCondition.Rows.Cast<DataRow>().Where(r => r["Name"].ToString() == sName).Select(r => r["Value"].ToString()).FirstOrDefault();
		}
		private static string Refusal(DataRow oRow, string sAction)
		{
			if (oRow == null) return NOT_STORED;
			return oRow["Checker"].ToString() != "" ? "单据已审核，不能" + sAction + "！" : null;
		}
		private static void RemoveDetail(DataSet oData, string sBillId)
		{
			foreach (DataRow oDetail in oData.Tables[DETAIL].Select())
				if (oDetail[ID].ToString() == sBillId) oData.Tables[DETAIL].Rows.Remove(oDetail);
		}
		/// <summary>
		/// 写入表头和明细；不带审核信息
		/// </summary>
		private static void Store(DataSet oData, DataRow oRow, DataSet oBill)
		{
			string sBillId = oBill.Tables[0].Rows[0][ID].ToString();
			RemoveDetail(oData, sBillId);
			Copy(oBill.Tables[0].Rows[0], oRow);
			oRow["Checker"] = oRow["CheckDate"] = DBNull.Value;
			foreach (DataRow oDetail in oBill.Tables[1].Rows)
			{
				DataRow oNew = oData.Tables[DETAIL].Rows.Add();
				Copy(oDetail, oNew);
				oNew[ID] = sBillId;
			}
		}
		private static void Copy(DataRow oFrom, DataRow oTo)
		{
			foreach (DataColumn oColumn in oTo.Table.Columns)
				if (oFrom.Table.Columns.Contains(oColumn.ColumnName)) oTo[oColumn] = oFrom[oColumn.ColumnName];
		}
		private static bool Failure(string sMessage, out DataSet oOutput)
		{
			oOutput = new DataSet();
			oOutput.Tables.Add("Exception").Columns.Add("Message");
			oOutput.Tables[0].Rows.Add(sMessage);
			return false;
		}
	}
}

// Stand-in for the commercial C1.Win.C1FlexGrid grid, which no package registry here serves:
// a WinForms DataGridView with only the member the program uses, the [row, column name] indexer.
// Its cells hold text: a value set through the indexer is stored as its text.
using System;
using System.Windows.Forms;
namespace C1.Win.C1FlexGrid
{
	public class C1FlexGrid : DataGridView
	{
		/// <summary>
		/// 单元格的值；空单元格读作null，写入null清空单元格
		/// </summary>
		public object this[int iRow, string sColName]
		{
			get
			{
				object oValue = this.Rows[iRow].Cells[sColName].Value;
				return oValue == null || oValue == DBNull.Value || oValue.ToString() == "" ? null : oValue;
			}
			set { this.Rows[iRow].Cells[sColName].Value = value == null ? null : value.ToString(); }
		}
	}
}

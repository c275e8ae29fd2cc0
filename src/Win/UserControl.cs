using System;
using System.Data;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
namespace ZENLEREX.Win.UserControl
{
	/// <summary>
	/// 下拉框输入：SelectedValue为所选项的编码（第一列），显示第二列
	/// </summary>
	public class InputComboBox : ComboBox
	{
		public InputComboBox(DataTable oItems)
		{
			this.DropDownStyle = ComboBoxStyle.DropDownList;
			// Its own binding context fills the list at once, so a company is selected before the form is shown.
			this.BindingContext = new BindingContext();
			this.DataSource = oItems;
			this.ValueMember = oItems.Columns[0].ColumnName;
			this.DisplayMember = oItems.Columns[1].ColumnName;
		}
	}
	/// <summary>
	/// 单据明细表格：用户结束单元格编辑时引发RowChange
	/// </summary>
	public class GridInput : C1FlexGrid
	{
		public delegate void RowChangeEventHandler(object sender, RowChangeEventArgs e);
		public class RowChangeEventArgs : EventArgs
		{
			public RowChangeEventArgs(int iRow, string sColumnName)
			{
				this.Row = iRow;
				this.ColumnName = sColumnName;
			}
			public int Row { get; private set; }
			public string ColumnName { get; private set; }
		}
		public event RowChangeEventHandler RowChange;
		/// <summary>
		/// RowChange is raised once the edit is stored: the grid stores the first value typed into
		/// its new row only after CellEndEdit.
		/// </summary>
		protected override void OnCellEndEdit(DataGridViewCellEventArgs e)
		{
			base.OnCellEndEdit(e);
			this.BeginInvoke(new MethodInvoker(delegate
			{
				if (this.RowChange != null)
					this.RowChange(this, new RowChangeEventArgs(e.RowIndex, this.Columns[e.ColumnIndex].Name));
			}));
		}
	}
}

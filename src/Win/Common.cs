/*
 * Shared client pieces: a MessageBox wrapper, process-wide values for the operator and the message
 * caption, and a right check. Security looks up StaticVariable.OperationUserCode through
 * AppServer, so the operator has to be set before the first check. A refusal names the missing
 * object code.
 */
using System;
using System.Windows.Forms;
using ZENLEREX.Server;
namespace ZENLEREX.Win.Common
{
	/// <summary>
	/// 系统消息框
	/// </summary>
	public class MessageWindow
	{
		public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			return MessageBox.Show(text, caption, buttons, icon);
		}
	}
	/// <summary>
	/// 全局变量：操作员由启动程序设置
	/// </summary>
	public class StaticVariable
	{
		public static string MessageBoxTitle = "系统提示";
		public static string OperationUserCode = "";
		public static string OperationUserName = "";
		/// <summary>
		/// 当前时间
		/// </summary>
		public static DateTime NewDateTime
		{
			// Read anew on every get, so two reads can differ.
			get { return DateTime.Now; }
		}
	}
	/// <summary>
	/// 公共函数
	/// </summary>
	public class CommonFunction
	{
		/// <summary>
		/// 操作员拥有该权限时返回true，否则提示并返回false
		/// </summary>
		public static bool Security(string sObjectCode)
		{
			if (AppServer.HasRight(StaticVariable.OperationUserCode, sObjectCode)) return true;
			MessageWindow.Show("您没有[" + sObjectCode + "]的操作权限！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			return false;
		}
	}
}

/*
 * Sets the operator from the first argument, or 0001 when there is none, looks up the operator's
 * name through AppServer, then runs the year-plan form as the main window.
 */
using System;
using System.Windows.Forms;
using ZENLEREX.Server;
using ZENLEREX.Win.Common;
namespace ZENLEREX.Client.PP
{
	/// <summary>
	/// 启动：操作员取第一个命令行参数（代替登录），缺省为拥有全部权限的0001
	/// </summary>
	public class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			StaticVariable.OperationUserCode = args.Length > 0 ? args[0] : "0001";
			StaticVariable.OperationUserName = AppServer.UserName(StaticVariable.OperationUserCode);
			Application.Run(new PP_YearPlan());
		}
	}
}

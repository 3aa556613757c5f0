/*
 * Runs a background loop, started once, that every ten minutes deletes the photo files of visitors
 * returned by DALEmployee.GetEndDateVisitor and then updates each one's record by EmpID.
 */
using AcsSystem;
using System;
using System.Data;
using Newtonsoft.Json;
using WebServer.ExternalData;
using WebServer.ExternalData.Model;
using WebServer.GlobalData2;
using System.Threading.Tasks;
using System.Threading;

namespace WebServer.BaseTask
{
    public class ScheduledClearVisitorTask
    {
		private static bool IsRun;

		public static void StartTask()
		{
			if (!IsRun)
			{
				IsRun = true;
				Task.Factory.StartNew(TaskRun);
			}

		}


		private static void TaskRun()
		{
			while (true)
			{
				try
				{
					DeleteInvalidVisitorPhoto();
				}
				catch (Exception)
				{

				}
				// The wait follows every round, including one that threw.
				Thread.Sleep(600000);
			}
		}


		/// <summary>
		/// 清理失效访客照片
		/// </summary>
		private static void DeleteInvalidVisitorPhoto()
		{
			DataTable dataTable = DALEmployee.GetEndDateVisitor();
			if (dataTable == null || dataTable.Rows.Count == 0)
			{
				return;
			}
			EmpPhoto empPhoto = new EmpPhoto();
			foreach (DataRow dr in dataTable.Rows)
			{
				// Each row's file is deleted before its record is updated; an exception ends the
				// round, and the remaining rows wait for the next one.
				empPhoto.DeletePhotoNamePhotoFile(dr["PhotoName"].ToString());
				DALEmployee.CardEndDateVisitorPhotoName(dr["EmpID"].ToString());
			}
		}

	}
}

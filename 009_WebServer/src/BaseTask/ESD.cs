/*
 * Writes daily ESD test reports as spreadsheet-readable HTML files into a configured folder. Start
 * reads the ESD configuration and starts one polling thread, which checks the clock every 50
 * seconds and calls DownloadESDReport when the minute matches the configured time; Start also
 * starts the ESD email task. DownloadESDReport fetches the detail and not-tested results from
 * PAntistatic and passes each, with a column list, to ExportExcel. ExportExcel converts the
 * DataTable to a list of Hashtables and hands it to ExportTable, whose HTML is written out as a
 * .xls file.
 */
using AcsSystem;
using System;
using System.Linq;
using System.Text;
using System.Collections;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using WebServer.ExternalData;
using System.Threading;
using WebServer.ExternalData.Model;
using WebServer.ESD;

namespace WebServer.BaseTask
{
	public class ESDTask
	{
		/// <summary>
		/// 启动静电手环、脚镣管理任务
		/// </summary>
		public static void Start()
		{
			// path is refreshed on every call, even when the download task is already running or
			// is disabled.
			path = AcsSystem.GlobalAPConfig.IsESD.DataModel.DownloadPath;
			if (AcsSystem.GlobalAPConfig.IsESD.DataModel.IsESD == 1 && AcsSystem.GlobalAPConfig.IsESD.DataModel.IsDownload == 1 && AcsSystem.GlobalAPConfig.IsESD.DataModel.DownloadPath != "")
			{
				if (!isStart)
				{
					isStart = true;
					DateTime d = DateTime.Now;
					// Combining today's date with DownloadTime and re-formatting the result
					// normalises it, so a configured "8:05" becomes "08:05" and matches the clock
					// string; an unparsable time throws out of Start.
					d = DateTime.Parse(d.ToString(AcsTime.TimeShortFormat) + " " + AcsSystem.GlobalAPConfig.IsESD.DataModel.DownloadTime);
					time = d.ToString("HH:mm");
					ThreadPool.QueueUserWorkItem(task);
				}
			}
			if (AcsSystem.GlobalAPConfig.IsESD.DataModel.IsESD == 1 && AcsSystem.GlobalAPConfig.IsESD.DataModel.DownloadPath != "")
			{
				// This call is not guarded by isStart, so every Start call with ESD enabled and a
				// path set reaches it.
				ESDEmailTaskHandle.SatrtTask();
			}
		}

		/// <summary>
		/// 静电手环、脚镣等线程，用于下载任务
		/// </summary>
		/// <param name="o"></param>
		private static void task(object o)
		{
			while (isStart)
			{
				try
				{
					string now = DateTime.Now.ToString("HH:mm");
					if (now == time)
					{
						DownloadESDReport();
					}
				}
				catch (Exception ex)
				{
					WebServerLog.SetLog(ex.ToString());
				}
				// A 50-second wait is shorter than a minute, so every HH:mm value is seen at least
				// once.
				Thread.Sleep(50 * 1000);
			}
		}

		/// <summary>
		/// 下载明细及应测未测
		/// </summary>
		private static void DownloadESDReport()
		{
			try
			{
				// An empty Hashtable is passed as the filter to both report queries.
				Hashtable h = new Hashtable();


				Hashtable retValue = pAntistatic.GetESDDetailed(h);
				// File names carry the date as yyyyMMdd, so a second export on the same day
				// replaces the earlier file.
				string excelName = "明细" + DateTime.Now.ToString("yyyyMMdd");
				// Each column entry holds the header shown in the file, the field read from each
				// row, and a value used by typed columns.
				string columnJson = "[{\"header\":\"时间\",\"field\":\"EventTime\",\"value\":\"\"},{\"header\":\"位置\",\"field\":\"DoorName\",\"value\":\"\"},{\"header\":\"设备\",\"field\":\"ControlName\",\"value\":\"\"},{\"header\":\"事件\",\"field\":\"Event\",\"value\":\"\"},{\"header\":\"工号\",\"field\":\"EmployeeCode\",\"value\":\"\"},{\"header\":\"姓名\",\"field\":\"EmployeeName\",\"value\":\"\"},{\"header\":\"性别\",\"field\":\"Sex\",\"value\":\"\"},{\"header\":\"卡号\",\"field\":\"CardNo\",\"value\":\"\"},{\"header\":\"权限\",\"field\":\"AccessName\",\"value\":\"\"},{\"header\":\"部门\",\"field\":\"DeptName\",\"value\":\"\"},{\"header\":\"职务\",\"field\":\"JobName\",\"value\":\"\"},{\"header\":\"手腕值(M)\",\"field\":\"Hand\",\"value\":\"\"},{\"header\":\"D手腕值(M)\",\"field\":\"DHand\",\"value\":\"\"},{\"header\":\"左鞋值(M)\",\"field\":\"LeftShoes\",\"value\":\"\"},{\"header\":\"右鞋值(M)\",\"field\":\"RightShoes\",\"value\":\"\"},{\"header\":\"ESD模式\",\"field\":\"TestRange\",\"value\":\"\"},{\"header\":\"测试结果\",\"field\":\"TestResult\",\"value\":\"\"}]";
				ArrayList _columns = APExternal.ToArrayList(columnJson);

				ExportExcel(retValue, _columns, excelName);


				retValue = pAntistatic.GetESDNoTestNumber(h);
				 excelName = "应测未测" + DateTime.Now.ToString("yyyyMMdd");
				string clounLis = "[{\"header\":\"权限\",\"field\":\"AccessName\",\"value\":\"\"},{\"header\":\"部门\",\"field\":\"DeptName\",\"value\":\"\"},{\"header\":\"职务\",\"field\":\"JobName\",\"value\":\"\"},{\"header\":\"ESD模式\",\"field\":\"ESDName\",\"value\":\"\"},{\"header\":\"工号\",\"field\":\"EmployeeCode\",\"value\":\"\"},{\"header\":\"姓名\",\"field\":\"EmployeeName\",\"value\":\"\"},{\"header\":\"性别\",\"field\":\"Sex\",\"value\":\"\"},{\"header\":\"卡号\",\"field\":\"CardNo\",\"value\":\"\"}]";

				ArrayList _clounLis = APExternal.ToArrayList(clounLis);
				ExportExcel(retValue, _clounLis, excelName);

			}
			catch (Exception ex)
			{
				WebServerLog.SetLog(ex.ToString());
			}

		}


		/// <summary>
		/// 根据Hashtable 信息生成 excel
		/// </summary>
		/// <param name="hs"></param>
		/// <param name="Columns"></param>
		/// <param name="excelName"></param>
		public static void ExportExcel(Hashtable hs, ArrayList Columns, string excelName)
		{
			try
			{
				// Only a DataTable stored under the key "data" is exported; anything else, or a
				// missing key, writes nothing.
				DataTable dt = hs["data"] as DataTable;
				if (dt != null)
				{
					// The Sex column becomes a boolean column whose value holds two labels, the
					// first shown for true and the second for false.
					foreach (Hashtable _h in Columns)
					{
						if (_h["field"].ToString() == "Sex")
						{
							_h["dataType"] = "boolean";
							_h["value"] = "女,男";
						}
					}

					// The DataTable is round-tripped through JSON to get rows as Hashtables keyed
					// by column name; an empty JSON string becomes an empty list, which still
					// yields a header-only file.
					string json = APExternal.Encode(dt);
					ArrayList data = APExternal.Decode(json) as ArrayList;
					if (json == "")
					{
						data = new ArrayList();
					}
					if (data != null)
					{
						ExportExcel(Columns, data, excelName);
					}
				}
			}
			catch (Exception ex)
			{
				WebServerLog.SetLog(ex.ToString());
			}
		}

		/// <summary>
		/// 根据表名 字段信息  数据信息 生成 excel
		/// </summary>
		/// <param name="columns"></param>
		/// <param name="data"></param>
		/// <param name="ExcelName"></param>
		private static void ExportExcel(ArrayList columns, ArrayList data, string ExcelName)
		{
			string head = ExportTable(data, columns);
			if (head != null)
			{
				string LormerixExcelName = ExcelName + ".xls";
				// The file goes directly under path with a .xls extension although its content is
				// HTML; File.Create replaces any existing file.
				string ExcelNameDir = string.Format("{0}{1}", path, "\\" + LormerixExcelName);
				using (FileStream fs = File.Create(ExcelNameDir))
				{

					StreamWriter sw = new StreamWriter(fs);  //转化为流，爱写入流写就写入流，写入前清空也有对应函数，最后需要关闭流
					sw.Write(head);
					sw.Flush();
					sw.Close();
				}
			}

		}

		/// <summary>
		/// 根据data及columns信息创建文件
		/// </summary>
		/// <param name="data"></param>
		/// <param name="columns"></param>
		/// <returns></returns>
		private static string ExportTable(ArrayList data, ArrayList columns)
		{
			// Null input returns null, so the caller writes no file.
			if (columns == null || data == null)
			{
				return null;
			}

			StringBuilder sb = new StringBuilder();
			int rowIndex = 0;


			// The UTF-8 meta tag lets the spreadsheet application read the non-ASCII headers
			// correctly.
			sb.AppendLine("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\">");
			sb.AppendLine("<table cellspacing=\"0\" cellpadding=\"5\" rules=\"all\" border=\"1\">");

			sb.AppendLine("<tr style=\"font-weight: bold; white-space: nowrap;\">");

			foreach (Hashtable column in columns)
			{
				sb.AppendLine("<td>" + column["header"] + "</td>");
			}
			sb.AppendLine("</tr>");

			foreach (Hashtable id in data)
			{
				sb.Append("<tr>");
				foreach (Hashtable column in columns)
				{
					// The header row lists every column, but in data rows a column without a field
					// gets no cell.
					if (column["field"] == null) continue;
					object v = id[column["field"]];

					if (column["dataType"] != null)
					{
						switch (column["dataType"].ToString().ToLower())
						{
							case "text":
								// The '@' number format keeps the cell as text, so values such as
								// card numbers keep their leading zeros.
								sb.AppendLine("<td style=\"mso-number-format:'@';\">" + APExternal.ToString(v) + "</td>");
								break;
							case "boolean":
								string v2 = APExternal.ToString(v);
								if (column["value"] != null)
								{
									string[] strs = Regex.Split(column["value"].ToString(), ",", RegexOptions.IgnoreCase);
									// Example for Sex with the labels "女,男": "True" in any letter
									// case shows the first label, any other non-empty text shows
									// the second, and empty stays empty.
									if (v2 != "")
									{
										if (v2.ToLower() == "true")
										{
											v2 = strs[0];
										}
										else
										{
											v2 = strs[1];
										}
									}
									sb.AppendLine("<td>" + v2 + "</td>");
								}
								else
								{
									sb.AppendLine("<td>" + v2 + "</td>");
								}
								break;
							case "int":
								sb.AppendLine("<td>" + APExternal.ToString(v) + "</td>");
								break;
							default:
								// An unrecognised dataType, like a missing one, concatenates the
								// value as it is, so null prints as an empty cell.
								sb.AppendLine("<td>" + v + "</td>");
								break;
						}
					}
					else
						sb.AppendLine("<td>" + v + "</td>");
				}
				sb.AppendLine("</tr>");

				rowIndex++;
			}
			sb.AppendLine("</table>");

			return sb.ToString();
		}



		/// <summary>
		/// isStart keeps the download loop alive and stops Start from queueing a second one; time
		/// is the HH:mm trigger, and path the output folder.
		/// </summary>
		private static bool isStart = false;
		private static string time = "";
		private static string path = "";
		private static PAntistatic pAntistatic = new PAntistatic();
	}



}

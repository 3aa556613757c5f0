/*
 * Opens and closes an external switching device through JSON-RPC over HTTP, and can defer an open
 * until an employee count drops to zero. A static constructor reads an optional JSON config for
 * the endpoint and a minimum close-to-open interval, then starts the TaskOut loop. SetOutEmp
 * stores a pending payload and a five-second countdown. TaskOut counts it down each second; when
 * it expires and DALEmployee.GeteMPInCount returns 0, it sends the payload through Verification as
 * an open, retrying every five seconds while that fails. Verification refuses opens that come too
 * soon after the last successful close.
 */
using AcsSystem;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using WebServer.ExternalData;

namespace WebServer.BaseTask.CustomizedTask
{
	/// <summary>
	/// 定制开关设备专用
	/// </summary>
	public static class BaseCustomizedAcsVerification3
	{
		#region 模型
		private class MResult
		{
			public int Code { get; set; }

			public string Message { get; set; }
		}

		private class MReceive
		{
			public string id { get; set; }

			public string jsonrpc { get; set; }

			public MResult result { get; set; }
		}
		#endregion

		private static string apiUrl = "http://127.0.0.1:8611/jsonrpc";
		private static HttpHandle httpHandle = new HttpHandle(null);
		private static BaseHandleLog Log = new BaseHandleLog("BaseCustomizedAcsVerification3", 10);

		/// <summary>
		/// Static field initializers, including those written after this constructor, run before
		/// its body, so the values read here are not overwritten afterwards.
		/// </summary>
		static BaseCustomizedAcsVerification3()
		{
			try
			{
				string iniPath = AppDomain.CurrentDomain.BaseDirectory + "INI\\BaseCustomizedAcsVerification3.txt";
				if (File.Exists(iniPath))
				{
					// Although the file has a .txt name, its content is parsed as JSON; apiUrl
					// keeps its default when absent, and the interval falls back to 5.
					string mainText = File.ReadAllText(iniPath);
					Hashtable cfg = APJson.JsonToModel<Hashtable>(mainText);
					apiUrl = APExternal.ToString(cfg["apiUrl"], apiUrl);
					OpenTaskInterval = APExternal.ToInt(cfg["OpenTaskInterval"], 5);
				}

				//开启任务
				Task.Factory.StartNew(TaskOut);
			}
			catch (Exception ex)
			{
				Log.SetLog(ex.ToString(), true, false);
			}
		}
		private static DateTime CloseTime = DateTime.Now;
		private static int OpenTaskInterval = 5;

		private static Hashtable OutEmp = null;

		private static int taskCount = 0;
		private static void TaskOut()
		{
			while (true)
			{
				try
				{
					if (taskCount > 0)
					{
						taskCount--;
						// If the countdown expires while employees are still counted, taskCount
						// stays at 0 and the pending payload waits for the next SetOutEmp.
						if (taskCount <= 0)
						{
							if (OutEmp != null)
							{
								int empCount = DALEmployee.GeteMPInCount();
								if (empCount == 0)
								{
									// A failed open resets the countdown to 5, so it is retried
									// about five seconds later.
									if (Verification(1, OutEmp))
									{
										OutEmp = null;
									}
									else
										taskCount = 5;
								}
							}
						}
					}
				}
				catch
				{

				}
				System.Threading.Thread.Sleep(1000);
			}
		}

		public static void SetOutEmp(Hashtable _data)
		{
			OutEmp = _data;
			// Replaces any pending payload and restarts the five-second wait.
			taskCount = 5;
		}

		public static bool Verification(int oType, Hashtable data)
		{
			try
			{
				if (oType == 1)
				{
					// Example with an interval of 5: a close that succeeded 3 seconds ago blocks
					// this open; one that succeeded 5 or more seconds ago allows it.
					if ((DateTime.Now - CloseTime).TotalSeconds < OpenTaskInterval)
					{
						Log.SetLog(string.Format("本次开启设备的请求距离上次关闭设备的间隔小于{0}秒,不允许开启设备:{1}", OpenTaskInterval, APJson.ModelToJson(data)), true, false);
						return false;
					}
				}
				// Any type other than 1 is sent as a close, but only type 2 updates CloseTime.
				string _method = oType == 1 ? "OpenDevice" : "CloseDevice";

				Hashtable data1 = new Hashtable();
				data1["id"] = _method;
				data1["jsonrpc"] = "2.0";
				data1["method"] = _method;
				List<Hashtable> param = new List<Hashtable>();
				param.Add(data);
				// Follows JSON-RPC 2.0, with the method name as id and the caller's Hashtable as
				// the single positional parameter.
				data1["params"] = param;

				string sendJson = APJson.ModelToJson(data1);
				string receiveJson = httpHandle.HttpJsonQuest(apiUrl, sendJson, "POST");
				Log.SetLog( "Send:" + sendJson + ",Receive:" + receiveJson, true, false);

				MReceive mRc = APJson.JsonToModel<MReceive>(receiveJson);
				if (mRc == null)
				{
					Log.SetLog("反序列化MReceive==null", true, false);
					return false;
				}
				// Code 0 means success; a reply without a result object throws here and is logged
				// by the catch, which returns false.
				if (mRc.result.Code == 0)
				{
					if (oType == 2)
						CloseTime = DateTime.Now;
					return true;
				}
				return false;
			}
			catch (Exception ex)
			{
				Log.SetLog(ex.ToString(), true, false);
			}
			return false;
		}

	}
}

/*
 * Carries one controller's state: serial, name, online, fire and alarm flags as integers, their
 * date strings, an update flag and its doors; the constructor zeroes the flags and empties the
 * strings and list, leaving only Serial and ControlName null.
 */
using System.Collections.Generic;
using WebServer.ExternalData.Model;

namespace WebServer.BaseTask.Model
{
	/// <summary>
	/// 控制器状态数据
	/// </summary>
	public class MControlStateData
	{
		public MControlStateData()
		{
			DoorData = new List<DoorData>();
			Fire = 0;
			Alarm = 0;
			Online = 0;
			FireDate = "";
			AlarmDate = "";
			IsUpdate = 0;
		}

		public string Serial { get; set; }

		public string ControlName { get; set; }

		public int Online { get; set; }

		public int Fire { get; set; }

		public int Alarm { get; set; }

		public string FireDate { get; set; }

		public string AlarmDate { get; set; }

		public int IsUpdate { get; set; }

		public List<DoorData> DoorData { get; set; }
	}
}

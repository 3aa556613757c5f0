/*
 * Builds a per-day attendance table for a date range by creating one row per day and then filling
 * it in several passes. The passes copy schedule segments, policy settings, IsJR marks, leave and
 * KQcc intervals onto the days, reduce clock events to anchor times for each segment, and turn
 * them into minutes of work, lateness, early leaving, absence, overtime, leave and KQcc.
 * KQHandleShow runs GetSchedulingModel, Compose, AnchorHandle and then KQCount in that order,
 * because each pass reads columns the earlier passes write. The input DataSet is read by table
 * index, and every helper is static, so the only shared state is the columns of the day rows.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Text;

namespace WebServer {
	/// <summary>
	/// KQHandleShow is the entry point. Every other member is a static helper that reads and writes
	/// columns of the day rows built by CreateDataTableModel.
	/// </summary>
	public class KQHandle {
		private Mediator mediator;
		public KQHandle(Mediator mediator) {
			this.mediator = mediator;
		}
		/// <summary>
		/// Returns one row per day from STime to ETime. When data is null or its table 0 has no
		/// rows, the rows keep only the date, weekday and zeroed counters. Any exception is logged
		/// and the table is returned as filled so far, so a failure mid-way yields rows with only
		/// part of the columns set.
		/// </summary>
		public DataTable KQHandleShow(DataSet data, DateTime STime, DateTime ETime)
        {
			DataTable dt = new DataTable();
			try {
				// The day table is assigned before the data checks, so the caller gets the date
				// rows even when the later passes are skipped or throw.
				dt = GetSchedulingModel(STime, ETime);
				if (data != null && data.Tables[0].Rows.Count > 0) {
					Compose(data, dt, STime);
					// Must follow Compose, because anchor search reads Time1..Time3, TimeX and the
					// before/After window columns that Compose copies in.
					AnchorHandle(data.Tables[4], dt);
					// Must follow AnchorHandle, because the counting reads the Anchor columns.
					// LoadKQOption reads only row 0 of table 3; an empty table throws here, the
					// exception lands in the catch below, and no counting is done.
					KQCount(dt, LoadKQOption(data.Tables[3]));
				}
			} catch (Exception ex) {
                WebSocketLog.SetLog("考勤计算异常:" + ex.Message + " 对象：" + ex.Source);
            }
			return dt;
		}

        /// <summary>
        /// 拼装考勤数据
        /// </summary>
        /// <param name="data"></param>
        /// <param name="newData"></param>
        /// <param name="STime"></param>
        private static void Compose(DataSet data, DataTable newData, DateTime STime) {
			// The tables are used by position: 0 schedules, 1 segment rows, 2 policies, 5 IsJR
			// intervals, 6 leave intervals, 7 KQcc intervals. Tables 3 and 4 are read by
			// KQHandleShow.
			DataTable dataSTD = data.Tables[0];
			DataTable dataSTF = data.Tables[1];
			DataTable dataFocus = data.Tables[2];
			DataTable dataJR = data.Tables[5];
			DataTable dataQJ = data.Tables[6];
			DataTable dataKQcc = data.Tables[7];
			// Each schedule row covers BeginDate..EndDate and spreads its segment rows over the
			// days in a repeating cycle.
			foreach (DataRow drSTD in dataSTD.Rows) {
				DateTime BeginDate = DateTime.Parse(drSTD["BeginDate"].ToString());
				DateTime EndDate = DateTime.Parse(drSTD["EndDate"].ToString());
				string TimeStandID = drSTD["TimeStandID"].ToString();
				string KQSystemID = drSTD["KQSystemID"].ToString();
				// The segment rows of this schedule, ordered by Item. Their count is the cycle
				// length.
				ArrayList alSTF = GetDataRowAll(dataSTF, TimeStandID);
				// The position returned by GetIndexFirst2 is decremented before it is used as a
				// zero-based index into alSTF. It is computed against STime because the counter
				// below advances on every day row from the first one, not from BeginDate.
				int indexSTF = DBUtil.GetIndexFirst2(BeginDate, int.Parse(drSTD["IndexFirst"].ToString()), STime, alSTF.Count);
				indexSTF--;
				string source = DBUtil.GetSource(drSTD["KQObject"].ToString());
				// Day rows are in ascending date order because GetSchedulingModel adds them one
				// day at a time. That order is what lets each loop here stop at the first row past
				// EndDate.
				foreach (DataRow drEvent in newData.Rows) {
					// Later rows are later dates, so nothing after this one can fall inside the
					// schedule.
					if (DateTime.Parse(drEvent["UserDateTime"].ToString()) > EndDate) break;
					if (DateTime.Parse(drEvent["UserDateTime"].ToString()) >= BeginDate) {
						// A disabled segment gets "", which later splits into a single element, so
						// QueryInterval, TimeType and GetAnchor skip that segment.
						drEvent["Time1"] = bool.Parse(((DataRow)alSTF[indexSTF])["Enable1"].ToString()) ? ((DataRow)alSTF[indexSTF])["Time1"] : "";
						drEvent["Time2"] = bool.Parse(((DataRow)alSTF[indexSTF])["Enable2"].ToString()) ? ((DataRow)alSTF[indexSTF])["Time2"] : "";
						drEvent["Time3"] = bool.Parse(((DataRow)alSTF[indexSTF])["Enable3"].ToString()) ? ((DataRow)alSTF[indexSTF])["Time3"] : "";
						// TimeX always keeps the Time1 value, even when Enable1 is false.
						// GetAnchor, TimeType and the non-working-day branch of GoToWork fall back
						// to it.
						drEvent["TimeX"] = ((DataRow)alSTF[indexSTF])["Time1"];
						drEvent["RestSource"] = source + " " + drSTD["TimeStandName"].ToString() + "-" + ((DataRow)alSTF[indexSTF])["FieldName"].ToString();
						// Default Source and Strategy values, which the policy pass below
						// overwrites for days a policy row covers.
						drEvent["Source"] = Language.Current.Company;
						drEvent["Strategy"] = Language.Current.CompanyStrategy;
						drEvent["TimeFieldID"] = ((DataRow)alSTF[indexSTF])["TimeFieldID"];
						drEvent["KQSystemID"] = KQSystemID;
						drEvent["IsJB1"] = ((DataRow)alSTF[indexSTF])["JB1"];
						drEvent["IsJB2"] = ((DataRow)alSTF[indexSTF])["JB2"];
						drEvent["IsJB3"] = ((DataRow)alSTF[indexSTF])["JB3"];
						drEvent["Ev1"] = ((DataRow)alSTF[indexSTF])["Ev1"];
						drEvent["Ev2"] = ((DataRow)alSTF[indexSTF])["Ev2"];
						drEvent["Ev3"] = ((DataRow)alSTF[indexSTF])["Ev3"];
						drEvent["Only2"] = ((DataRow)alSTF[indexSTF])["Only2"];
						drEvent["before1"] = ((DataRow)alSTF[indexSTF])["before1"];
						drEvent["before2"] = ((DataRow)alSTF[indexSTF])["before2"];
						drEvent["before3"] = ((DataRow)alSTF[indexSTF])["before3"];
						drEvent["After1"] = ((DataRow)alSTF[indexSTF])["After1"];
						drEvent["After2"] = ((DataRow)alSTF[indexSTF])["After2"];
						drEvent["After3"] = ((DataRow)alSTF[indexSTF])["After3"];
						drEvent["IsnotWorkDay"] = ((DataRow)alSTF[indexSTF])["IsnotWorkDay"];
						drEvent["AsField1"] = ((DataRow)alSTF[indexSTF])["AsField1"];
						drEvent["ASJBDay"] = ((DataRow)alSTF[indexSTF])["ASJBDay"];
					}
					// The counter wraps to 0 at the end of the cycle. For example, with 3 segments
					// and a start index of 1, the days get segments 1, 2, 0, 1, 2, 0 and so on.
					indexSTF++;
					if (!(indexSTF < alSTF.Count)) indexSTF = 0;
				}
			}
			// Policy rows copy grace minutes, absence thresholds and flag columns onto their days.
			// When policy ranges overlap, the later row overwrites the earlier one.
			foreach (DataRow drEvent in dataFocus.Rows) {
				DateTime BeginDate = DateTime.Parse(drEvent["BeginDate"].ToString());
				DateTime EndDate = DateTime.Parse(drEvent["EndDate"].ToString());
				string source = DBUtil.GetSource(drEvent["KQObject"].ToString());
				string strategy = drEvent["PoName"].ToString();
				foreach (DataRow drNew in newData.Rows) {
					if (DateTime.Parse(drNew["UserDateTime"].ToString()) > EndDate) break;
					if (DateTime.Parse(drNew["UserDateTime"].ToString()) >= BeginDate) {
						drNew["Source"] = source;
						drNew["Strategy"] = strategy;
						drNew["CD_MM"] = drEvent["CD_MM"];
						drNew["JBCD_MM"] = drEvent["JBCD_MM"];
						drNew["JRCD_MM"] = drEvent["JRCD_MM"];
						drNew["EvCanCD"] = drEvent["EvCanCD"];
						drNew["CDAsKG_MM"] = drEvent["CDAsKG_MM"];
						drNew["ZT_MM"] = drEvent["ZT_MM"];
						drNew["JBZT_MM"] = drEvent["JBZT_MM"];
						drNew["JRZT_MM"] = drEvent["JRZT_MM"];
						drNew["EvCanZT"] = drEvent["EvCanZT"];
						drNew["ZTAsKG_MM"] = drEvent["ZTAsKG_MM"];
						drNew["CanKG"] = drEvent["CanKG"];
						drNew["JBCanKG"] = drEvent["JBCanKG"];
						drNew["JRCanKG"] = drEvent["JRCanKG"];
						drNew["NotFullAsKG"] = drEvent["NotFullAsKG"];
						drNew["EVCanKG"] = drEvent["EVCanKG"];
						drNew["BeforeAsJB"] = drEvent["BeforeAsJB"];
						drNew["AfterAsJB"] = drEvent["AfterAsJB"];
						drNew["NotWTAsJB"] = drEvent["NotWTAsJB"];
						drNew["EvAsJB"] = drEvent["EvAsJB"];
						drNew["HldAsJB"] = drEvent["HldAsJB"];
						drNew["HldAsWorkDay"] = drEvent["HldAsWorkDay"];
						// PoID is an Int32 column, so KQPoID must convert to an integer or the
						// assignment throws.
						drNew["PoID"] = drEvent["KQPoID"];
					}
				}
			};
			// Marks IsJR for every day whose midnight lies within FrmTime..ToTime. A FrmTime with
			// a time of day after midnight leaves that start day unmarked.
			foreach (DataRow drJR in dataJR.Rows) {
				DateTime FrmTime = DateTime.Parse(drJR["FrmTime"].ToString());
				DateTime ToTime = DateTime.Parse(drJR["ToTime"].ToString());
				foreach (DataRow drNew in newData.Rows) {
					if (DateTime.Parse(drNew["UserDateTime"].ToString()) > ToTime) break;
					if (DateTime.Parse(drNew["UserDateTime"].ToString()) >= FrmTime) {
						drNew["IsJR"] = true;
					}
				}
			};
			foreach (DataRow drQJ in dataQJ.Rows) {
				DateTime FrmTime = DateTime.Parse(drQJ["FrmTime"].ToString());
				DateTime ToTime = DateTime.Parse(drQJ["ToTime"].ToString());
				foreach (DataRow drNew in newData.Rows) {
					if (DateTime.Parse(drNew["UserDateTime"].ToString()) > ToTime) break;
					// The extra string test also matches the start day when FrmTime has a time of
					// day. For example, FrmTime at 14:00 fails the >= test against that day's
					// midnight, but the short-date strings are equal. UserDateTime was written
					// with the same TimeShortFormat. Each day keeps only the last leave row that
					// matches it.
					if (DateTime.Parse(drNew["UserDateTime"].ToString()) >= FrmTime || drNew["UserDateTime"].ToString() == FrmTime.ToString(AcsSystem.AcsTime.TimeShortFormat)) {
						drNew["LeaveApprove"] = true;
						drNew["LeaveReason"] = drQJ["Source"].ToString();
						drNew["LeaveSTime"] = drQJ["FrmTime"];
						drNew["LeaveETime"] = drQJ["ToTime"];
						drNew["LeaveIsWorkTime"] = drQJ["isAsKQ"];
						drNew["QJID"] = drQJ["GID"];
					}
				}
			};
			// Same matching as the leave pass. A day keeps a single KQcc interval, taken from the
			// last matching row.
			foreach (DataRow drKQCC in dataKQcc.Rows) {
				DateTime FrmTime = DateTime.Parse(drKQCC["FrmTime"].ToString());
				DateTime ToTime = DateTime.Parse(drKQCC["ToTime"].ToString());
				foreach (DataRow drNew in newData.Rows) {
					if (DateTime.Parse(drNew["UserDateTime"].ToString()) > ToTime) break;
					if (DateTime.Parse(drNew["UserDateTime"].ToString()) >= FrmTime || drNew["UserDateTime"].ToString() == FrmTime.ToString(AcsSystem.AcsTime.TimeShortFormat)) {
						drNew["KQccApprove"] = true;
						drNew["KQccSTime"] = drKQCC["FrmTime"];
						drNew["KQccETime"] = drKQCC["ToTime"];
						drNew["KQccIsWorkTime"] = drKQCC["isAsKQ"];
						drNew["CCID"] = drKQCC["GID"];
					}
				}
			};
		}

		#region 考勤计算
		/// <summary>
		/// Reads the single option row. int.Parse and bool.Parse throw on empty or
		/// non-numeric/non-boolean text, which aborts the whole calculation through KQHandleShow's
		/// catch. The unit fields take the codes 0 to 3 that TimeTypeHandle understands.
		/// </summary>
		private static TKQOptionModel LoadKQOption(DataTable tKQOptionList) {
			TKQOptionModel m = new TKQOptionModel();
			m.WorkUnit = int.Parse(tKQOptionList.Rows[0]["WorkUnit"].ToString());
			m.JBUnit = int.Parse(tKQOptionList.Rows[0]["JBUnit"].ToString());
			m.KGUnit = int.Parse(tKQOptionList.Rows[0]["KGUnit"].ToString());
			m.QJUnit = int.Parse(tKQOptionList.Rows[0]["QJUnit"].ToString());
			m.CCUnit = int.Parse(tKQOptionList.Rows[0]["CCUnit"].ToString());
			m.WorkFrmStand = bool.Parse(tKQOptionList.Rows[0]["WorkFrmStand"].ToString());
			m.JBFrmStand = bool.Parse(tKQOptionList.Rows[0]["JBFrmStand"].ToString());
			m.Work_CDZT = bool.Parse(tKQOptionList.Rows[0]["Work_CDZT"].ToString());
			m.JB_CDZT = bool.Parse(tKQOptionList.Rows[0]["JB_CDZT"].ToString());
			m.DayofStand = bool.Parse(tKQOptionList.Rows[0]["DayofStand"].ToString());
			m.WorkIncJB = bool.Parse(tKQOptionList.Rows[0]["WorkIncJB"].ToString());
			m.DayofMinute = int.Parse(tKQOptionList.Rows[0]["DayofMinute"].ToString());
			m.WKTDecHalf = bool.Parse(tKQOptionList.Rows[0]["WKTDecHalf"].ToString());
			m.JBTDecHalf = bool.Parse(tKQOptionList.Rows[0]["JBTDecHalf"].ToString());
			m.KGTDecHalf = bool.Parse(tKQOptionList.Rows[0]["KGTDecHalf"].ToString());
			m.QJDecHalf = bool.Parse(tKQOptionList.Rows[0]["QJDecHalf"].ToString());
			m.CHCDecHalf = bool.Parse(tKQOptionList.Rows[0]["CHCDecHalf"].ToString());
			return m;
		}

		/// <summary>
		/// Counts each day row independently. No value carries from one day to the next.
		/// </summary>
		private static DataTable KQCount(DataTable dt, TKQOptionModel model) {
			foreach (DataRow dr in dt.Rows) {
				GoToWork(dr, model);
			}
			return dt;
		}

		/// <summary>
		/// Works out one day. It first adjusts segment 1 on a non-working day and then fills in
		/// assumed anchors for Only2 days. Next it runs QueryInterval for segments 1 to 3, each
		/// adding its minutes to the day totals. ClockTime and TimeType run last, because TimeType
		/// converts those minute totals in place and must see all three segments' sums.
		/// </summary>
		private static void GoToWork(DataRow dr, TKQOptionModel model) {
			string date = dr["UserDateTime"].ToString();
			string[] time1 = dr["Time1"].ToString().Split('-');
			string[] time2 = dr["Time2"].ToString().Split('-');
			string[] time3 = dr["Time3"].ToString().Split('-');
			// Each code is 1 when neither IsJB nor Ev is set, 2 for IsJB only, 3 for Ev only and 4
			// for both. QueryInterval picks its grace and overtime rules by this code.
			int JB1 = IsJBEv(dr["IsJB1"], dr["Ev1"]);
			int JB2 = IsJBEv(dr["IsJB2"], dr["Ev2"]);
			int JB3 = IsJBEv(dr["IsJB3"], dr["Ev3"]);
			string AnchorTime11 = dr["Anchor1"].ToString();
			string AnchorTime12 = dr["Anchor2"].ToString();
			string AnchorTime21 = dr["Anchor3"].ToString();
			string AnchorTime22 = dr["Anchor4"].ToString();
			string AnchorTime31 = dr["Anchor5"].ToString();
			string AnchorTime32 = dr["Anchor6"].ToString();
			string AnchorTimeMax = dr["AnchorMax"].ToString();
			string AnchorTimeMin = dr["AnchorMin"].ToString();
			// On a non-working day only segment 1 is counted with real bounds. It either keeps the
			// TimeX times or is stretched over the day's first and last clock events.
			if (ObjToBool(dr["IsnotWorkDay"])) {
				// With AsField1 and both segment-1 anchors found, the scheduled Time1 range from
				// TimeX is used even if Enable1 blanked Time1.
				if (ObjToBool(dr["AsField1"]) && AnchorTime11 != "" && AnchorTime12 != "") {
					time1 = dr["TimeX"].ToString().Split('-');
				} else if (AnchorTimeMax != "" && AnchorTimeMin != "") {
					// Otherwise, segment 1 becomes the span from the day's earliest event
					// (AnchorMax) to its latest (AnchorMin), as GetAnchor fills them. The Anchor1
					// and Anchor2 columns are rewritten as well, so ClockTime shows that span.
					time1 = new string[] {DateTime.Parse(AnchorTimeMax).ToString("HH:mm:ss"), DateTime.Parse(AnchorTimeMin).ToString("HH:mm:ss")};
					dr["Anchor1"] = AnchorTime11 = AnchorTimeMax;
					dr["Anchor2"] = AnchorTime12 = AnchorTimeMin;
				}
				// ASJBDay switches segment 1 to overtime handling. It forces code 2 without
				// AsField1; with AsField1, it maps 1 to 2 and 3 to 4.
				if (ObjToBool(dr["ASJBDay"])) {
					if (!ObjToBool(dr["AsField1"]))JB1 = 2;else{
						if (JB1 == 1) JB1 = 2;else if(JB1 == 3) JB1 = 4;
					}
				}
				// Without a complete segment-1 pair, all three segments get ResultType "8" and
				// zero values. The early return skips ClockTime and TimeType, so the counters keep
				// the zeros set in GetSchedulingModel.
				if (AnchorTime11 == "" || AnchorTime12 == "") {
					SetResultType(dr, 0, 0, 0, 0, 0, 0, 0, 1, true, false);
					SetResultType(dr, 0, 0, 0, 0, 0, 0, 0, 2, true, false);
					SetResultType(dr, 0, 0, 0, 0, 0, 0, 0, 3, true, false);
					return;
				}
			}
			// 判断是否只有2一次考勤
			if (ObjToBool(dr["Only2"])) {
				// For Only2 days, missing punches between the first and last are replaced with
				// scheduled times. Only the local anchor strings change, so the Anchor columns and
				// ClockTime still show the real punches.
				bool IsClockday12 = false;
				bool IsClockday34 = false;
				if (dr["Anchor1"].ToString() != "" && dr["Anchor2"].ToString() == "") {
					IsClockday12 = true;
					if (dr["Anchor4"].ToString() != "" || dr["Anchor6"].ToString() != "") {
						// A missing segment-1 end is taken as the scheduled end when a later
						// segment has an end punch. This needs Time1 to be a start-end pair; a
						// single-part value throws here and ends the calculation through
						// KQHandleShow's catch.
						AnchorTime12 = date + " " + time1[1];
					}
				} else if (dr["Anchor1"].ToString() != "" && dr["Anchor2"].ToString() != "") {
					IsClockday12 = true;
				}
				//打卡数计数
				if (dr["Anchor3"].ToString() != "" && dr["Anchor4"].ToString() == "") {
					// Segment 2 has a start but no end. Its end is assumed at the scheduled end
					// only when segment 3 has an end punch.
					IsClockday34 = true;
					if(dr["Anchor6"].ToString() != "") {
						AnchorTime22 = date + " " + time2[1];
					}
				} else if (IsClockday12 && dr["Anchor3"].ToString() == "" && dr["Anchor4"].ToString() != "") {
					// Segment 1 was punched and segment 2 has only an end, so its start is assumed
					// at the scheduled start.
					IsClockday34 = true;
					AnchorTime21 = date + " " + time2[0];
				} else if (IsClockday12 && dr["Anchor6"].ToString() != "" && dr["Anchor3"].ToString() == "" && dr["Anchor4"].ToString() == "") {
					// Segment 1 was punched, segment 2 has no punches and segment 3 has an end, so
					// both segment-2 bounds are taken from the schedule.
					IsClockday34 = true;
					AnchorTime21 = date + " " + time2[0];
					AnchorTime22 = date + " " + time2[1];
				} else if (dr["Anchor3"].ToString() != "" && dr["Anchor4"].ToString() != "") {
					IsClockday34 = true;
				}
				//计算其他
				if (dr["Anchor5"].ToString() == "" && (IsClockday12 | IsClockday34)) {
					// The segment-3 start is assumed at the scheduled start whenever it is missing
					// and segment 1 or 2 was punched.
					AnchorTime31 = date + " " + time3[0];
				}
			}
			// Each call adds to the day totals and writes the per-segment columns for its segment
			// number.
			QueryInterval(time1, date, AnchorTime11, AnchorTime12, model, dr, JB1, 1);
			QueryInterval(time2, date, AnchorTime21, AnchorTime22, model, dr, JB2, 2);
			QueryInterval(time3, date, AnchorTime31, AnchorTime32, model, dr, JB3, 3);

			ClockTime(dr);
			TimeType(dr, model);
		}

        /// <summary>
        /// 拼凑打卡时间
        /// </summary>
        /// <param name="dr"></param>
        private static void ClockTime(DataRow dr) {
			// Writes "HH:mm:ss-HH:mm:ss" per segment, with a blank side for a missing anchor. For
			// example, a start-only segment shows "08:55:10-".
			dr["ClockTime1"] = ObjToDateTimeHHmmss(dr["Anchor1"]) + "-" + ObjToDateTimeHHmmss(dr["Anchor2"]);
			dr["ClockTime2"] = ObjToDateTimeHHmmss(dr["Anchor3"]) + "-" + ObjToDateTimeHHmmss(dr["Anchor4"]);
			dr["ClockTime3"] = ObjToDateTimeHHmmss(dr["Anchor5"]) + "-" + ObjToDateTimeHHmmss(dr["Anchor6"]);
		}

		/// <summary>
		/// Sets the day length used for the day unit (code 3), then converts the minute totals in
		/// place to each category's unit.
		/// </summary>
		private static void TimeType(DataRow dr, TKQOptionModel model) {
			int OneDay = model.DayofMinute;
			if (model.DayofStand) {
				string date = dr["UserDateTime"].ToString();
				string[] time1 = dr["Time1"].ToString().Split('-');
				string[] time2 = dr["Time2"].ToString().Split('-');
				string[] time3 = dr["Time3"].ToString().Split('-');
				string[] time4 = dr["TimeX"].ToString().Split('-');
				// With DayofStand, the day length is the sum of the scheduled segment lengths. The
				// +1440 and %1440 wrap overnight segments. For example, 09:00-12:00 and
				// 13:00-18:00 give 180 + 300 = 480, and 22:00-06:00 gives (-960 + 1440) % 1440 =
				// 480.
				OneDay = 0;
				if (time1.Length == 2) OneDay += ((int)(DateTime.Parse(date + " " + time1[1]) - DateTime.Parse(date + " " + time1[0])).TotalMinutes + 1440) % 1440;
				if (time2.Length == 2) OneDay += ((int)(DateTime.Parse(date + " " + time2[1]) - DateTime.Parse(date + " " + time2[0])).TotalMinutes + 1440) % 1440;
				if (time3.Length == 2) OneDay += ((int)(DateTime.Parse(date + " " + time3[1]) - DateTime.Parse(date + " " + time3[0])).TotalMinutes + 1440) % 1440;
				//当前班次时间段，如果只有X-X时间段也计算
				if (time1.Length < 2 && time4.Length == 2) OneDay += ((int)(DateTime.Parse(date + " " + time4[1]) - DateTime.Parse(date + " " + time4[0])).TotalMinutes + 1440) % 1440;
			}
			// Late and LeaveEarly use WorkUnit and always truncate to whole units, while the other
			// categories use their own unit and truncation flag.
			TimeTypeHandle(dr, "WorkTime", model.WorkUnit, OneDay, model.WKTDecHalf);
			TimeTypeHandle(dr, "Late", model.WorkUnit, OneDay, true);
			TimeTypeHandle(dr, "LeaveEarly", model.WorkUnit, OneDay, true);
			TimeTypeHandle(dr, "Overtime", model.JBUnit, OneDay, model.JBTDecHalf);
			TimeTypeHandle(dr, "Absenteeism", model.KGUnit, OneDay, model.KGTDecHalf);
			TimeTypeHandle(dr, "Leave", model.QJUnit, OneDay, model.QJDecHalf);
			TimeTypeHandle(dr, "KQcc", model.CCUnit, OneDay, model.CHCDecHalf);
		}

		/// <summary>
		/// Turns a minute total into units held as hundredths in integer arithmetic. Code 1 divides
		/// by 30, code 2 by 60 and code 3 by OneDay. For 75 minutes that gives 7500/30 = 250
		/// ("2.50" or "2"), 7500/60 = 125 ("1.25" or "1"), and with OneDay 480, 7500/480 = 15
		/// ("0.15" or "0").
		/// </summary>
		private static void TimeTypeHandle(DataRow dr, string fieldName, int type, int OneDay, bool IsDecHalf) {
			double value = 0;
			try {
				// Returning inside the try skips the write below, so with code 0 the field keeps
				// its raw minutes.
				if (type == 0) return;
				// A divide by zero (OneDay of 0) or an unparsable value is swallowed by the catch
				// and leaves value at 0. Unit codes other than 0 to 3 also write 0.
				int v = ObjToInt(dr[fieldName]);
				if (type == 1) {// 半小时
					value = ((v * 100) / 30);
				} else if (type == 2) {// 小时
					value = ((v * 100) / 60);
				} else if (type == 3) {// 按天标准
					value = ((v * 100) / OneDay);
				}
			} catch { }
			// Truncation keeps only whole units, e.g. 2.5 becomes "2". Otherwise the value is
			// written with two decimals.
			if (IsDecHalf) {// 舍半天
				dr[fieldName] = (((int)(value / 100)).ToString());
			} else {
				dr[fieldName] = ((value / 100).ToString("0.00"));
			}
		}

		/// <summary>
		/// For example, IsJB true and Ev false returns 2; both DBNull returns 1.
		/// </summary>
		private static int IsJBEv(object objJB, object objEv) {
			bool JB = ObjToBool(objJB);
			bool Event = ObjToBool(objEv);
			if (JB && Event) return 4;
			else if (JB) return 2;
			else if (Event) return 3;
			else return 1;
		}

		/// <summary>
		/// Computes one segment's minutes from its scheduled range and anchors and adds them to the
		/// day totals. It then writes the per-segment result through SetResultType. A segment whose
		/// time string is not a start-end pair is skipped entirely.
		/// </summary>
		private static void QueryInterval(string[] time, string dateTime, string AnchorSTime, string AnchorETime, TKQOptionModel model, DataRow dr, int intType, int timeType)
		{
            if (time.Length == 2)
            {
                //优化：排除不存在的班次时间段
                DateTime timeStart = DateTime.Parse(dateTime + " " + time[0]);
                DateTime timeEnd = DateTime.Parse(dateTime + " " + time[1]);
                // An end before the start means the segment crosses midnight. For example,
                // 22:00-06:00 moves the end to the next day, giving workOnDuty 480.
                if (timeStart > timeEnd)
                {
                    timeEnd = timeEnd.AddDays(1);
                }
                int workOnDuty = (int)(timeEnd - timeStart).TotalMinutes; //班次总分钟
                int clockTime = 0;	//打卡间隔
                int upWork = 0; 	//上班时间
                int late = 0; 		//迟到
                int lateCount = 0;	//迟到次数
                int leaveEarly = 0; 	//早退
                int leaveEarlyCount = 0;//早退次数
                int Absenteeism = 0;//旷工
                int AbsenteeismCount = 0;//旷工次数
                int overtime = 0; 	//加班
                int overtimeCount = 0; //加班次数
                int leave = 0;//请假
                int KQcc = 0;// 出差

                // An empty BeforeAsJB or AfterAsJB becomes 99, which the early-arrival and
                // late-departure checks below treat as switched off.
                int lateAsJBConfig = dr["BeforeAsJB"].ToString() == "" ? 99 : ObjToInt(dr["BeforeAsJB"]);
                int earlyLeaveAsJBConfig = dr["AfterAsJB"].ToString() == "" ? 99 : ObjToInt(dr["AfterAsJB"]);
                bool IsWorkFrmStand = model.WorkFrmStand;
                bool IsWorkIncLateEarly = model.Work_CDZT;
                int lateTime = 0;// 延迟到  
                int leaveEarlyTime = 0;//  提早结束
                bool notCanKG = false;
                bool IsJR = ObjToBool(dr["IsJR"]);
                bool IsHldAsJB = ObjToBool(dr["HldAsJB"]);// 节假日当加班
                bool IsHldAsWorkDay = ObjToBool(dr["HldAsWorkDay"]);
                bool IsEvAsJB = ObjToBool(dr["EvAsJB"]); //事件当加班
                bool IsClockNotAll = false;
                // Ev with EvAsJB is handled as code 4. On an IsJR day with HldAsJB, code 3 becomes
                // 4 and every other code becomes 2.
                if (intType == 3 && IsEvAsJB) intType = 4;
                if (IsJR && IsHldAsJB) {
                    if(intType == 3) intType = 4;
                    else intType = 2;
                }
                // Grace minutes, the schedule-based flag, the late/early deduction flag and the
                // absence-cancel flag are chosen by code. Code 4 takes the larger of the two grace
                // values for each side and cancels absence when either flag is set.
                if (intType == 2) {
                    lateTime = ObjToInt(dr["JBCD_MM"]);
                    leaveEarlyTime = ObjToInt(dr["JBZT_MM"]);
                    IsWorkFrmStand = model.JBFrmStand;
                    IsWorkIncLateEarly = model.JB_CDZT;
                    notCanKG = ObjToBool(dr["JBCanKG"]);
                } else if (intType == 3) {
                    lateTime = ObjToInt(dr["EvCanCD"]);
                    leaveEarlyTime = ObjToInt(dr["EvCanZT"]);
                    notCanKG = ObjToBool(dr["EVCanKG"]);
                } else if (intType == 4) {
                    lateTime = ObjToInt(dr["JBCD_MM"]);
                    leaveEarlyTime = ObjToInt(dr["JBZT_MM"]);
                    if (lateTime < ObjToInt(dr["EvCanCD"])) lateTime = ObjToInt(dr["EvCanCD"]);
                    if (leaveEarlyTime < ObjToInt(dr["EvCanZT"])) leaveEarlyTime = ObjToInt(dr["EvCanZT"]);
                    IsWorkFrmStand = model.JBFrmStand;
                    IsWorkIncLateEarly = model.JB_CDZT;
                    if (ObjToBool(dr["JBCanKG"]) || ObjToBool(dr["EVCanKG"])) {
                        notCanKG = true;
                    }
                } else {
                    lateTime = ObjToInt(dr["CD_MM"]);
                    leaveEarlyTime = ObjToInt(dr["ZT_MM"]);
                    notCanKG = ObjToBool(dr["CanKG"]);
                }
                // On an IsJR day, the JRCD_MM and JRZT_MM graces act as minimums, and JRCanKG also
                // cancels absence.
                if (IsJR) {
                    if (lateTime < ObjToInt(dr["JRCD_MM"])) lateTime = ObjToInt(dr["JRCD_MM"]);
                    if (leaveEarlyTime < ObjToInt(dr["JRZT_MM"])) leaveEarlyTime = ObjToInt(dr["JRZT_MM"]);
                    if (ObjToBool(dr["JRCanKG"])) {
                        notCanKG = true;
                    }
                }
                // On an IsJR day that is not HldAsWorkDay, any absence found below is cleared at
                // the end.
                if (IsJR && !IsHldAsWorkDay) {
                    notCanKG = true;// 节假日休息
                }
                //默认以班次的总时间为上班时间
                upWork = workOnDuty;
                // 锚点是否存在
                if (AnchorSTime != "" && AnchorETime != "") {
                    //打卡间隔
                    clockTime = (int)(DateTime.Parse(AnchorETime) - DateTime.Parse(AnchorSTime)).TotalMinutes;
                    //迟到计算
                    if (DateTime.Parse(AnchorSTime) > timeStart.AddMinutes(lateTime)) { //打卡时间离班次时间是否大于就修规定的分钟数
                        late = (int)(DateTime.Parse(AnchorSTime) - timeStart.AddMinutes(lateTime)).TotalMinutes;
                        //判断是否为请假或者出差
                        int QJSJ = LeaveORKQcc(dr, timeStart.AddMinutes(lateTime), DateTime.Parse(AnchorSTime), 2);
                        if (QJSJ != 0) {
                            late = late - QJSJ;
                            KQcc = KQcc + QJSJ;
                            if (!ObjToBool(dr["KQccIsWorkTime"])) {
                                upWork = upWork - QJSJ;
                            }
                        } else {
                            int QJSJ1 = LeaveORKQcc(dr, timeStart.AddMinutes(lateTime), DateTime.Parse(AnchorSTime), 1);
                            if (QJSJ1 != 0) {
                                late = late - QJSJ1;
                                if (late < 0) late = 0;
                                leave = leave + QJSJ1;
                                if (!ObjToBool(dr["LeaveIsWorkTime"])) {
                                    upWork = upWork - QJSJ1;
                                }
                            }
                        }
                        //判断是否超过迟到多少自动识别旷工
                        int cdAsKGtime = ObjToInt(dr["CDAsKG_MM"]);
                        // Lateness becomes absence when it exceeds CDAsKG_MM, unless that
                        // threshold is 0 or 99. For example, with a threshold of 30, 45 minutes
                        // late marks the whole segment absent, and 20 minutes stays lateness.
                        if (!(late > cdAsKGtime && cdAsKGtime != 99) || cdAsKGtime == 0) {
                            // Lateness is taken off work time only when work time comes from the
                            // schedule and the late/early deduction flag is set.
                            if (IsWorkFrmStand && IsWorkIncLateEarly) {
                                upWork = upWork - late;
                            }
                            if (late != 0) lateCount = lateCount + 1;
                        } else {
                            // Absence takes the whole segment length and clears work time and
                            // lateness, so a segment is counted as either absent or late, not
                            // both.
                            AbsenteeismCount = AbsenteeismCount + 1;
                            Absenteeism = workOnDuty;
                            upWork = 0;
                            late = 0;
                            lateCount = 0;
                        }
                    } else {
                        //多打卡时长计算,在配置范围内的不计入多打卡时长
                        if (lateAsJBConfig != 99) {
                            // An early arrival past the BeforeAsJB window counts as overtime from
                            // the punch to the scheduled start. For example, a 09:00 start, a
                            // 30-minute window and an 08:00 punch give duoda 30 and add 60
                            // minutes. A punch at 08:40 adds nothing.
                            int duoda = (int)(timeStart.AddMinutes(-lateAsJBConfig) - DateTime.Parse(AnchorSTime)).TotalMinutes;
                            if (duoda > 0) {
                                overtime = overtime + duoda + lateAsJBConfig;
                                overtimeCount++;
                            }
                        }
                    }
                    // When work time is not schedule-based, it is the punch span, e.g. 08:50 to
                    // 18:05 gives 555. This replaces the deductions above unless the segment is
                    // already absent.
                    if (!IsWorkFrmStand && AbsenteeismCount == 0) {
                        upWork = clockTime; //以实际打卡时间为上班时间
                    }
                    //早退计算
                    if (DateTime.Parse(AnchorETime) < timeEnd.AddMinutes(-leaveEarlyTime) && AbsenteeismCount == 0) {
                        // For example, an 18:00 end with no grace and a 17:40 punch gives
                        // leaveEarly = 20. The KQcc and leave checks below use the window from the
                        // punch to the grace start.
                        leaveEarly = (int)(timeEnd.AddMinutes(-leaveEarlyTime) - DateTime.Parse(AnchorETime)).TotalMinutes;
                        //判断是否为请假或者出差
                        int QJSJ = LeaveORKQcc(dr, DateTime.Parse(AnchorETime), timeEnd.AddMinutes(-leaveEarlyTime), 2);
                        if (QJSJ != 0) {
                            leaveEarly = leaveEarly - QJSJ;
                            KQcc = KQcc + QJSJ;
                            if (!ObjToBool(dr["KQccIsWorkTime"])) {
                                upWork = upWork - QJSJ;
                            }
                        } else {
                            int QJSJ1 = LeaveORKQcc(dr, DateTime.Parse(AnchorETime), timeEnd.AddMinutes(-leaveEarlyTime), 1);
                            if (QJSJ1 != 0) {
                                leaveEarly = leaveEarly - QJSJ1;
                                if (leaveEarly < 0) leaveEarly = 0;
                                leave = leave + QJSJ1;
                                if (!ObjToBool(dr["LeaveIsWorkTime"])) {
                                    upWork = upWork - QJSJ1;
                                }
                            }
                        }
                        //判断是否超过自动识别旷工
                        int ztAsKGtime = ObjToInt(dr["ZTAsKG_MM"]);
                        // Same threshold rule as for lateness, using ZTAsKG_MM. Crossing it turns
                        // the segment into an absence and also clears any lateness already
                        // counted.
                        if (!(leaveEarly > ztAsKGtime && ztAsKGtime != 99) || ztAsKGtime == 0) {
                            if (IsWorkFrmStand && IsWorkIncLateEarly) {
                                upWork = upWork - leaveEarly;
                            }
                            if (leaveEarly != 0) leaveEarlyCount = leaveEarlyCount + 1;
                        } else {
                            if (AbsenteeismCount == 0) {
                                AbsenteeismCount = AbsenteeismCount + 1;
                                Absenteeism = workOnDuty;
                                upWork = 0;
                                leaveEarly = 0;
                                leaveEarlyCount = 0;
                                late = 0;
                                lateCount = 0;
                            }
                        }
                    } else {
                        // A late departure past the AfterAsJB window counts as overtime from the
                        // scheduled end to the punch. For example, an 18:00 end, a 30-minute
                        // window and a 19:00 punch add 30 + 30 = 60 minutes.
                        int lateAndEarly = (int)(DateTime.Parse(AnchorETime) - timeEnd.AddMinutes(earlyLeaveAsJBConfig)).TotalMinutes;
                        //多打卡时长计算，在配置范围内不计入多打卡时长
                        if (lateAndEarly > 0 && earlyLeaveAsJBConfig != 99) {
                            overtime = overtime + lateAndEarly + earlyLeaveAsJBConfig;
                            overtimeCount = overtimeCount + 1;
                        }
                    }
                } else { //当没打卡或打卡不完整时
                    // With one or both anchors missing, only leave and KQcc overlapping the whole
                    // segment can give it credit. Work time becomes 0, or the covered minutes when
                    // the interval is marked as work time. When both kinds overlap, KQcc is
                    // applied last and decides work time.
                    int QJSJ1 = LeaveORKQcc(dr, timeStart, timeEnd, 1);
                    if (QJSJ1 != 0) {
                        leave = leave + QJSJ1;
                        upWork = 0;
                        if (ObjToBool(dr["LeaveIsWorkTime"])) {
                            upWork = QJSJ1;
                        }
                    }
                    int QJSJ2 = LeaveORKQcc(dr, timeStart, timeEnd, 2);
                    if (QJSJ2 != 0) {
                        if (QJSJ2 != 0) {
                            KQcc = KQcc + QJSJ2;
                            upWork = 0;
                            if (ObjToBool(dr["KQccIsWorkTime"])) {
                                upWork = QJSJ2;
                            }
                        }
                    }
                    //默认自动识别旷工
                    if ((string.IsNullOrEmpty(AnchorSTime) && string.IsNullOrEmpty(AnchorETime) || ObjToBool(dr["NotFullAsKG"])) && (QJSJ1 < workOnDuty && QJSJ2 < workOnDuty)) {
                        // No punch at all, or NotFullAsKG, makes the segment absent unless leave
                        // or KQcc alone covers all of it. For example, a 480-minute segment with
                        // 120 leave minutes records 360 absent minutes.
                        AbsenteeismCount = AbsenteeismCount + 1;
                        Absenteeism = workOnDuty - QJSJ1 - QJSJ2;
                        if (Absenteeism < 0) Absenteeism = 0;
                        upWork = 0;
                    } else if ((QJSJ1 == 0 && QJSJ2 == 0) && !ObjToBool(dr["NotFullAsKG"])) { //(假)全天缺卡不认定为旷工
                        upWork = 0;
                        IsClockNotAll = true;
                    }
                }
                // For codes 2 and 4, and code 3 with EvAsJB, work time becomes overtime when the
                // segment is not absent. Schedule-based work adds to any early or late overtime,
                // otherwise it replaces it. OvertimeCount is set to 1 even when the work time is
                // 0. Without WorkIncJB, work time is zeroed so the minutes are not counted twice.
                if ((intType == 2 || intType == 4 || (intType == 3 && ObjToBool(dr["EvAsJB"]))) && AbsenteeismCount == 0){ //加班  判断加班是否设置有计时
                    if (IsWorkFrmStand) {
                        overtime = overtime + upWork;
                    } else {
                        overtime = upWork;
                    }
                    overtimeCount = 1; //当按时为加班时：UpWork为0时只要下面事件触发考勤计算，overtimeCount=1,不和上班共同使用一个字段
                    if (!model.WorkIncJB) upWork = 0;
                }
                // Absence cancellation runs last, so a cancelled absence still leaves work time at
                // 0.
                if (AbsenteeismCount > 0 & notCanKG) {
                    Absenteeism = 0;
                    AbsenteeismCount = 0;
                }
                // The day totals are stored as text in the string columns and are read back
                // through Convert.ToInt32. The three segments' minutes add up this way, and
                // TimeType converts them afterwards.
                dr["WorkTime"] = (ObjToInt(dr["WorkTime"]) + upWork);
                dr["Late"] = (ObjToInt(dr["Late"]) + late);
                dr["LateCount"] = (ObjToInt(dr["LateCount"]) + lateCount);
                dr["LeaveEarly"] = (ObjToInt(dr["LeaveEarly"]) + leaveEarly);
                dr["LeaveEarlyCount"] = (ObjToInt(dr["LeaveEarlyCount"]) + leaveEarlyCount);
                dr["Absenteeism"] = (ObjToInt(dr["Absenteeism"]) + Absenteeism);
                dr["AbsenteeismCount"] = (ObjToInt(dr["AbsenteeismCount"]) + AbsenteeismCount);
                dr["Overtime"] = (ObjToInt(dr["Overtime"]) + overtime);
                dr["OvertimeCount"] = (ObjToInt(dr["OvertimeCount"]) + overtimeCount);
                dr["Leave"] = (ObjToInt(dr["Leave"]) + leave);
                dr["KQcc"] = (ObjToInt(dr["KQcc"]) + KQcc);
                SetResultType(dr, upWork, late, leaveEarly, Absenteeism, overtime, leave, KQcc, timeType, false, IsClockNotAll);
            }
        }

        /// <summary>
        /// timeType: 1为上班时间 2为下班时间 3为加班时间段
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="CS"></param>
        /// <param name="CD"></param>
        /// <param name="ZT"></param>
        /// <param name="KG"></param>
        /// <param name="JB"></param>
        /// <param name="QJ"></param>
        /// <param name="CC"></param>
        /// <param name="timeType"></param>
        /// <param name="IsnotWorkDay"></param>
        /// <param name="IsClockNotAll"></param>
        private static void SetResultType(DataRow dr, int CS, int CD, int ZT, int KG, int JB, int QJ, int CC, int timeType, bool IsnotWorkDay, bool IsClockNotAll) {
			// Builds the segment's ResultType as a comma list in a fixed order: 1 work, 2 JB, 3
			// CD, 4 ZT, 5 KG, 6 CC, 7 QJ, 10 incomplete punches, and 8 when every value is 0 on a
			// non-working day. For example, 450 work minutes and 12 late minutes give "1,3". Any
			// exception, such as a bad segment number, is swallowed.
			try {
				StringBuilder sb = new StringBuilder();
				if (CS > 0) sb.Append(",1");
				if (JB > 0) sb.Append(",2");
				if (CD > 0) sb.Append(",3");
				if (ZT > 0) sb.Append(",4");
				if (KG > 0) sb.Append(",5");
				if (CC > 0) sb.Append(",6");
				if (QJ > 0) sb.Append(",7");
				if(IsClockNotAll){
					sb.Append(",10");
				}
				if ((CS + CD + ZT + KG + JB + QJ + CC) == 0 & IsnotWorkDay) {
					sb.Append(",8");
				}
				
				// The leading comma is dropped, and no codes leaves an empty string.
				dr["ResultType" + timeType] = (sb.ToString().Length > 1 ? sb.ToString().Substring(1) : "");
				dr["WorkTime" + timeType] = CS;
				dr["JB" + timeType] = JB;
				dr["CD" + timeType] = CD;
				dr["ZT" + timeType] = ZT;
				dr["KG" + timeType] = KG;
				dr["CC" + timeType] = CC;
				dr["QJ" + timeType] = QJ;
			} catch (Exception) { }
		}

		/// <summary>
		/// Holds the option row read by LoadKQOption. The five unit fields take the 0 to 3 codes of
		/// TimeTypeHandle, and DayofMinute is the day length used when DayofStand is off.
		/// </summary>
		private class TKQOptionModel {
			public int WorkUnit { get; set; }
			public int JBUnit { get; set; }
			public int KGUnit { get; set; }
			public int QJUnit { get; set; }
			public int CCUnit { get; set; }
			public bool WorkFrmStand { get; set; }
			public bool JBFrmStand { get; set; }
			public bool Work_CDZT { get; set; }
			public bool JB_CDZT { get; set; }
			public bool WorkIncJB { get; set; }
			public bool DayofStand { get; set; }
			public int DayofMinute { get; set; }
			public bool WKTDecHalf { get; set; }
			public bool JBTDecHalf { get; set; }
			public bool KGTDecHalf { get; set; }
			public bool QJDecHalf { get; set; }
			public bool CHCDecHalf { get; set; }
		}

		/// <summary>
		/// Returns how many minutes of the window from stime to etime the day's approved interval
		/// covers. Type 1 reads the leave columns and type 2 the KQcc columns. With no approved
		/// interval of that type, the result is 0.
		/// </summary>
		private static int LeaveORKQcc(DataRow dr, DateTime stime, DateTime etime, int type) {
			int Leave = 0;
			bool IsSet = false;
			DateTime TTime1 = DateTime.Now;
			DateTime TTime2 = DateTime.Now;
			if (ObjToBool(dr["LeaveApprove"]) && type == 1) {
				TTime1 = DateTime.Parse(dr["LeaveSTime"].ToString());
				TTime2 = DateTime.Parse(dr["LeaveETime"].ToString());
				IsSet = true;
			}
			if (ObjToBool(dr["KQccApprove"]) && type == 2) {
				TTime1 = DateTime.Parse(dr["KQccSTime"].ToString());
				TTime2 = DateTime.Parse(dr["KQccETime"].ToString());
				IsSet = true;
			}

			if (IsSet) {
				//外部时间包含班次时间
				if (stime >= TTime1 && TTime2 >= etime) {
					Leave = (int)(etime - stime).TotalMinutes;
				//和班次时间交叉
				} else if (stime >= TTime1 && TTime2 < etime && TTime2 > stime) {
					Leave = (int)(TTime2 - stime).TotalMinutes;
				} else if (stime < TTime1 && TTime2 < etime) {
					Leave = (int)(TTime2 - TTime1).TotalMinutes;
				} else if (stime < TTime1 && TTime2 >= etime && TTime1 < etime) {
					Leave = (int)(etime - TTime1).TotalMinutes;
				}
			}
			return Leave;
		}

		/// <summary>
		/// Writes the eight anchor strings into each day row. A day with no clock events gets "" in
		/// every Anchor column.
		/// </summary>
		private static DataTable AnchorHandle(DataTable eventData, DataTable newData) {
			Hashtable hs = EventHandle(eventData, newData);
			foreach (DataRow dr in newData.Rows) {// 循环按班次日期循环集合
				// The lookup key is the UserDateTime string, which EventHandle used when storing;
				// a day missing from the table yields null.
				string[] hsTimes = GetAnchor(hs[dr["UserDateTime"].ToString()], dr);
				dr["Anchor1"] = hsTimes[0];
				dr["Anchor2"] = hsTimes[1];
				dr["Anchor3"] = hsTimes[2];
				dr["Anchor4"] = hsTimes[3];
				dr["Anchor5"] = hsTimes[4];
				dr["Anchor6"] = hsTimes[5];
				dr["AnchorMax"] = hsTimes[6];
				dr["AnchorMin"] = hsTimes[7];
			}
			return newData;
		}

		/// <summary>
		/// Maps each day's UserDateTime string to a table of the events on that day or the next.
		/// The next day is included so overnight segments can find punches after midnight.
		/// </summary>
		private static Hashtable EventHandle(DataTable eventData, DataTable newData) {
            Hashtable hs = new Hashtable();
			foreach (DataRow dRow in newData.Rows) {// 循环按班次日期循环集合

                var UserDateTime1 = DateTime.Parse(dRow["UserDateTime"].ToString()).ToString(AcsSystem.AcsTime.TimeShortFormat);
                var UserDateTime2 = DateTime.Parse(dRow["UserDateTime"].ToString()).AddDays(1).ToString(AcsSystem.AcsTime.TimeShortFormat);

                // Dates are compared as TimeShortFormat strings, so an event matches by calendar
                // day whatever its time of day.
                var query = eventData.AsEnumerable().Where(n => DateTime.Parse(n["EventTime"].ToString()).ToString(AcsSystem.AcsTime.TimeShortFormat) == UserDateTime1 || DateTime.Parse(n["EventTime"].ToString()).ToString(AcsSystem.AcsTime.TimeShortFormat) == UserDateTime2);

                // Only days with at least one event get an entry. CopyToDataTable keeps the event
                // columns, including EventTime, which the anchor searches read.
                if (query.Count() > 0)
                    hs[dRow["UserDateTime"].ToString()] = query.CopyToDataTable();
			}
            return hs;
		}
		#endregion

        /// <summary>
        /// 计算锚点 1、锚点不存在情况下
        //            2、最大时间
        //            3、最小时间
        /// </summary>
        /// <param name="objeventhsData"></param>
        /// <param name="dr"></param>
        /// <returns></returns>
        private static string[] GetAnchor(object objeventhsData, DataRow dr) {
			// Slots 0 to 5 hold the start and end anchors of segments 1 to 3, slot 6 the day's
			// earliest event and slot 7 its latest. Any slot with no matching event stays "".
			string[] str = new string[8];
			str[0] = str[1] = str[2] = str[3] = str[4] = str[5] = str[6] = str[7] = "";
			if (objeventhsData == null) return str;
			DataTable dtEventhsData = objeventhsData as DataTable;
			string date = dr["UserDateTime"].ToString();
			// The before and After values widen the start search backwards and the end search
			// forwards, in minutes, with 0 when unreadable.
			int before1 = APExternal.ToInt(dr["before1"], 0);
			int before2 = APExternal.ToInt(dr["before2"], 0);
			int before3 = APExternal.ToInt(dr["before3"], 0);
			int After1 = APExternal.ToInt(dr["After1"], 0);
			int After2 = APExternal.ToInt(dr["After2"], 0);
			int After3 = APExternal.ToInt(dr["After3"], 0);
			string[] time1 = dr["Time1"].ToString().Split('-');
			string[] time2 = dr["Time2"].ToString().Split('-');
			string[] time3 = dr["Time3"].ToString().Split('-');
			string[] time4 = dr["TimeX"].ToString().Split('-');
			TimeSpan ts;
			DateTime jtimeSTime1 = DateTime.Now;
			DateTime jtimeETime1 = DateTime.Now;
			DateTime jtimeSTime2 = DateTime.Now;
			DateTime jtimeETime2 = DateTime.Now;
			DateTime jtimeSTime3 = DateTime.Now;
			DateTime jtimeETime3 = DateTime.Now;
			DateTime jtimeSTime4 = DateTime.Now;
			DateTime jtimeETime4 = DateTime.Now;
			if (time1.Length == 2) {
				jtimeSTime1 = DateTime.Parse(date + " " + time1[0]);
				jtimeETime1 = DateTime.Parse(date + " " + time1[1]);
				if (jtimeSTime1 > jtimeETime1) jtimeETime1 = jtimeETime1.AddDays(1);
				ts = jtimeETime1 - jtimeSTime1;
				// Each search window reaches three quarters into the segment. For 09:00-18:00,
				// 540/4 = 135, so the start anchor is the earliest event from 09:00 minus before1
				// up to 15:45. The end anchor is the latest event after 11:15 up to 18:00 plus
				// After1. One punch can therefore be picked by both searches.
				int timeTotal = ((int)ts.TotalMinutes) / 4;
				DateTime timeStartEndTime = jtimeSTime1.AddMinutes(timeTotal * 3);
				DateTime timeAfterStartTime = jtimeETime1.AddMinutes(-timeTotal * 3);
				str[0] = GetAnchor(dtEventhsData, jtimeSTime1, before1, true, timeStartEndTime);
				str[1] = GetAnchor(dtEventhsData, jtimeETime1, After1, false, timeAfterStartTime);
			}
			if (time2.Length == 2) {
				jtimeSTime2 = DateTime.Parse(date + " " + time2[0]);
				jtimeETime2 = DateTime.Parse(date + " " + time2[1]);
				if (jtimeSTime2 > jtimeETime2) jtimeETime2 = jtimeETime2.AddDays(1);
				ts = jtimeETime2 - jtimeSTime2;
				int timeTotal = ((int)ts.TotalMinutes) / 4;
				DateTime timeStartEndTime = jtimeSTime2.AddMinutes(timeTotal * 3);
				DateTime timeAfterStartTime = jtimeETime2.AddMinutes(-timeTotal * 3);
				str[2] = GetAnchor(dtEventhsData, jtimeSTime2, before2, true, timeStartEndTime);
				str[3] = GetAnchor(dtEventhsData, jtimeETime2, After2, false, timeAfterStartTime);
			}
			if (time3.Length == 2) {
				jtimeSTime3 = DateTime.Parse(date + " " + time3[0]);
				jtimeETime3 = DateTime.Parse(date + " " + time3[1]);
				if (jtimeSTime3 > jtimeETime3) jtimeETime3 = jtimeETime3.AddDays(1);
				ts = jtimeETime3 - jtimeSTime3;
				int timeTotal = ((int)ts.TotalMinutes) / 4;
				DateTime timeStartEndTime = jtimeSTime3.AddMinutes(timeTotal * 3);
				DateTime timeAfterStartTime = jtimeETime3.AddMinutes(-timeTotal * 3);
				str[4] = GetAnchor(dtEventhsData, jtimeSTime3, before3, true, timeStartEndTime);
				str[5] = GetAnchor(dtEventhsData, jtimeETime3, After3, false, timeAfterStartTime);
			}

			// With Time1 blank and TimeX set, slots 0 and 1 come from the TimeX range instead.
			if (time1.Length < 2 && time4.Length == 2) {
				jtimeSTime4 = DateTime.Parse(date + " " + time4[0]);
				jtimeETime4 = DateTime.Parse(date + " " + time4[1]);
				if (jtimeSTime4 > jtimeETime4) jtimeETime4 = jtimeETime4.AddDays(1);
				ts = jtimeETime4 - jtimeSTime4;
				int timeTotal = ((int)ts.TotalMinutes) / 4;
				DateTime timeStartEndTime = jtimeSTime4.AddMinutes(timeTotal * 3);
				DateTime timeAfterStartTime = jtimeETime4.AddMinutes(-timeTotal * 3);
				str[0] = GetAnchor(dtEventhsData, jtimeSTime4, before1, true, timeStartEndTime);
				str[1] = GetAnchor(dtEventhsData, jtimeETime4, After1, false, timeAfterStartTime);
			}
			//str[6]  当天最早的打卡时间值
			//str[7]  当天最晚的打卡时间值
			str[6] = GetAnchor(dtEventhsData, DateTime.Parse(date + " 00:00:00"), 0, true, DateTime.Parse(date + " 23:59:59"));
			str[7] = GetAnchor(dtEventhsData, DateTime.Parse(date + " 23:59:59"), 0, false, DateTime.Parse(date + " 00:00:00"));

			//验证锚点里的时间合理性，如果ETime1>=STime2 要调整为交换STime1和ETime1、STime2和ETime2
			//例：STime1：08:52  ETime1：18:10  STime2：08:58  ETime2：18:16
			if (str[1] != "" && str[2] != "") {
				// If segment 1's end lies after segment 2's start, the two are swapped. Slot 1
				// then becomes the latest event strictly between them, if there is one. For
				// example, with 08:52, 18:10, 08:58 and 18:16, slots 1 and 2 become 08:58 and
				// 18:10.
				DateTime timeAnchorEndTime1 = DateTime.Parse(str[1]);
				DateTime timeAnchorStartTime2 = DateTime.Parse(str[2]);
				if (timeAnchorEndTime1 > timeAnchorStartTime2) {
					str[1] = timeAnchorStartTime2.ToString(AcsSystem.AcsTime.TimeLongFormat);
					str[2] = timeAnchorEndTime1.ToString(AcsSystem.AcsTime.TimeLongFormat);
					var q = dtEventhsData.AsEnumerable().Where(t => DateTime.Parse(t["EventTime"].ToString()) > timeAnchorStartTime2 && DateTime.Parse(t["EventTime"].ToString()) < timeAnchorEndTime1).OrderByDescending(t => DateTime.Parse(t["EventTime"].ToString()));
					if (q.Count() > 0) str[1] = q.First()["EventTime"].ToString();
				}
			}
			if (str[3] != "" && str[4] != "") {
				// The same correction is applied between segment 2's end and segment 3's start.
				DateTime timeAnchorEndTime1 = DateTime.Parse(str[3]);
				DateTime timeAnchorStartTime2 = DateTime.Parse(str[4]);
				if (timeAnchorEndTime1 > timeAnchorStartTime2) {
					str[3] = timeAnchorStartTime2.ToString(AcsSystem.AcsTime.TimeLongFormat);
					str[4] = timeAnchorEndTime1.ToString(AcsSystem.AcsTime.TimeLongFormat);
					var q = dtEventhsData.AsEnumerable().Where(t => DateTime.Parse(t["EventTime"].ToString()) > timeAnchorStartTime2 && DateTime.Parse(t["EventTime"].ToString()) < timeAnchorEndTime1).OrderByDescending(t => DateTime.Parse(t["EventTime"].ToString()));
					if (q.Count() > 0) str[3] = q.First()["EventTime"].ToString();
				}
			}
			return str;
		}

		/// <summary>
		/// Picks one event time from dt. A start search (isWork) takes the earliest event from time
		/// minus dynamicTime up to dtime, inclusive. An end search takes the latest event after
		/// dtime up to time plus dynamicTime. The raw EventTime text is returned, or "" when none
		/// match.
		/// </summary>
		private static string GetAnchor(DataTable dt, DateTime time, int dynamicTime, bool isWork, DateTime dtime) {
			// 系统日期时间 dtime
			// 查询日期时间 time

			var q = dt.AsEnumerable();
			if (isWork) {
				q = dt.AsEnumerable().Where(t => DateTime.Parse(t["EventTime"].ToString()) <= dtime && DateTime.Parse(t["EventTime"].ToString()) >= time.AddMinutes(-dynamicTime)).OrderBy(t => DateTime.Parse(t["EventTime"].ToString()));
			} else {
				q = dt.AsEnumerable().Where(t => DateTime.Parse(t["EventTime"].ToString()) > dtime && DateTime.Parse(t["EventTime"].ToString()) <= time.AddMinutes(dynamicTime)).OrderByDescending(t => DateTime.Parse(t["EventTime"].ToString()));
			}
			string STime1 = "";
			if (q.Count() > 0) {
				STime1 = (q.First()["EventTime"]).ToString();
			}

			return STime1;
		}

		/// <summary>
		/// Collects the segment rows of one schedule in Item order. An unknown schedule gives an
		/// empty list.
		/// </summary>
		private static ArrayList GetDataRowAll(DataTable dt, string strTimeStandID) {
			ArrayList arrList = new ArrayList();
			var q = dt.AsEnumerable().Where(n => n["TimeStandID"].ToString() == strTimeStandID).OrderBy(n => n["Item"]);
			foreach (DataRow dr in q) {
				arrList.Add(dr);
			}
			return arrList;
		}

        /// <summary>
        /// 获取模型
        /// </summary>
        /// <param name="STime"></param>
        /// <param name="ETime"></param>
        /// <returns></returns>
		private static DataTable GetSchedulingModel(DateTime STime, DateTime ETime) {
			// Adds one row per day while STime is not after ETime, comparing full date-times. For
			// example, STime and ETime three days apart, both at midnight, give four rows.
			DataTable dt = CreateDataTableModel();
			while (STime <= ETime) {
				DataRow dr = dt.NewRow();
                //let 今天日期为yyy - mm - dd 模式
                dr["UserDateTime"] = STime.ToString(AcsSystem.AcsTime.TimeShortFormat);
                //Let 显示星期X
                dr["Week"] = DBUtil.GetWeek(STime);
                // Counters start at 0 so QueryInterval can add to them with ObjToInt. IsJR starts
                // false so days outside every IsJR interval read as false.
                dr["Late"] = 0;
                dr["LeaveEarly"] = 0;
                dr["Absenteeism"] = 0;
                dr["LateCount"] = 0;
                dr["LeaveEarlyCount"] = 0;
                dr["AbsenteeismCount"] = 0;
                dr["Overtime"] = 0;
                dr["OvertimeCount"] = 0;
                dr["WorkTime"] = 0;
                dr["Leave"] = 0;
                dr["KQcc"] = 0;
                dr["IsJR"] = false;
                STime = STime.AddDays(1);
                dt.Rows.Add(dr);
            }
			return dt;
		}

		/// <summary>
		/// DBNull gives false. Other values go through Convert.ToBoolean, which parses "True" and
		/// "False" text and throws on other strings, including "".
		/// </summary>
		private static bool ObjToBool(object o) {
			return System.Convert.IsDBNull(o) ? false : Convert.ToBoolean(o);
		}
		/// <summary>
		/// DBNull gives 0. Other values go through Convert.ToInt32, which parses numeric text and
		/// throws on other strings, including "".
		/// </summary>
		private static int ObjToInt(object o) {
			return System.Convert.IsDBNull(o) ? 0 : Convert.ToInt32(o);
		}

		private static string ObjToDateTimeHHmmss(object o) {
			// DBNull and "" both give "", so a missing anchor shows as a blank side in ClockTime.
			return string.IsNullOrEmpty(o.ToString()) ? "" : Convert.ToDateTime(o).ToString("HH:mm:ss");
		}

		/// <summary>
		/// Defines the day-row columns. Number counts from 1 by 1. Most columns are strings, so
		/// counters and flags are held as text and converted on every read.
		/// </summary>
		private static DataTable CreateDataTableModel() {
			DataTable dtNew = new DataTable("Data");
			DataColumn dc = new DataColumn("Number", Type.GetType("System.Int32"));
			dc.AutoIncrement = true;//设置自动增加
			dc.AutoIncrementSeed = 1;//起始为1
			dc.AutoIncrementStep = 1;//步长为1
			dc.AllowDBNull = false;//设置不允许为空
			dtNew.Columns.Add(dc);
			dtNew.Columns.Add("UserDateTime", Type.GetType("System.String"));
			dtNew.Columns.Add("Week", Type.GetType("System.String"));
			dtNew.Columns.Add("RestSource", Type.GetType("System.String"));
			dtNew.Columns.Add("Time1", Type.GetType("System.String"));
			dtNew.Columns.Add("Time2", Type.GetType("System.String"));
			dtNew.Columns.Add("Time3", Type.GetType("System.String"));
			dtNew.Columns.Add("TimeX", Type.GetType("System.String"));
			dtNew.Columns.Add("AloneSetUp", Type.GetType("System.String"));
			dtNew.Columns.Add("Source", Type.GetType("System.String"));
			dtNew.Columns.Add("Strategy", Type.GetType("System.String"));
			dtNew.Columns.Add("ClockTime1", Type.GetType("System.String"));
			dtNew.Columns.Add("ClockTime2", Type.GetType("System.String"));
			dtNew.Columns.Add("ClockTime3", Type.GetType("System.String"));
			dtNew.Columns.Add("Late", Type.GetType("System.String"));
			dtNew.Columns.Add("LeaveEarly", Type.GetType("System.String"));
			dtNew.Columns.Add("Absenteeism", Type.GetType("System.String"));
			dtNew.Columns.Add("LateCount", Type.GetType("System.String"));
			dtNew.Columns.Add("LeaveEarlyCount", Type.GetType("System.String"));
			dtNew.Columns.Add("AbsenteeismCount", Type.GetType("System.String"));
			dtNew.Columns.Add("Overtime", Type.GetType("System.String"));
			dtNew.Columns.Add("OvertimeCount", Type.GetType("System.String"));
			dtNew.Columns.Add("WorkTime", Type.GetType("System.String"));
			dtNew.Columns.Add("Leave", Type.GetType("System.String"));
			dtNew.Columns.Add("LeaveReason", Type.GetType("System.String"));
			dtNew.Columns.Add("LeaveApprove", Type.GetType("System.String"));
			dtNew.Columns.Add("LeaveIsWorkTime", Type.GetType("System.String"));
			dtNew.Columns.Add("LeaveSTime", Type.GetType("System.String"));
			dtNew.Columns.Add("LeaveETime", Type.GetType("System.String"));
			dtNew.Columns.Add("KQcc", Type.GetType("System.String"));
			dtNew.Columns.Add("KQccApprove", Type.GetType("System.String"));
			dtNew.Columns.Add("KQccIsWorkTime", Type.GetType("System.String"));
			dtNew.Columns.Add("KQccSTime", Type.GetType("System.String"));
			dtNew.Columns.Add("KQccETime", Type.GetType("System.String"));
			dtNew.Columns.Add("Notes", Type.GetType("System.String"));
			dtNew.Columns.Add("IsJR", Type.GetType("System.String"));
			dtNew.Columns.Add("QJID", Type.GetType("System.String"));
			dtNew.Columns.Add("CCID", Type.GetType("System.String"));
			dtNew.Columns.Add("TimeFieldID", Type.GetType("System.String"));
			dtNew.Columns.Add("KQSystemID", Type.GetType("System.String"));
			dtNew.Columns.Add("IsJB1", Type.GetType("System.String"));
			dtNew.Columns.Add("IsJB2", Type.GetType("System.String"));
			dtNew.Columns.Add("IsJB3", Type.GetType("System.String"));
			dtNew.Columns.Add("Ev1", Type.GetType("System.String"));
			dtNew.Columns.Add("Ev2", Type.GetType("System.String"));
			dtNew.Columns.Add("Ev3", Type.GetType("System.String"));
			dtNew.Columns.Add("before1", Type.GetType("System.String"));
			dtNew.Columns.Add("before2", Type.GetType("System.String"));
			dtNew.Columns.Add("before3", Type.GetType("System.String"));
			dtNew.Columns.Add("After1", Type.GetType("System.String"));
			dtNew.Columns.Add("After2", Type.GetType("System.String"));
			dtNew.Columns.Add("After3", Type.GetType("System.String"));
			dtNew.Columns.Add("Only2", Type.GetType("System.String"));
			dtNew.Columns.Add("IsnotWorkDay", Type.GetType("System.String"));
			dtNew.Columns.Add("AsField1", Type.GetType("System.String"));
			dtNew.Columns.Add("ASJBDay", Type.GetType("System.String"));
			dtNew.Columns.Add("Anchor1", Type.GetType("System.String"));
			dtNew.Columns.Add("Anchor2", Type.GetType("System.String"));
			dtNew.Columns.Add("Anchor3", Type.GetType("System.String"));
			dtNew.Columns.Add("Anchor4", Type.GetType("System.String"));
			dtNew.Columns.Add("Anchor5", Type.GetType("System.String"));
			dtNew.Columns.Add("Anchor6", Type.GetType("System.String"));
			dtNew.Columns.Add("AnchorMax", Type.GetType("System.String"));
			dtNew.Columns.Add("AnchorMin", Type.GetType("System.String"));
			dtNew.Columns.Add("CD_MM", Type.GetType("System.String"));
			dtNew.Columns.Add("JBCD_MM", Type.GetType("System.String"));
			dtNew.Columns.Add("JRCD_MM", Type.GetType("System.String"));
			dtNew.Columns.Add("EvCanCD", Type.GetType("System.String"));
			dtNew.Columns.Add("CDAsKG_MM", Type.GetType("System.String"));
			dtNew.Columns.Add("ZT_MM", Type.GetType("System.String"));
			dtNew.Columns.Add("JBZT_MM", Type.GetType("System.String"));
			dtNew.Columns.Add("JRZT_MM", Type.GetType("System.String"));
			dtNew.Columns.Add("EvCanZT", Type.GetType("System.String"));
			dtNew.Columns.Add("ZTAsKG_MM", Type.GetType("System.String"));
			dtNew.Columns.Add("CanKG", Type.GetType("System.String"));
			dtNew.Columns.Add("JBCanKG", Type.GetType("System.String"));
			dtNew.Columns.Add("JRCanKG", Type.GetType("System.String"));
			dtNew.Columns.Add("NotFullAsKG", Type.GetType("System.String"));
			dtNew.Columns.Add("EVCanKG", Type.GetType("System.String"));
			dtNew.Columns.Add("BeforeAsJB", Type.GetType("System.String"));
			dtNew.Columns.Add("AfterAsJB", Type.GetType("System.String"));
			dtNew.Columns.Add("NotWTAsJB", Type.GetType("System.String"));
			dtNew.Columns.Add("EvAsJB", Type.GetType("System.String"));
			dtNew.Columns.Add("HldAsJB", Type.GetType("System.String"));
			dtNew.Columns.Add("HldAsWorkDay", Type.GetType("System.String"));
			dtNew.Columns.Add("ResultType1", Type.GetType("System.String"));
			dtNew.Columns.Add("ResultType2", Type.GetType("System.String"));
			dtNew.Columns.Add("ResultType3", Type.GetType("System.String"));
			// The per-segment result columns written by SetResultType are Int32, unlike the string
			// day totals.
			dtNew.Columns.Add("WorkTime1", Type.GetType("System.Int32"));
			dtNew.Columns.Add("WorkTime2", Type.GetType("System.Int32"));
			dtNew.Columns.Add("WorkTime3", Type.GetType("System.Int32"));
			dtNew.Columns.Add("JB1", Type.GetType("System.Int32"));
			dtNew.Columns.Add("JB2", Type.GetType("System.Int32"));
			dtNew.Columns.Add("JB3", Type.GetType("System.Int32"));
			dtNew.Columns.Add("CD1", Type.GetType("System.Int32"));
			dtNew.Columns.Add("CD2", Type.GetType("System.Int32"));
			dtNew.Columns.Add("CD3", Type.GetType("System.Int32"));
			dtNew.Columns.Add("ZT1", Type.GetType("System.Int32"));
			dtNew.Columns.Add("ZT2", Type.GetType("System.Int32"));
			dtNew.Columns.Add("ZT3", Type.GetType("System.Int32"));
			dtNew.Columns.Add("KG1", Type.GetType("System.Int32"));
			dtNew.Columns.Add("KG2", Type.GetType("System.Int32"));
			dtNew.Columns.Add("KG3", Type.GetType("System.Int32"));
			dtNew.Columns.Add("CC1", Type.GetType("System.Int32"));
			dtNew.Columns.Add("CC2", Type.GetType("System.Int32"));
			dtNew.Columns.Add("CC3", Type.GetType("System.Int32"));
			dtNew.Columns.Add("QJ1", Type.GetType("System.Int32"));
			dtNew.Columns.Add("QJ2", Type.GetType("System.Int32"));
            dtNew.Columns.Add("QJ3", Type.GetType("System.Int32"));
			dtNew.Columns.Add("PoID", Type.GetType("System.Int32"));
			return dtNew;
		}
	}
}

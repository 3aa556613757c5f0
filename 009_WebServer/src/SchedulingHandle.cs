/*
 * Builds a day-by-day schedule table for a date range and lays shift times and holidays over it.
 * SchedulingShow makes one row per day through GetSchedulingModel. When the data set's first table
 * has rows, Compose fills the days each schedule entry covers from that entry's time rule rows in
 * the second table, cycling through them. It then stamps holiday source and strategy from the
 * third table. Days no entry covers keep only their date and week.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;

namespace WebServer
{
    public class SchedulingHandle
    {
        private Mediator mediator;

        public SchedulingHandle(Mediator _mediator)
        {
            mediator = _mediator;
        }

        public DataTable SchedulingShow(DataSet data, DateTime STime, DateTime ETime)
        {
            // Built before the try, so the caller gets at least the empty calendar even when
            // composing fails.
            DataTable dataNew = GetSchedulingModel(STime, ETime);
           
            try
            {
                // With no rows in the first table, the holiday table is not applied either.
                if (data != null && data.Tables[0].Rows.Count > 0)
                {
                    //把时间安排数据显示在模型中
                    return Compose(data, dataNew, STime);
                }
            }
            catch 
            { }

            // Compose writes into dataNew in place, so after an exception the rows already filled
            // stay filled in the returned table.
            return dataNew;
        }

        /// <summary>
        /// 把时间安排数据显示在模型中
        /// </summary>
        /// <param name="data"></param>
        /// <param name="newData"></param>
        /// <param name="STime"></param>
        /// <returns></returns>
        private static DataTable Compose(DataSet data, DataTable newData, DateTime STime)
        {
            DataTable dt = data.Tables[0];
            DataTable dt2 = data.Tables[1];
            DataTable dt3 = data.Tables[2];

            foreach (DataRow row in dt.Rows)
            {
                DateTime BeginDate = DateTime.Parse(row["BeginDate"].ToString());
                DateTime EndDate = DateTime.Parse(row["EndDate"].ToString());
                string TimeStandID = row["TimeStandID"].ToString();
                // listRow holds this entry's rule rows sorted by Item, and each day takes the next
                // one in turn.
                ArrayList listRow = GetDataRowAll(dt2, TimeStandID);
                int indexFirst = DBUtil.GetIndexFirst2(BeginDate, int.Parse(row["IndexFirst"].ToString()), STime, listRow.Count);
                // GetIndexFirst2's result is decremented before being used as a zero-based index
                // into listRow.
                indexFirst--;
                string kqSource = DBUtil.GetSource(row["KQObject"].ToString());
                foreach (DataRow row2 in newData.Rows)
                {
                    // Days are in ascending order, so the first day past EndDate ends this entry's
                    // walk.
                    if (DateTime.Parse(row2["DateTime"].ToString()) > EndDate)
                    {
                        break;
                    }

                    if (DateTime.Parse(row2["DateTime"].ToString()) >= BeginDate)
                    {
                        // A later schedule entry covering the same day overwrites what an earlier
                        // one wrote.
                        row2["Time1"] = ((DataRow)listRow[indexFirst])["Time1"];
                        row2["Time2"] = ((DataRow)listRow[indexFirst])["Time2"];
                        row2["Time3"] = ((DataRow)listRow[indexFirst])["Time3"];
                        row2["RestSource"] = kqSource + " " + row["TimeStandName"].ToString() + "-" + ((DataRow)listRow[indexFirst])["FieldName"].ToString();
                        row2["Source"] = Language.Current.Company;
                        row2["Strategy"] = Language.Current.CompanyStrategy;
                    }

                    // The index advances on every day, including days before BeginDate, so the
                    // cycle stays aligned with the calendar. Example: with 3 rule rows and a start
                    // index of 1, the days take rows 1, 2, 0, 1 and so on.
                    indexFirst++;
                    if (indexFirst >= listRow.Count)
                    {
                        indexFirst = 0;
                    }
                }
            }
            //假期
            foreach (DataRow row in dt3.Rows)
            {
                DateTime BeginDate = DateTime.Parse(row["BeginDate"].ToString());
                DateTime EndDate = DateTime.Parse(row["EndDate"].ToString());
                string kqSource = DBUtil.GetSource(row["KQObject"].ToString());
                string Strategy = row["PoName"].ToString();
                foreach (DataRow row2 in newData.Rows)
                {
                    if (DateTime.Parse(row2["DateTime"].ToString()) > EndDate)
                    {
                        break;
                    }

                    if (DateTime.Parse(row2["DateTime"].ToString()) >= BeginDate)
                    {
                        // Holidays are applied after all schedules and replace only Source and
                        // Strategy, keeping that day's shift times.
                        row2["Source"] = kqSource;
                        row2["Strategy"] = Strategy;
                    }
                }
            }

            return newData;
        }

        /// <summary>
        /// 获取时间规则中的所有数据
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="strTimeStandID"></param>
        /// <returns></returns>
        private static ArrayList GetDataRowAll(DataTable dt, string strTimeStandID)
        {
            ArrayList list = new ArrayList();
            // Item is compared as an int, so item 10 sorts after 9 rather than after 1.
            var result = from t in dt.AsEnumerable()
                         where (t["TimeStandID"].ToString() == strTimeStandID)
                         orderby int.Parse(t["Item"].ToString())
                         select t;
            foreach (DataRow row in result)
            {
                list.Add(row);
            }
            return list;
        }

        /// <summary>
        /// 把时间列表填充到datatble模型中
        /// </summary>
        /// <param name="STime"></param>
        /// <param name="ETime"></param>
        /// <returns></returns>
        private static DataTable GetSchedulingModel(DateTime STime, DateTime ETime)
        {
            DataTable dataNew = CreateDataTableModel();

            // ETime is included, and an STime later than ETime gives a table with no rows.
            while (STime <= ETime)
            {
                DataRow row = dataNew.NewRow();
                row["DateTime"] = STime.ToString(AcsSystem.AcsTime.TimeShortFormat);
                row["Week"] = DBUtil.GetWeek(STime);
                STime = STime.AddDays(1);
                dataNew.Rows.Add(row);
            }

            return dataNew;
        }

        /// <summary>
        /// 创建表模型
        /// </summary>
        /// <returns></returns>
        private static DataTable CreateDataTableModel()
        {
            DataTable dt = new DataTable("Data");

            DataColumn column = new DataColumn("Number", System.Type.GetType("System.Int32"));
            //设置自动递增  
            column.AutoIncrement = true;
            //设置自动增加的起始值  
            column.AutoIncrementSeed = 1;
            //设置每次增加的步长值  
            column.AutoIncrementStep = 1;
            //设置是否允许为 DBNull  
            column.AllowDBNull = false;

            //添加表的数据列  
            dt.Columns.Add(column);

            dt.Columns.Add("DateTime", System.Type.GetType("System.String"));
            dt.Columns.Add("Week", System.Type.GetType("System.String"));
            dt.Columns.Add("RestSource", System.Type.GetType("System.String"));
            dt.Columns.Add("Time1", System.Type.GetType("System.String"));
            dt.Columns.Add("Time2", System.Type.GetType("System.String"));
            dt.Columns.Add("Time3", System.Type.GetType("System.String"));
            // Created for the output but not filled by this class.
            dt.Columns.Add("AloneSetUp", System.Type.GetType("System.String"));
            dt.Columns.Add("Source", System.Type.GetType("System.String"));
            dt.Columns.Add("Strategy", System.Type.GetType("System.String"));

            return dt;
        }



    }
}

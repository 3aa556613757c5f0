/*
 * Reads the enabled holiday rows from THoliday.GetHolidayISEnableACList and turns the rows for one
 * controller group into APHolidayModel entries, each with an index and a from/to date range.
 */
using System;
using System.Data;
using System.Collections.Generic;
namespace WebServer
{
    public class  APHoliday
    {
      
        /// <summary>
        /// One holiday entry: index comes from the HolidayID column, and frmdate and todate come
        /// from FrmTime and ToTime.
        /// </summary>
        public class APHolidayModel
        {
            public byte index;
            public System.DateTime frmdate;
            public System.DateTime todate;
        }
        /// <summary>
        /// 取有效期内的节假日
        /// </summary>
        /// <returns></returns>
        public static List<APHolidayModel> GetAPHolidayModelList(byte group)
        {

            List<APHolidayModel> list = new List<APHolidayModel>();
            try
            {
                DataTable dt=THoliday.GetHolidayISEnableACList();

                APHolidayModel m;
            
                if(dt!=null)
                {
                    foreach (DataRow dataRow in dt.Rows)
                    {
                        // A group of 0 takes every row; any other group keeps only rows whose
                        // Group column equals it.
                        if (group == APExternal.ToByte(dataRow["Group"]) || group == 0)
                        {
                            m=new APHolidayModel();
                            m.index = APExternal.ToByte(dataRow["HolidayID"]);
                            m.frmdate = APExternal.ToDate(dataRow["FrmTime"],default(DateTime));
                            m.todate = APExternal.ToDate(dataRow["ToTime"], default(DateTime)); ;

                            list.Add(m);
                        }
                    }
                }
          
            }
            catch
            {
            }
            // Any exception stops the scan, and the entries gathered up to that point are returned
            // instead of an error.
            return list;
        }
    }
}

/*
 * Wraps table data in the JSON shape a layui table reads: code 0, an empty msg, count and data.
 * SetBaseTableListPage either slices one page out of a full table or, when a total count is given,
 * passes an already-paged table through. It then lets an optional callback and the
 * requestSerialCode rewrite adjust the returned rows.
 */
namespace AcsBS
{
    using AcsSystem;
    using System.Collections;
    using System.Data;

    ///<summary>layui帮助类</summary>
    public class layui
    {
        /// <summary>
        /// Callback that edits the rows of the returned page in place.
        /// </summary>
        public delegate void SetData(DataTable dt);
        public static string SetBaseTableList(DataTable data)
        {
            Hashtable hashtable = new Hashtable();
            hashtable["code"] = 0;
            hashtable["msg"] = "";
            hashtable["count"] = data.Rows.Count;
            hashtable["data"] = data;
            return APJson.Encode(hashtable);
        }
        /// <summary>
        /// layuiTable 分页
        /// </summary>
        /// <param name="data"></param>
        /// <param name="page"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
        public static string SetBaseTableListPage(DataTable data, int page = 1, int limit = 10,int count=0,SetData setData=null,bool isRequestSerialCode=false)
        {
          
            var newData = new DataTable();
            try
            {
                // A count of 0 means data holds every row and is paged here. Example: page 3 with
                // limit 10 keeps rows 20 to 29, so a 25-row table leaves 5. Page 0 becomes 1 and
                // limit 0 becomes 10.
                if (count == 0)
                {
                    if (page == 0)
                    {
                        page = 1;
                    }
                    if (limit == 0)
                    {
                        limit = 10;
                    }
                    newData = data.Clone();
                    int minCount = (page - 1) * limit;
                    int maxCount = minCount + limit;
                    for (var i = 0; i < data.Rows.Count; i++)
                    {
                        if (minCount <= i && i < maxCount)
                        {
                            newData.Rows.Add(data.Rows[i].ItemArray);
                        }
                    }
                }
                else
                {
                    // Given a count, data is taken to be one page already, and count is reported
                    // as the total.
                    newData = data;
                }
                if (setData != null)
                {
                    setData(newData);
                }
                if (isRequestSerialCode)
                {
                    SetQueryRequestSerialCode(newData);
                }
            }
            catch
            {

            }
            // Errors above are swallowed, so the reply still carries code 0 with whatever rows
            // were built.
            Hashtable hashtable = new Hashtable();
            hashtable["code"] = 0;
            hashtable["msg"] = "";
            hashtable["count"] = count == 0? data.Rows.Count:count;
            hashtable["data"] = newData;
            return APJson.Encode(hashtable);

        }
        public static string SetBaseTableListPageImport(ArrayList data, int page = 1, int limit = 10, int count = 0)
        {
       
            var newData = new DataTable();
            try
            {
                Hashtable hashtable = new Hashtable();
                hashtable["code"] = 0;
                hashtable["msg"] = "";
                // page and limit are not used, and count is sent as given.
                hashtable["count"] = count;
                hashtable["data"] = data;
                return APJson.Encode(hashtable);
            }
            catch
            {

            }
            return "";

        }
        private static void SetQueryRequestSerialCode(DataTable dt)
        {

            // Needs the requestSerialCode and IsFinish columns; without them the exception is
            // caught in SetBaseTableListPage. Each row's code is replaced: with the fixed success
            // text when it is empty and IsFinish is 1, and with an empty string otherwise.
            foreach (DataRow dr in dt.Rows)
            {
                var tempStr = "";
                //IsFinish为1时  requestSerialCode为空表示删除操作成功
                if (dr["requestSerialCode"].ToString() == "" && dr["IsFinish"].ToString() == "1")
                {
                    tempStr = "成功";
                }
                dr["requestSerialCode"] = tempStr;
            }
        }
    }
}

/*
 * Runs one batch with two SELECT statements, so the DataSet holds TKQTimeSystem rows in its first
 * table and TKQTimeField rows in its second.
 */
using AcsSystem;
using System.Data;

namespace WebServer.HttpCard.Acs.AcsTimeSystem
{
    class DAL_AcsTimeSystem
    {

        public static DataSet QueryAllTimeSystem()
        {
            string sql = "SELECT * FROM TKQTimeSystem SELECT * FROM TKQTimeField";
             return DBSys.Query(sql, null);
        }
    }
}

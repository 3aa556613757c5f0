/*
 * Deletes TPullCmd rows whose UpTime is earlier than the given time, formatted with
 * AcsTime.TimeLongFormat.
 */
using System;
using WebServer.ExternalData;

namespace WebServer.BaseTask.DAL
{
    class DAL_PullCmd
    {



       public void DeleteOverduePullCmd(DateTime time)
        {
            DBSys.Execute("DELETE FROM TPullCmd WHERE UpTime<'" + time.ToString(AcsSystem.AcsTime.TimeLongFormat) + "'");
        }
    }
}

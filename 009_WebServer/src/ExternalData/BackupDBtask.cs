/*
 * Runs scheduled and on-demand database backups. When backups are enabled in config or isOpen is
 * true, StartBackup starts a background loop that checks about once a minute whether the
 * configured run time has come. When it has, the loop calls OnceBackupDB and writes the next run
 * time back into the BackupDB config. times and interval are re-read on every pass, so config
 * edits take effect at the next check.
 */
using AcsSystem.APConfigHandle.BaseHandle;
using System;
using System.Collections;
using System.Threading;
using System.Threading.Tasks;
namespace WebServer.ExternalData
{
    public class BackupDBtask
    {
        /// <summary>
        /// Checked at the top of each pass; setting it false ends running loops at their next
        /// check, and setting it back to true does not restart them.
        /// </summary>
        public static bool Relaod = true;
        public static void StartBackup(bool isOpen = false)
        {
            if (AcsSystem.GlobalAPConfig.BackupDB.DataModel.OpenBackup == 1 || isOpen == true)
            {
                Task.Factory.StartNew(() =>
                {
                    // If times is empty when the task starts, the task ends at once and schedules
                    // nothing.
                    if (!string.IsNullOrEmpty(AcsSystem.GlobalAPConfig.BackupDB.DataModel.times))
                    {
                        while (true)
                        {
                            if (!Relaod)
                            {
                                return;
                            }
                            string strtime = AcsSystem.GlobalAPConfig.BackupDB.DataModel.times;
                            DateTime sttime = DateTime.Parse(strtime);
                            int interval = int.Parse(AcsSystem.GlobalAPConfig.BackupDB.DataModel.interval);
                            TimeSpan ts = sttime - DateTime.Now;
                            // Whole minutes until the run time, built from truncated TimeSpan
                            // parts, so 0 covers anything under a minute either side; e.g. 30
                            // seconds late gives 0 and the backup runs.
                            int differCount = ts.Days * 24 * 60 + ts.Hours * 60 + ts.Minutes;
                            if (differCount == 0)
                            {
                                bool r = BackupDBtask.OnceBackupDB();
                                // Only a successful backup advances times by one interval; after a
                                // failure, a later pass retries while still within the minute, or
                                // the catch-up branch moves the time on.
                                if (r)
                                {
                                    DateTime nextime = sttime.AddMinutes(interval);//当前类型时间  按间隔时间加间隔时间 得到最新时间
                                    string date = nextime.ToString(AcsSystem.AcsTime.TimeLongFormat);
                                    Hashtable hashtable = ((APConfigBase)AcsSystem.GlobalAPConfig.BackupDB).GetData();
                                    hashtable["times"] = date;
                                    ((APConfigBase)AcsSystem.GlobalAPConfig.BackupDB).SetData(hashtable);
                                }
                            }
                            else if (differCount < 0)//原来的时间对不上 设置为今天 推迟后的间隔时间;
                            {
                                differCount = Math.Abs(differCount);//取绝对值
                                // Rounds the lateness up to whole intervals: run time 08:00, now
                                // 10:05 and interval 60 give 125 minutes, 2.08, ceiling 3, so the
                                // next run becomes 11:00.
                                float nn = differCount / (float)interval;
                                double dd = Math.Ceiling(nn);//只入不舍
                                double intervalcurrent = dd * interval;
                                string date = sttime.AddMinutes(intervalcurrent).ToString(AcsSystem.AcsTime.TimeLongFormat);
                                Hashtable hashtable = ((APConfigBase)AcsSystem.GlobalAPConfig.BackupDB).GetData();
                                hashtable["times"] = date;
                                ((APConfigBase)AcsSystem.GlobalAPConfig.BackupDB).SetData(hashtable);
                            }
                            Thread.Sleep(59000);
                        }
                    }
                });
            }
        }
        /// <summary>
        /// 立即备份
        /// </summary>
        public static bool OnceBackupDB()
        {
            // Names the backup file by the current time to the second under the configured path;
            // an empty path or an exception, which is logged, gives false.
            try
            {
                if (!String.IsNullOrEmpty(AcsSystem.GlobalAPConfig.BackupDB.DataModel.path))
                {
                    string fileName = AcsSystem.GlobalAPConfig.BackupDB.DataModel.path + "/" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".bak";
                    bool r = UploadEvent.SQLHelper.ExcuteBackupDB(fileName);
                    return r;
                }
                return false;
            }
            catch (Exception ex)
            {
                BackupDBlog.SetLog(ex.Message);
                return false;
            }
        }
    }
}

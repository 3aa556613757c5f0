/*
 * Sets an expiry date, taken from a JSON request, on the employees who match a list of card
 * numbers. It then pushes those employee rows to every listed serial target through the mediator,
 * with action "0". SetDownload returns 1 once at least one employee has been sent, and 0 for empty
 * card or serial lists, no matching card, or any exception.
 */
using System;
using System.Collections;
using System.Web;
using WebServer.ExternalData.Model;
using AcsSystem;

namespace WebServer.ExternalData
{
    public class DownloadEmpExpires
    {
        /// <summary>
        /// 从json返回 级别
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static int SetDownload(string json)
        {
            try
            {
                MDownloadEmpExpires dayword = APJson.JsonToModel<MDownloadEmpExpires>(json);
                if (dayword != null)
                {
                    // Both lists must hold at least one entry, or nothing is sent and 0 is
                    // returned.
                    if (dayword.Cards == null || dayword.Cards.Count == 0)
                    {
                        return 0;
                    }
                    if (dayword.Serials == null || dayword.Serials.Count == 0)
                    {
                        return 0;
                    }
                    // If Expires cannot be read as a date, the current time is used, so the rows
                    // get an end date of now.
                    string date = APExternal.ToDate(dayword.Expires, DateTime.Now).ToString(AcsTime.TimeLongFormat);
                    ArrayList listCards = new ArrayList();
                    //循环采集器 卡号
                    foreach (var v in dayword.Cards)
                    {
                        uint outInt = 0;
                        // The parse normalizes the card text, so "00123" is looked up as "123".
                        // Text that isn't a valid unsigned number is looked up as "0".
                        uint.TryParse(v, out outInt);
                        Hashtable dr = MemoryTBHandle.VEmployee.GetEmpCardNo(outInt.ToString());
                        if (dr != null)
                        {
                            dr["EndDate"] = date;
                            listCards.Add(dr);
                        }
                    }
                    if (listCards.Count == 0)
                    {
                        return 0;
                    }
                    //循环串口
                    foreach (var v in dayword.Serials)
                    {
                        //0增加 1 是刪除
                        Mediator.GetMediator().SentEmpAcsData("0", v, listCards);
                    }
                    // Reaching this line means every serial entry was sent the same list of
                    // employee rows.
                    return 1;
                }
            }
            catch (Exception ex)
            {
            }
            return 0;
        }
    }
}

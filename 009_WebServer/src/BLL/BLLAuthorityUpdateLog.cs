/*
 * Builds a readable log entry for a change to an employee's access rights. It lists the names of
 * the access groups the employee holds now, then the names that match the new ID list. Current
 * names come from DAEmpAcsUp. New IDs are mapped to names through a dictionary built from every
 * row of DALAccess.QueryAllTACCESS. The text overload parses its strings and hands off to the
 * integer overload. Inside the integer overload, failures come back as the returned string instead
 * of being thrown.
 */
using AcsLanguage;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using WebServer.DAL;

namespace WebServer.BLL
{
    public class BLLAuthorityUpdateLog
    {
        public static string GetAuthorityUpdateString(int EmployeeID,List<string> newAcs)
        {
            List<int> acs = new List<int>();
            foreach (var item in newAcs)
            {
                // int.Parse sits outside any try here, so a non-numeric entry such as "12a" throws
                // FormatException to the caller instead of producing log text.
                acs.Add(int.Parse(item));
            }
            return GetAuthorityUpdateString(EmployeeID, acs);
        }
        /// <summary>
        /// 获取修改权限日志内容
        /// </summary>
        /// <param name="EmployeeID"></param>
        /// <param name="newAcs"></param>
        /// <returns></returns>
        public static string GetAuthorityUpdateString(int EmployeeID, List<int> newAcs)
        {
            try
            {
                DAEmpAcsUp dAEmpAcsUp = new DAEmpAcsUp();
                DataTable dataTable = dAEmpAcsUp.QueryEmpAcsAccessName(EmployeeID);
                DataTable oldAcs = DALAccess.QueryAllTACCESS();
                // A null result produces this fixed message in place of the log, and the caller
                // receives it as ordinary text.
                if (dataTable == null)
                    return "QueryEmpAcsAccessName函数查询数据库异常";

                List<string> newAcsNameList = new List<string>();
                List<string> oldAcsNameList = new List<string>();


                foreach (DataRow dr in dataTable.Rows)
                {

                    oldAcsNameList.Add(APExternal.ToString(dr["AccessName"], ""));
                }

                //权限ID和Name对应字典
                Dictionary<string, string> AcsIDNameDict = new Dictionary<string, string>();
                foreach (DataRow dr in oldAcs.Rows)
                {
                    // Assigning through the indexer means a repeated ACCESSID keeps the name from
                    // the last row instead of throwing.
                    AcsIDNameDict[APExternal.ToString(dr["ACCESSID"], "")] = APExternal.ToString(dr["AccessName"], "");
                }

                //查询新权限的Name
                foreach (var item in newAcs)
                {
                    // New IDs with no matching access row are skipped silently, so they never
                    // appear in the log.
                    if (AcsIDNameDict.ContainsKey(item.ToString()))
                    {
                        newAcsNameList.Add(AcsIDNameDict[item.ToString()]);
                    }

                }
                StringBuilder strLog = new StringBuilder();
                // The result has the form "old-label:[A][B],new-label:[C]"; an empty list leaves
                // just the label and colon.
                strLog.Append(ChangeLang.GetBackstageString("BLLEmpAcsUp5", "Backstage") + ":");
                foreach (string item in oldAcsNameList)
                {
                    strLog.Append("[" + item + "]");
                }
                strLog.Append("," + ChangeLang.GetBackstageString("BLLEmpAcsUp6", "Backstage") + ":");
                foreach (string item in newAcsNameList)
                {
                    strLog.Append("[" + item + "]");
                }
                return strLog.ToString();

            }
            catch (Exception ex)
            {
                // The full exception text, stack trace included, becomes the log content.
                return ex.ToString();
            }
        }
    }
}

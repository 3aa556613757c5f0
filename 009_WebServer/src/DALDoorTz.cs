/*
 * Lists door and lift time-zone rows from the VDoorTz and VLiftDoorTz views, restricted through
 * DALAccess.CheckAreaIDIn and optionally to a comma-separated door list. ToIdList turns that list
 * into numbers before it is placed in the IN clause.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace WebServer
{
    public class DALDoorTz
    {

        public static ArrayList GetAllOpenTZ(string UserID, string AreaSelect, string doorList)
        {
            // id>0 opens the where clause so the area and door fragments can be appended to it.
            string sql = @"select id,DoorID,DoorID as pid,Item, DoorTimeName as Name, FrmTime, ToTime, Week1, Week2,
                   Week3, Week4, Week5, Week6, Week7, Holiday, Indetify, EndDate,PassBack, [Month], [Group],
                   'bullet.png' as img from VDoorTz where (id>0)";
            sql += DALAccess.CheckAreaIDIn(UserID, AreaSelect);
            if (!string.IsNullOrEmpty(doorList))
                sql += " and (DoorID in(" + ToIdList(doorList) + "))";
            return DBSys.Select(sql, null);
        }

        /// <summary>
        /// Keeps only entries that parse as long, e.g. "3, x,,12" gives "3,12". With none left it
        /// returns "null", so DoorID in(null) matches no rows.
        /// </summary>
        private static string ToIdList(string list)
        {
            List<string> ids = new List<string>();
            foreach (string item in list.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                long value;
                if (long.TryParse(item.Trim(), out value))
                    ids.Add(value.ToString());
            }
            return ids.Count > 0 ? string.Join(",", ids) : "null";
        }

        public static ArrayList GetAllLiftOpenTZ(string UserID, string AreaSelect, string doorList)
        {
            // Same row shape as the door query, plus ControlID.
            string sql = @"select id,DoorID,DoorID as pid,Item, DoorTimeName as Name, FrmTime, ToTime, Week1, Week2,
                   Week3, Week4, Week5, Week6, Week7, Holiday, Indetify, EndDate,PassBack, [Month], [Group],
                   'bullet.png' as img,ControlID from VLiftDoorTz where (id>0)";
            sql += DALAccess.CheckAreaIDIn(UserID, AreaSelect);
            if (!string.IsNullOrEmpty(doorList))
                sql += " and (DoorID in(" + ToIdList(doorList) + "))";
            return DBSys.Select(sql, null);
        }

    }
}

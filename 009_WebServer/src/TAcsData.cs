/*
 * Builds packed door time-zone data (RDoorTZData) for one controller from access data loaded
 * through DALAccess. Construction loads an access tree, a door table and a lift table of access
 * rows per controller, and employee access rows. These are shared across calls until
 * SetPreparationData reloads them, except that employee rows are fetched again on every lookup.
 * MakeAcsData is the entry point. It expands an access id into its subtree through GetAccessTree
 * and GetAcsDataList, and keeps this controller's matching rows. For type 1 it also ORs lift
 * STDoor masks together, then passes everything to MakeOneAcsData, which packs the rows into
 * bitmasks.
 */
using NorleVo;
using AcsLanguage;
using AcsSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Util;

namespace WebServer
{
    public class TAcsData
    {
        private ArrayList accessTree;
        /// <summary>
        /// Door rows per controller, taken from table 0. If no data set ever had exactly two
        /// tables, this stays null and the lookups below fall into their catch and return empty
        /// lists.
        /// </summary>
        private DataTable AcsByCIdwithSel;
        /// <summary>
        /// Lift rows from table 1. Only MakeAcsData with type 1 reads them, to take each row's
        /// STDoor hex mask.
        /// </summary>
        private DataTable AcsByCIdwithSelLift;
        /// <summary>
        /// GetEmpAccessList overwrites this on every call, so the copy loaded here is replaced
        /// before it is filtered.
        /// </summary>
        private List<Hashtable> empAccess;

        /// <summary>
        /// Keyed by AccessNID. In MakeAcsData, a hit appends the stored rows directly and skips
        /// both the tree lookup and the lift STDoor merge.
        /// </summary>
        private Dictionary<string, ArrayList> acslistCache = new Dictionary<string, ArrayList>();

        public TAcsData()
        {
            // Loads data at construction, so MakeAcsData can run on a new instance without a
            // separate setup call.
            SetPreparationData();
        }

        /// <summary>
        /// 准备的数据
        /// </summary>
        public void SetPreparationData()
        {
            // Each call replaces the tree and the employee rows. The two tables are replaced only
            // when the data set has exactly two tables; otherwise they keep their previous values,
            // which are null the first time.
            accessTree = DALAccess.GetAccessTree();
            DataSet ds = DALAccess.GetAcsByCIdwithSel();
            empAccess = DALAccess.GetEmpAccess();

            if (ds != null && ds.Tables.Count == 2)
            {
                AcsByCIdwithSel = ds.Tables[0];
                AcsByCIdwithSelLift = ds.Tables[1];
            }
        }

        public void ClearCache()
        {
            acslistCache.Clear();
        }

        private ArrayList GetLinqAcsByCIdwithSel(string ControlID, string AcsSelect)
        {
            try
            {
                // AcsSelect is the id list built by GetAcsDataList. The Hashtable serves as a set:
                // its indexer returns null for a missing key, so the != null test below keeps only
                // rows whose AccessID is in the list.
                string[] acsselectlst = AcsSelect.Split(',');

                System.Collections.Hashtable hs = new System.Collections.Hashtable();
                foreach (string s in acsselectlst)
                {
                    hs[s] = 0;
                }

                // CopyToDataTable throws on an empty sequence. A filter that matches no rows still
                // throws there and lands in the catch, so the caller gets an empty list either
                // way.
                if (AcsByCIdwithSel.Rows.Count == 0)
                {
                    return new ArrayList();
                }
                var result = AcsByCIdwithSel.AsEnumerable()
                .Where(t => t["ControlID"].ToString() == ControlID && hs[t["AccessID"].ToString()] != null);

                DataTable linqDt = result.CopyToDataTable();

                ArrayList list = new ArrayList();
                // The rows make a round trip through APExternal.Encode and Decode and come back as
                // the ArrayList that callers walk as Hashtables indexed by column name.
                string json = APExternal.Encode(linqDt);

                list = APExternal.Decode(json) as ArrayList;
                return list;
            }
            catch (Exception ex)
            {
                return new ArrayList();
            }
        }

        /// <summary>
        /// Same filtering and conversion as GetLinqAcsByCIdwithSel, but over the lift table, so the
        /// STDoor column is available.
        /// </summary>
        private ArrayList GetLinqAcsByCIdwithSelLift(string ControlID, string AcsSelect)
        {
            try
            {
                string[] acsselectlst = AcsSelect.Split(',');

                System.Collections.Hashtable hs = new System.Collections.Hashtable();
                foreach (string s in acsselectlst)
                {
                    hs[s] = 0;
                }

                if (AcsByCIdwithSelLift.Rows.Count == 0)
                {
                    return new ArrayList();
                }
                var result = AcsByCIdwithSelLift.AsEnumerable()
                .Where(t => t["ControlID"].ToString() == ControlID && hs[t["AccessID"].ToString()] != null);
                DataTable linqDt = result.CopyToDataTable();

                ArrayList list = new ArrayList();
                string json = APExternal.Encode(linqDt);

                list = APExternal.Decode(json) as ArrayList;
                return list;
            }
            catch (Exception ex)
            {
                return new ArrayList();
            }
        }

        private List<Hashtable> GetEmpAccessList(string EmployeeID, string ControlID)
        {
            try
            {
                // Calls DALAccess.GetEmpAccess again rather than using the rows loaded by
                // SetPreparationData.
                empAccess = DALAccess.GetEmpAccess();
                // Keeps the employee's rows for this controller plus every row with empAcsType 0,
                // whatever its ControlID. A missing ControlID counts as an empty string and a
                // missing empAcsType as 0.
                var result = empAccess.Where(t => t["EmployeeID"].ToString() == EmployeeID && 
                (APExternal.ToString(t["ControlID"], "") == ControlID || (APExternal.ToInt(t["empAcsType"],0) == 0)));
                if (result.Count() > 0)
                {
                    List<Hashtable> list = result.ToList();
                    return list;
                }
                else
                {
                    // Logs when nothing matches; the empty list at the end is then returned.
                    ControllerDistributeLog.SetLog("GetEmpAccessList:0");
                }
            }
            catch (Exception ex)
            {
                ControllerDistributeLog.SetLog(ex.ToString());
            }
            return new List<Hashtable>();
        }


        // type{0:锁设置8字节，1:电梯16字节}
        public RDoorTZData MakeAcsData(int EmployeeID, string AcsID, string ControlID, int type = 0)
        {
            // Gathers matching door rows into list and, for type 1 only, an OR-combined STDoor
            // mask, then MakeOneAcsData turns both into the result. An exception during the lift
            // step is logged and leaves STDoor as merged so far.
            RDoorTZData ret = new RDoorTZData();
            string str = "";
            string STDoor = null;

            ArrayList list = new ArrayList();

            // A value of "-1" expands every access the employee holds. Any other value is treated
            // as one access group id, and EmployeeID is not used.
            if (AcsID == "-1")
            {
                //索要所有的acs
                List<Hashtable> emplist = GetEmpAccessList(EmployeeID.ToString(),ControlID);
                foreach (Hashtable hs in emplist)
                {
                    int empAcsType = APExternal.ToInt(hs["empAcsType"], 0);
                    if(empAcsType == 0)//门禁权限
                    {
                        string AccessNID = APExternal.ToString(hs["AccessNID"], "");
                        //区域时间段权限
                        if (acslistCache.ContainsKey(AccessNID))
                        {
                            list.AddRange(acslistCache[AccessNID]);
                        }
                        else
                        {
                            // str receives this AccessNID's subtree id list through ref, and the
                            // lift lookup just below reuses it.
                            ArrayList single = GetAcsDataList(AccessNID, ControlID, ref str);
                            list.AddRange(single);

                            if (str != "")
                            {
                                if (type == 1)
                                {
                                    try
                                    {
                                        ArrayList accessNIDLift = GetLinqAcsByCIdwithSelLift(ControlID, str);
                                        if (accessNIDLift.Count > 0)
                                        {
                                            foreach (Hashtable node in accessNIDLift)
                                            {
                                                // Only the row for this AccessNID supplies a mask,
                                                // and the first match ends the scan. Masks from
                                                // several access groups build up through
                                                // STDoorHandle.
                                                if (APExternal.ToString(node["AccessID"], "") == AccessNID)
                                                {
                                                    STDoor = STDoorHandle(STDoor, APExternal.ToString(node["STDoor"], ""));
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        WebServerLog.SetLog(string.Concat("MakeAcsData:", ex.ToString()));
                                    }
                                }
                            }
                        }
                    }
                    else if (empAcsType == 1)//人脸权限
                    {
                        // Rows of this kind go into list unchanged, and MakeOneAcsData reads
                        // DoorAddress, TzItem and Type from them with 0 as the fallback. Rows with
                        // other empAcsType values are skipped.
                        list.Add(hs);
                    }
                }
            }
            else
            {
                // For a single access group, list is replaced outright and the lift lookup matches
                // AcsID itself.
                list = GetAcsDataList(AcsID, ControlID, ref str);
                if (str != "")
                {
                    if (type == 1)
                    {
                        try
                        {
                            ArrayList accessNIDLift = GetLinqAcsByCIdwithSelLift(ControlID, str);
                            if (accessNIDLift.Count > 0)
                            {
                                foreach (Hashtable node in accessNIDLift)
                                {
                                    if (APExternal.ToString(node["AccessID"], "") == AcsID)
                                    {
                                        STDoor = STDoorHandle(STDoor, APExternal.ToString(node["STDoor"], ""));
                                        break;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            WebServerLog.SetLog(string.Concat("MakeAcsData:", ex.ToString()));
                        }
                    }
                }
            }

            ret = MakeOneAcsData(AcsID, list, STDoor);
            return ret;
        }

        private string STDoorHandle(string oldData, string newData)
        {
            // Merges two hex masks byte by byte with OR: old "0102" and new "0300" give bytes 03
            // 02. An empty old value takes the new one, equal strings pass through, and masks
            // whose byte lengths differ leave the old value unchanged.
            if (string.IsNullOrEmpty(oldData))
            {
                return newData;
            }
            if (oldData == newData)
            {
                return oldData;
            }

            byte[] databytes = APExternal.StrToHexByte(oldData);
            byte[] databytesnew = APExternal.StrToHexByte(newData);

            if (databytes.Length != databytesnew.Length)
            {
                return oldData;
            }

            for (int i = 0; i < databytes.Length; i++)
            {
                byte cur = databytes[i];
                byte newhx = databytesnew[i];
                cur |= newhx;
                databytes[i] = cur;
            }
            return (APExternal.HexByteToStr(databytes));
        }

        private ArrayList GetAcsDataList(string AcsID, string ControlID, ref string str)
        {
            // Expands AcsID to itself plus all descendants and hands their "id" values back to the
            // caller in str. It returns this controller's door rows for those ids after passing
            // them through TreeUtil.CloneClear. An empty id string gives an empty list.
            ArrayList ret = new ArrayList();
            ArrayList list = GetAccessTree(ControlID, AcsID);
            str = DBUtil.ArrayListToStr(list, "id");

            if (str != "")
            {
                ArrayList accessNID = GetLinqAcsByCIdwithSel(ControlID, str);
                ret = TreeUtil.CloneClear(accessNID, "id");
            }
            return ret;
        }

        private ArrayList GetAccessTree(string ControlID, string AcsId)
        {
            // Builds a fresh DataTree from the stored accessTree on every call. It flattens
            // AcsId's child nodes through APSystem.ToList and appends AcsId's own node last, so an
            // access with no children yields one element.
            DataTree doorTree = new DataTree("id", "pid", "children");
            doorTree.LoadList(accessTree);
            ArrayList list = doorTree.GetChildNodes(AcsId);
            ArrayList newlist = APSystem.ToList(list, AcsId, "children", "id", "pid");
            Hashtable hsSelf = doorTree.GetNode(AcsId);
            newlist.Add(hsSelf);
            return newlist;
        }

        private RDoorTZData MakeOneAcsData(string pAcsId, ArrayList list,string STDoor = null)
        {
            RDoorTZData ret = new RDoorTZData();

            try
            {
                // One 16-bit mask per door address, 0 to 3.
                ret.TZ = new ushort[4];
                if (!string.IsNullOrEmpty(STDoor))
                {
                    // A 16-character mask fills all eight lift bytes, reading from the right:
                    // "0102030405060708" gives LTZ1 = 0x08 and LTZ8 = 0x01.
                    if(STDoor.Length == 16)
                    {
                        ret.LTZ1 = Convert.ToByte(STDoor.Substring(14, 2), 16);
                        ret.LTZ2 = Convert.ToByte(STDoor.Substring(12, 2), 16);
                        ret.LTZ3 = Convert.ToByte(STDoor.Substring(10, 2), 16);
                        ret.LTZ4 = Convert.ToByte(STDoor.Substring(8, 2), 16);
                        ret.LTZ5 = Convert.ToByte(STDoor.Substring(6, 2), 16);
                        ret.LTZ6 = Convert.ToByte(STDoor.Substring(4, 2), 16);
                        ret.LTZ7 = Convert.ToByte(STDoor.Substring(2, 2), 16);
                        ret.LTZ8 = Convert.ToByte(STDoor.Substring(0, 2), 16);
                    }
                    else
                    {
                        // Any other length reads only the first eight characters into LTZ1 to
                        // LTZ4, again rightmost first, and zeroes LTZ5 to LTZ8. A string shorter
                        // than eight characters makes Substring throw, and the catch returns ret
                        // as filled so far.
                        ret.LTZ1 = Convert.ToByte(STDoor.Substring(6, 2), 16);
                        ret.LTZ2 = Convert.ToByte(STDoor.Substring(4, 2), 16);
                        ret.LTZ3 = Convert.ToByte(STDoor.Substring(2, 2), 16);
                        ret.LTZ4 = Convert.ToByte(STDoor.Substring(0, 2), 16);
                        ret.LTZ5 = 0;
                        ret.LTZ6 = 0;
                        ret.LTZ7 = 0;
                        ret.LTZ8 = 0;
                    }
                }

                // DoorAddress, Item and Type are overwritten for each row, so after the loop they
                // hold the last row's values.
                for (int i = 0; i < list.Count; i++)
                {
                    var item = (list[i] as System.Collections.Hashtable);
                    ret.DoorAddress = APSystem.ToByte(item["DoorAddress"], 0);
                    ret.Item = APSystem.ToByte(item["TzItem"], 0);
                    ret.Type = APSystem.ToByte(item["Type"], 0);
                    // Rows with DoorAddress 4 or above are ignored.
                    if (ret.DoorAddress < 4)
                    {
                        // Sets bit TzItem in that door's mask: DoorAddress 1 with TzItem 3 ORs 8
                        // into TZ[1]. A TzItem of 16 gives 65536, which Convert.ToUInt16 rejects
                        // with an exception, and the catch then returns the partial result.
                        ret.TZ[ret.DoorAddress] |= Convert.ToUInt16(1 << ret.Item);
                        // Bytes are repacked after each in-range row, so that row's Type decides
                        // the layout. Types 0, 10 and unknown values put TZ[0]'s low and high
                        // bytes into TZ1 and TZ2. Type 1 spreads TZ[0] and TZ[1] over TZ1 to TZ4.
                        // Type 2 takes only the low byte of each of the four door masks.
                        switch (ret.Type)
                        {
                            case 0:
                            case 10:
                                ret.TZ1 = Convert.ToByte(ret.TZ[0] & 255);
                                ret.TZ2 = Convert.ToByte((ret.TZ[0] >> 8) & 255);
                                break;
                            case 1:
                                ret.TZ1 = Convert.ToByte(ret.TZ[0] & 255);
                                ret.TZ2 = Convert.ToByte((ret.TZ[0] >> 8) & 255);
                                ret.TZ3 = Convert.ToByte(ret.TZ[1] & 255);
                                ret.TZ4 = Convert.ToByte((ret.TZ[1] >> 8) & 255);
                                break;
                            case 2:
                                ret.TZ1 = Convert.ToByte(ret.TZ[0] & 255);
                                ret.TZ2 = Convert.ToByte(ret.TZ[1] & 255);
                                ret.TZ3 = Convert.ToByte(ret.TZ[2] & 255);
                                ret.TZ4 = Convert.ToByte(ret.TZ[3] & 255);
                                break;
                            default:
                                ret.TZ1 = Convert.ToByte(ret.TZ[0] & 255);
                                ret.TZ2 = Convert.ToByte((ret.TZ[0] >> 8) & 255);
                                break;
                        }
                    }
                }

                return ret;
            }
            catch (Exception ex)
            {
                return ret;
            }
        }
    }
}

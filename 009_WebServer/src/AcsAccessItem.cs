/*
 * Maintains the door and lift items of an access group and sends the resulting changes to
 * controllers. SaveDataHandble compares the items selected on screen with those the group already
 * holds, saves new ones and deletes ones no longer selected. It then passes snapshots of the
 * controller pull view, taken before and after, to ControllerAddDistribute.
 * SaveDataLiftAcsTzIDTrees first packs each lift timezone's door flags into a hex string and saves
 * it, then runs the same comparison in lift mode. The Init methods add a single item to access
 * group 1.
 */
using System;
using System.Collections;
using System.Data;
using WebServer.ControllerDistribute;


namespace WebServer
{
    public class AcsAccessItem
    {
        /// <summary>
        /// Used only to read the group's current timezone items in SaveDataHandble.
        /// </summary>
        private Mediator mediator;
        public AcsAccessItem(Mediator mediator)
        {
            this.mediator = mediator;
        }
        /// <summary>
        /// 删除数据
        /// </summary>
        /// <param name="data">数据集data</param>
        /// <returns>是否成功 bool</returns>
        public  bool RemoveData(Hashtable data)
        {
            return DALAccess.RemoveAccessItems(data);
        }
        /// <summary>
        /// 获得列表数据
        /// </summary>
        /// <param name="data">数据集data</param>
        /// <returns>ArrayList</returns>
        public  ArrayList GetData(Hashtable data)
        {
            // data must contain AccessID; the items come from the MemoryTBHandle cache, not from
            // DALAccess.
            return MemoryTBHandle.AccessItems.GetCacheAccessItems(data["AccessID"].ToString());
        }

        /// <summary>
        ///     分配权限
        /// </summary>
        /// <param name="page">用户识记信息</param>
        /// <param name="acsID">权限ID</param>
        /// <param name="selist">门地址列表</param>
        /// <returns></returns>
        public string SaveData(APPage page, object acsID, object selist, object AreaSel)
        {
            return SaveDataHandble(page, acsID, selist, AreaSel, false);
        }

        /// <summary>
        /// 权限分配添加权限时同时下发对应的权限到数据库，在不点击访问权限分配的保存权限的情况下下发数据到数据库  (电梯权限处理)
        /// BUG14317
        /// </summary>
        /// <param name="page"></param>
        /// <param name="acsID"></param>
        /// <param name="selist"></param>
        /// <param name="AreaSel"></param>
        /// <param name="isLift"></param>
        /// <returns></returns>
        public string SaveDataHandble(APPage page, object acsID, object selist, object AreaSel, bool isLift = false)
        {
            WebServer.ControllerDistribute.DAControl daControl = new WebServer.ControllerDistribute.DAControl();

            int AcsID = APExternal.ToInt(acsID, 0);
            bool isFind;
            ArrayList alist = APExternal.ToArrayList(selist);
            string AcsSelect = AcsSystem.APSystem.GetAreaSelect(APExternal.ToString(AreaSel, ""));

            // The pull view is read before any change so it can be passed alongside the one read
            // afterwards.
            DataTable distable = daControl.QueryVPullEmpControl();

            //点击权限分配的保存权限的下发
            ArrayList arloadAccessTZ = mediator.GetAcsTzIDTrees(page.Userid, "", AcsID, "");

            // Selected entries whose id is not among the current items are saved as new items, and
            // null entries are skipped. Example: with current ids {a, b} and selected ids {b, c},
            // only c is saved.
            foreach (Hashtable rec in alist)
            {
                isFind = false;
                if (rec == null)
                    continue;
                foreach (Hashtable recTemp in arloadAccessTZ)
                {
                    if (APExternal.ToString(rec["id"], "") == APExternal.ToString(recTemp["id"], ""))
                    {
                        isFind = true;
                        break;
                    }
                }
                if (!isFind)
                {
                    Hashtable newrec = new Hashtable();
                    newrec["AccessID"] = AcsID.ToString();
                    newrec["DoorID"] = rec["DoorID"];
                    newrec["Item"] = rec["Item"];
                    // A missing ControlID becomes 0.
                    newrec["ControlID"] = APExternal.ToInt(rec["ControlID"],0);
                    if (isLift)
                    {
                        DALAccess.SaveLiftAccessItems(newrec);
                    }
                    else
                    {
                        DALAccess.SaveAccessItems(newrec);
                    }

                }

            }

            // Current items missing from the selection are deleted, such as a in the example
            // above. Lift mode skips type 0 items and door mode skips types 2 and 3, so each mode
            // deletes only its own kinds.
            foreach (Hashtable ht in arloadAccessTZ)
            {
                int atype = APExternal.ToInt(ht["AccessItemsType"], 0);
                if (isLift)//梯控只需要删除门时间模板和梯控类型
                {
                    if (atype == 0)
                        continue;
                }
                else//门控只需要删除门时间模板  门禁类型   报警类型
                {
                    if (atype == 2 || atype == 3)
                        continue;
                }


                isFind = false;
                foreach (Hashtable rec in alist)
                {
                    if (rec == null)
                        continue;
                    if (APExternal.ToString(ht["id"], "") == APExternal.ToString(rec["id"], ""))
                    {
                        isFind = true;
                        break;
                    }
                }
                if (!isFind)
                {
                    Hashtable newrec = new Hashtable();
                    newrec["ControlID"] = APExternal.ToInt(ht["ControlID"], 0);//补ControlID节省删除时间
                    newrec["DoorID"] = ht["DoorID"];
                    newrec["Item"] = ht["Item"];
                    newrec["id"] = AcsID.ToString();
                    DALAccess.RemoveAccessItemsOne(newrec);
                }
            }

            // The second snapshot is taken after all saves and deletes, and both are handed to
            // AddEmployeeDistribute with the AcsID; the method always returns an empty string.
            DataTable distable_temp = daControl.QueryVPullEmpControl();
            ControllerAddDistribute.AddEmployeeDistribute(null, distable, distable_temp, AcsID.ToString());
            return "";
        }

        /// <summary>
        /// 保存梯控时间模板目录树信息
        /// </summary>
        /// <param name="page">用户识记信息</param>
        /// <param name="acsID">权限ID</param>
        /// <param name="selist">时间模板ID列表</param>
        /// <param name="AreaSel">所属的区域列表</param>
        /// <param name="DoorTzListJosn">门时间模板列表</param>
        public string SaveDataLiftAcsTzIDTrees(APPage page, object acsID, object selist, object AreaSel, string DoorTzListJosn)
        {
            // A DoorTzListJosn that does not decode to a list skips the timezone step, but the
            // item comparison at the end still runs.
            ArrayList DoorTzs = APExternal.Decode(DoorTzListJosn) as ArrayList;
            if (DoorTzs != null)
            {
                foreach (Hashtable rec in DoorTzs)
                {

                    // Every "c" is removed from the id, e.g. "c5" becomes "5", and the result is
                    // stored as ControlID.
                    string doortzid = APExternal.ToString(rec["id"], "").Replace("c", "");
                    ArrayList doors = APExternal.ToArrayList(rec["DoorTZ"]);
                    string[] finalShort;
                    // 64 door flags give 8 byte slots; any other count gives 4.
                    if (doors.Count == 64)
                    {
                        finalShort = new string[8];
                    }
                    else
                    {
                        finalShort = new string[4];
                    }
                    int finalShortI = 0;
                    int bindex = 0;
                    byte btmp = 0x00;
                    // Each flag is written into bit position bindex, 1 to 8, of btmp. Every eighth
                    // flag closes the byte, which is stored as two uppercase hex digits such as
                    // "0A"; a final group of fewer than eight flags is not stored.
                    for (int i = 0; i < doors.Count; i++)
                    {
                        int binaryIndex = APExternal.ToInt(doors[i], 0);
                        bindex++;
                        btmp = APExternal.ByteToBitSet(btmp, bindex, binaryIndex);
                        if (bindex == 8)
                        {
                            bindex = 0;
                            finalShort[finalShortI] = btmp.ToString("X").PadLeft(2, '0');
                            btmp = 0x00;
                            finalShortI++;
                        }
                    }
                    string retdoortz = "";
                    // Slots are joined in reverse, so the byte from flags 1 to 8 ends up
                    // rightmost; 32 flags give an 8-character string.
                    foreach (string temp in finalShort)
                    {
                        retdoortz = temp + retdoortz;

                    }
                    // DoorID and Item are 0, and AccessID and ControlID are repeated in AccessID2
                    // and ControlID2 for DALAccess.SaveLiftAccessDoorTZ.
                    Hashtable data = new Hashtable();
                    data["AccessID"] = APExternal.ToInt(acsID, 0);
                    data["DoorID"] = 0;
                    data["Item"] = 0;
                    data["ControlID"] = doortzid;
                    data["STDoor"] = retdoortz;
                    data["AccessID2"] = APExternal.ToInt(acsID, 0);
                    data["ControlID2"] = doortzid;
                    DALAccess.SaveLiftAccessDoorTZ(data);

                }
            }
            // The timezone rows are saved before the lift item comparison and distribution run.
            return SaveDataHandble(page, acsID, selist, AreaSel, true);
        }

        /// <summary>
        /// 添加权限时默认权限组1时添加门
        /// </summary>
        /// <param name="rec"></param>
        /// <returns></returns>
        public string InitDoorAccess(Hashtable rec)
        {
            // Always targets access group 1 with ControlID 0; the lift variants below copy
            // ControlID from rec instead.
            Hashtable hs = new Hashtable();
            hs["AccessID"] = 1;
            hs["DoorID"] = rec["DoorID"];
            hs["Item"] = rec["Item"];
            hs["ControlID"] = 0;
            DALAccess.SaveAccessItems(hs);
            return "";
        }

        /// <summary>
        /// 添加权限时默认权限组1时添加电梯门
        /// </summary>
        /// <param name="rec"></param>
        /// <returns></returns>
        public string InitLiftDoorAccess(Hashtable rec)
        {
            Hashtable hs = new Hashtable();
            hs["AccessID"] = 1;
            hs["DoorID"] = rec["DoorID"];
            hs["Item"] = rec["Item"];
            hs["ControlID"] = rec["ControlID"];
            DALAccess.SaveLiftAccessItems(hs);
            return "";
        }


        /// <summary>
        /// 添加权限时默认权限组1时添加电梯门时间段
        /// </summary>
        /// <param name="rec"></param>
        /// <returns></returns>
        public string InitLiftDoorAccessTZ(Hashtable rec)
        {
            Hashtable hs = new Hashtable();
            hs["AccessID"] = 1;
            hs["DoorID"] = rec["DoorID"];
            hs["Item"] = rec["Item"];
            hs["ControlID"] = rec["ControlID"];
            // Also carries the packed door string STDoor, in the same field
            // SaveDataLiftAcsTzIDTrees fills.
            hs["STDoor"] = rec["STDoor"];
            DALAccess.SaveLiftAccessDoorTZ(hs);
            return "";
        }
    }
}

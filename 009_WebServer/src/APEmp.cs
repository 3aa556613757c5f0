/*
 * Manages employee records for an access-control server: lookup, paged search, key-conflict
 * checks, insert and update with audit logs, access-group assignment, spreadsheet and departure
 * imports, identity-card intake and photo storage. It also pushes employee data to door
 * controllers. Records travel as Hashtables keyed by column name. Storage goes through DALEmployee
 * and DALAccess, current records are read from the MemoryTBHandle caches, and jobs, departments,
 * access groups, logs and client broadcasts go through the injected Mediator. CheckEmp reports
 * conflicts with a flag where "error" true means the save may proceed, and the save paths branch
 * on that value. Controller downloads run on background tasks that reload the access cache and
 * prepare each listed controller before sending to any of them.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Policy;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Caching;
using System.Windows.Forms;
using static WebServer.MemoryTBHandle;
using WebServer.ControllerDistribute;
using AcsLanguage;
using WebServer.BaseTask.CustomizedTask.EmpUpdate;

namespace WebServer
{
    /// <summary>
    /// Holds no state besides the mediator, so results come from the arguments, the DAL classes,
    /// GlobalData and the shared MemoryTBHandle caches.
    /// </summary>
    public class APEmp : IEmployee
    {
        /// <summary>
        /// Shared collaborator for work outside this class: controller communication, department,
        /// job and access-group lookups and saves, logging, and broadcasting to web clients.
        /// </summary>
        Mediator mediator;
        public APEmp(Mediator mediator)
        {
            this.mediator = mediator;
        }

		/// <summary>
		/// 添加人员同步开始
		/// </summary>
		/// <param name="Emplist">人员信息</param>
		/// <param name="Controllist">控制器信息</param>
        public string SendEmpCards(object Emplist, object Controllist)
        {
            // Packs both raw arguments into one Hashtable for the worker and returns an empty
            // string at once. The download runs on a thread-pool task, so the caller learns
            // nothing of its outcome and is not told of an exception inside it.
            Hashtable pr = new Hashtable();
            pr["Emplist"] = Emplist;
            pr["Controllist"] = Controllist;
            Task.Factory.StartNew(() =>
            {
                ThSendEmpCards(pr);
            });
            return "";
        }

		/// <summary>
		/// 全部人员同步
		/// </summary>
		/// <param name="Emplist">人员信息</param>
        public string SendEmpALLCards(object Emplist)
        {
            // Same hand-off as SendEmpCards, but only the employee list is passed. The worker
            // loads the controllers itself, so the target is every controller that
            // DALHardware.QueryALLControl returns.
            Hashtable pr = new Hashtable();
            pr["Emplist"] = Emplist;
            Task.Factory.StartNew(() =>
            {
                ThSendALLEmpCards(pr);
            });
            return "";
        }


        /// <summary>
        /// 全部人员下发
        /// </summary>
        /// <param name="o">参数</param>
        private void ThSendALLEmpCards(object o)
        {
            // Expects the same JSON employee list as SendEmpCards. Each entry needs id and AcsID,
            // because GetEmployeeDownload reads both.
            Hashtable orp = o as Hashtable;
            object Emplist = orp["Emplist"];
            string EmpListData = APExternal.ToString(Emplist, "");
            ArrayList emplist = APExternal.ToArrayList(EmpListData);

            // Targets all controllers known to the database rather than a list supplied by the
            // caller.
            ArrayList Controllist = DALHardware.QueryALLControl();
            // 从数据库查找要添加的人员
            ArrayList empDo = GetEmployeeDownload(emplist);
            foreach (Hashtable emp in empDo)
            {
                // Card numbers are rewritten in place through DBSys.GetWG34CardNo. The same
                // Hashtables then go to every controller below, so controllers receive the
                // converted value and not the stored one.
                emp["CardNo"] = DBSys.GetWG34CardNo(APExternal.ToString(emp["CardNo"], "0"));
            }
            // Photos are loaded only when mediator.GetIsFaceControl reports true for the
            // controller list. Otherwise PhotoBase64 stays unset, and SetEmployee later copies an
            // empty string for it.
            bool IsFace = mediator.GetIsFaceControl(Controllist);
            if (IsFace)
            {
                SetPhotoBase64(empDo);
            }

            mediator.ShowLog(APExternal.SetShowString(DateTime.Now, "ThSendALLEmpCards", "Start downloading"), (byte)0);

            //刷新人员缓存
            MemoryTBHandle.TAcsData.Load();//关联权限
            //设置驱动准备状态
            foreach (Hashtable item in Controllist)
            {
                mediator.SandDownloadPreparation(APExternal.ToString(item["Serial"], ""));
            }

            foreach (Hashtable item in Controllist)
            {
                string ControlID = APExternal.ToString(item["ControlID"], "");
                string Serial = APExternal.ToString(item["Serial"], "");
                // Every controller receives the same empDo list instance. Controllers are served
                // one after another on this single worker thread.
                mediator.SendEmpToControl(ControlID,Serial, empDo);
            }

        }

        /// <summary>
        /// Counterpart of ThSendALLEmpCards for a given list: the steps are identical, but the
        /// controllers come from the caller's JSON list, and each entry needs ControlID and Serial.
        /// </summary>
        private void ThSendEmpCards(object opr)
        {
            Hashtable or = opr as Hashtable;
            object Emplist = or["Emplist"];
            object Controllist = or["Controllist"];
            // Both arguments arrive as objects. They are turned into JSON text and then parsed
            // into lists of Hashtables.
            string EmpListData = APExternal.ToString(Emplist, "");
            string ControlListData = APExternal.ToString(Controllist, "");
            ArrayList emplist = APExternal.ToArrayList(EmpListData);
            ArrayList controllist = APExternal.ToArrayList(ControlListData);
            // 从数据库查找要添加的人员
            ArrayList empDo = GetEmployeeDownload(emplist);
            foreach (Hashtable emp in empDo)
            {
                emp["CardNo"] = DBSys.GetWG34CardNo(APExternal.ToString(emp["CardNo"], "0"));
            }
            // As in the all-controller path, Base64 photos are attached only when this controller
            // list includes face hardware.
            bool IsFace = mediator.GetIsFaceControl(controllist);
            if (IsFace)
            {
                SetPhotoBase64(empDo);
            }

            mediator.ShowLog(APExternal.SetShowString(DateTime.Now, "ThSendEmpCards", "Start downloading"), (byte)0);
			//刷新人员缓存
			MemoryTBHandle.TAcsData.Load();//关联权限
			//设置驱动准备状态
			foreach (Hashtable item in controllist)
            {
                mediator.SandDownloadPreparation(APExternal.ToString(item["Serial"], ""));
            }
            foreach (Hashtable item in controllist)
            {
                string ControlID = APExternal.ToString(item["ControlID"], "");
                string Serial = APExternal.ToString(item["Serial"], "");
                mediator.SendEmpToControl(ControlID,Serial, empDo);

            }
        }

        /// <summary>
        /// Fetches the download records for the requested employees in one query and stamps each
        /// with the AcsID from the request, replacing the value in the database row. Example: input
        /// [{id:5,AcsID:2},{id:9,AcsID:7}] builds "5,9,", trims it to "5,9", and the returned rows
        /// for 5 and 9 get AcsID "2" and "7".
        /// </summary>
        private ArrayList GetEmployeeDownload(ArrayList empList)
        {
            StringBuilder ids = new StringBuilder();
            // Maps employee id text to the requested AcsID. If an id is repeated, its last AcsID
            // wins.
            Hashtable hs = new Hashtable();
            foreach (Hashtable item in empList)
            {
                string EmployeeID = APExternal.ToString(item["id"], "0");
                hs[EmployeeID] = APExternal.ToString(item["AcsID"], "0");
                ids.Append(EmployeeID + ",");
            }
            // Drops the trailing comma. empList must be non-empty: for an empty list the length is
            // 0, Substring(0, -1) is called and it throws ArgumentOutOfRangeException.
            string idlist = ids.ToString().Substring(0, ids.ToString().Length - 1);
            ArrayList emparr = mediator.GetEmployeeDoByIdList(idlist);

            foreach (Hashtable item in emparr)
            {
                // The id of each returned row must appear in hs. A row whose id was not requested
                // gives a null lookup, and the ToString call then throws.
                item["AcsID"] = hs[item["id"].ToString()].ToString();
            }
            return emparr;
        }

        /// <summary>
        /// Adds a PhotoBase64 entry to each employee Hashtable in place, read through APPhoto by
        /// the stored PhotoName. An employee without PhotoName passes an empty name.
        /// </summary>
        private  void SetPhotoBase64(ArrayList emparr)
        {
            foreach (Hashtable item in emparr)
            {
                item["PhotoBase64"] = AcsSystem.APPhoto.GetEmployeePhotoBase64(APExternal.ToString(item["PhotoName"], ""));
            }
        }

        public string QueryEmployeeID(string strEmpID)
        {
            return DALEmployee.QueryEmployeeID(strEmpID);
        }


		/// <summary>
		/// 查询人员
		/// </summary>
		/// <param name="page">分页对象</param>
		/// <param name="DeptSelect">部门id</param>
		/// <param name="inside">是否只查在场人员</param>
		/// <param name="onlylogOff">是否只查离职人员</param>
		/// <param name="patchEmpCode">批量查询人员工牌号 中间逗号分割 最大长度2000</param>
        public string SearchEmps(APPage page, object DeptSelect, object inside, object onlylogOff, object patchEmpCode,int isDesc = 0)
        {
            // Combines several filters before the paged query: the area selection derived from
            // DeptSelect, the departments the user in page.Userid may see, the in-site and
            // departed flags, and patchCode, which is passed unchanged as comma-separated employee
            // codes. The resulting Hashtable is returned as JSON.
            string patchCode = APExternal.ToString(patchEmpCode, "");
            string strDeptSelect = AcsSystem.APSystem.GetAreaSelect(APExternal.ToString(DeptSelect,""));
            bool insideB = APExternal.ToBoolean(inside);
            bool onlylogOffB = APExternal.ToBoolean(onlylogOff);
            string doptList = mediator.GetUserDept(page.Userid);
            Hashtable Emps = DALEmployee.SearchEmpsByConditionPage(page, strDeptSelect, doptList, insideB, onlylogOffB, patchCode, isDesc);
            return APExternal.Encode(Emps);
        }
        /// <summary>
        /// Runs DALEmployee.ReInitID on a dedicated named thread and returns immediately. Callers
        /// get no completion signal, and a second call while one is still running starts another
        /// thread.
        /// </summary>
        public void ResetEmpID()
        {
            Thread ThreadresetID = new Thread(new ThreadStart(() =>
            {
                ToResetEmpID();
            }))
            {
                Name = "ResetEmpID"
            };
            ThreadresetID.Start();
        }
        private void ToResetEmpID()
        {
            DALEmployee.ReInitID();
        }
        /// <summary>
        /// Unlike SearchEmps, DeptSelect here is a list whose items are joined by
        /// APExternal.ObjToStr instead of being passed through GetAreaSelect. The user's department
        /// restriction still applies.
        /// </summary>
        public string SearchEmpSm(APPage page, object DeptSelect)
        {
            string strDeptSelect = "";
            ArrayList al = APExternal.ToArrayList(DeptSelect);
            strDeptSelect = APExternal.ObjToStr(al);
            string doptList = mediator.GetUserDept(page.Userid);
            Hashtable Emps = DALEmployee.SearchEmpSm(page, strDeptSelect, doptList);
            return APExternal.Encode(Emps);
        }
        public Hashtable GetEmp(string id)
        {
            var wa = DALEmployee.GetEmployeeById(id);
            return wa;
        }
        //获取微信人员
        public Hashtable GetWeChatEmp(APPage page)
        {
            return DALEmployee.GetWeChatEmp(page);
        }
        //绑定微信人员
        public string BindWechatID(object emp, object wechatEmp)
        {
            return DALEmployee.BindWechatID(emp, wechatEmp);
        }
        public Hashtable GetEmployeeDoById(string id)
        {
            return DALEmployee.GetEmployeeDoById(id);
        }

        #region Public - CheckEmp
        /// <summary>
        /// Shared body of the Check* methods below. Key names the column to match, id is passed to
        /// DALEmployee with the value, and both the boolean and any ID written back come from
        /// GetEmployeeIDByKey.
        /// </summary>
        private bool CheckEmpData(uint id, string Key, string Value, ref string ID)
        {
            return DALEmployee.GetEmployeeIDByKey(id, Key, Value, ref ID);
        }

        /// <summary>
        /// Blacklist counterpart of CheckEmpData. It returns only whether DALEmployee finds a match
        /// and writes no ID back.
        /// </summary>
        private bool CheckBlacklistData(uint id, string Key, string Value)
        {
            return DALEmployee.GetBlacklistIDByKey(id, Key, Value);
        }
        public bool CheckEmpQRCode(uint id, string QRCode)
        {
            return DALEmployee.GetEmployeeIDByQRCode(id, QRCode);
        }
        public bool CheckEmpCardno(uint id, string Card, ref string ID)
        {
            return CheckEmpData(id, "CardNo", Card, ref ID);
        }

        public bool CheckBlacklistPersonCode(uint id, string PersonCode)
        {
            return CheckBlacklistData(id, "PersonCode", PersonCode);
        }
        public bool CheckEmpPersonCode(uint id, string PersonCode, ref string ID)
        {
            return CheckEmpData(id, "PersonCode", PersonCode, ref ID);
        }

        public bool CheckEmpCode(uint id, string Code, ref string ID)
        {
            return CheckEmpData(id, "EmployeeCode", Code, ref ID);
        }
        #endregion

        public bool GetEmployeeByCondition(uint id, string Cardno, string Code, string PersonCode)
        {
            return DALEmployee.GetEmployeeByCondition(id, Cardno, Code, PersonCode);
        }


		/// <summary>
		/// 校验人员是否符合规则 若冲突 返回冲突原因 不冲突 则表示成功
		/// 当人员编码 卡号 ID冲突的是访客数据时，允许编辑，把编辑数据和原本该条数据合并
		/// </summary>
		/// <param name="id">人员编号</param>
		/// <param name="Cardno">人员卡号</param>
		/// <param name="Code">人员编码</param>
		/// <param name="PersonCode">人员ID</param>
		/// <param name="employeeid">员工数据库编号</param>
        private Hashtable CheckEmp(uint id, string Cardno, string Code, string PersonCode, ref string employeeid,bool isCheckBlack=true)
        {
            // Returns a Hashtable whose "error" is true when no conflict was found and the save
            // may proceed. When a conflict is found, "error" is false and "result" holds the JSON
            // of epr (error -6 plus the last message set); otherwise "result" is empty. Each
            // non-empty key is checked against the employee cache, and a later failing check
            // overwrites an earlier message. employeeid receives the EmployeeID of a visitor
            // record to merge into. Example: a PersonCode held by visitor 12, checked with id 0,
            // gives error true and employeeid "12".
            Hashtable epr = new Hashtable();
            bool b = true;
            string result = "";
            epr["error"] = -6;
            // The blacklist is checked first. A blacklisted PersonCode marks a conflict but does
            // not skip the cache check, so a merge target can still be reported alongside a
            // blacklist failure.
            if (APExternal.ToString(PersonCode, "") != "")
            {
                if (isCheckBlack)
                {
                    if (CheckBlacklistPersonCode(id, PersonCode))
                    {
                        epr["message"] = string.Format(Language.Current.BlackError, PersonCode);
                        b = false;
                    }
                }

                Hashtable em = MemoryTBHandle.VEmployee.GetEmployeeByCode("PersonCode", PersonCode, true);
                if (em.Count > 0)
                {
                    // A PersonCode hit has three outcomes: another non-visitor owns it (conflict),
                    // another visitor owns it (merge into that visitor), or it belongs to this
                    // same id and that record is a visitor (the merge target is the record
                    // itself). A hit on the same id that is not a visitor changes nothing.
                    if (APExternal.ToInt(em["EmployeeID"], 0) != id && APExternal.ToInt(em["isVisitor"], 0) != 1)//如果冲突的是访客数据，允许编辑，将要编辑的数据和访客合并
                    {
                        epr["message"] = string.Format(Language.Current.PersonCodeError, PersonCode);
                        b = false;
                    }
                    else if (APExternal.ToInt(em["EmployeeID"], 0) != id && APExternal.ToInt(em["isVisitor"], 0) == 1)
                    {
                        employeeid = APExternal.ToString(em["EmployeeID"], "");
                    }
                    else if (APExternal.ToInt(em["isVisitor"], 0) == 1)//如果冲突的是访客数据，允许编辑，将要编辑的数据和访客合并
                    {
                        employeeid = APExternal.ToString(em["EmployeeID"], ""); ;
                    }
                }
            }
            if (APExternal.ToString(Cardno, "") != "")
            {
                // For CardNo, any visitor hit becomes the merge target, including the edited
                // record itself, and a hit on another non-visitor is a conflict. If PersonCode and
                // CardNo both hit visitors, the CardNo one wins because it is written last.
                Hashtable em = MemoryTBHandle.VEmployee.GetEmployeeByCode("CardNo", Cardno, true);
                if (em.Count > 0)
                {
                    if (APExternal.ToInt(em["EmployeeID"], 0) != id && APExternal.ToInt(em["isVisitor"], 0) != 1)//如果冲突的是访客数据，允许编辑，将要编辑的数据和访客合并
                    {
                        epr["message"] = AcsLanguage.ChangeLang.GetBackstageString("CardError", this.GetType().Name, "");
                        b = false;
                    }
                    else if (APExternal.ToInt(em["isVisitor"], 0) == 1)//如果冲突的是访客数据，允许编辑，将要编辑的数据和访客合并
                    {
                        employeeid = APExternal.ToString(em["EmployeeID"], ""); ;
                    }
                }
            }
            if (APExternal.ToString(Code, "") != "")
            {
                // EmployeeCode has no visitor exception. Any owner other than id is a conflict,
                // even a visitor just chosen as merge target by PersonCode or CardNo.
                Hashtable em = MemoryTBHandle.VEmployee.GetEmployeeByCode("EmployeeCode", Code, true);
                if (em.Count > 0)
                {
                    if (APExternal.ToInt(em["EmployeeID"], 0) != id)
                    {
                        epr["message"] = string.Format(Language.Current.EmpCodeError, Code); ;
                        b = false;
                    }
                }
            }
            // The conflict JSON is built only when a check failed, so a passing result carries an
            // empty "result" string.
            if (!b)
            {
                result = APExternal.Encode(epr);
            }
            Hashtable rp = new Hashtable();
            rp["result"] = result;
            rp["error"] = b;
            return rp;
        }

        #region Public - GetEmp
        public Hashtable GetEmpCard(string card)
        {
            return GetEmpCardReal(card);
        }
        /// <summary>
        /// Looks the record up in the database by column. The public GetEmpData(string) overload
        /// near the end reads the cache instead.
        /// </summary>
        private Hashtable GetEmpData(string Key, string Value)
        {
            return DALEmployee.GetEmployeeByKey(Key, Value);
        }
        public Hashtable GetEmpCardReal(string card)
        {
            return GetEmpData("CardNo", card);
        }

        public Hashtable GetEmpPIN(string Pin)
        {
            return GetEmpData("Pin", Pin);

        }

        public Hashtable GetEmpCode(string code)
        {
            return GetEmpData("EmployeeCode", code);
        }

        public ArrayList GetEmpCodeList()
        {
            return DALEmployee.GetEmpCodeList();
        }

        public ArrayList GetEmpsToDownload()
        {
            return DALEmployee.GetEmployeeOrderById();
        }
        #endregion
        /// <summary>
        /// Maps an employee Hashtable onto an REmp. A null argument is treated as empty, which
        /// gives EmployeeID 0 and empty strings. For a missing key, Convert.ToDateTime and
        /// Convert.ToBoolean return DateTime.MinValue and false, but they throw on text they cannot
        /// parse.
        /// </summary>
        public REmp BuildEmp(Hashtable Emp)
        {
            if (Emp == null)
            {
                Emp = new Hashtable();
            }
            REmp rp = new REmp
            {
                EmployeeID = 0,
            };
            uint id = (uint)APExternal.ToInt(Emp["EmployeeID"], 0);
            rp.EmployeeID = id;
            rp.ACCESSID = APExternal.ToInt(Emp["ACCESSID"], 0);
            rp.EmpID = APExternal.ToString(Emp["EmpID"], "");
            rp.EmployeeCode = APExternal.ToString(Emp["EmployeeCode"], "");
            rp.EmployeeName = APExternal.ToString(Emp["EmployeeName"], "");
            rp.EnglishName = APExternal.ToString(Emp["EnglishName"], "");
            rp.CardNo = APExternal.ToString(Emp["CardNo"], "");
            rp.PersonCode = APExternal.ToString(Emp["PersonCode"], "");
            rp.Home = APExternal.ToString(Emp["Home"], "");
            rp.Phone = APExternal.ToString(Emp["Phone"], "");
            rp.Email = APExternal.ToString(Emp["Email"], "");
            rp.Car = APExternal.ToString(Emp["Car"], "");
            rp.DeptID = APExternal.ToInt(Emp["DeptID"], 0);
            rp.DeptName = APExternal.ToString(Emp["DeptName"], "");
            rp.JobID = APExternal.ToInt(Emp["JobID"], 0);
            rp.JobName = APExternal.ToString(Emp["JobName"], "");
            rp.AccessName = APExternal.ToString(Emp["AccessName"], "");
            rp.Note1 = APExternal.ToString(Emp["Note1"], "");
            rp.Note2 = APExternal.ToString(Emp["Note2"], "");
            rp.Note3 = APExternal.ToString(Emp["Note3"], "");
            rp.Note4 = APExternal.ToString(Emp["Note4"], "");
            rp.Note5 = APExternal.ToString(Emp["Note5"], "");
            rp.PhotoName = APExternal.ToString(Emp["PhotoName"], "");
            rp.Birthday = Convert.ToDateTime(Emp["Birthday"]);
            rp.EndDate = Convert.ToDateTime(Emp["EndDate"]);
            rp.Deleted = Convert.ToBoolean(Emp["Deleted"]);
            rp.EmpEnable = Convert.ToBoolean(Emp["EmpEnable"]);
            rp.Sex = APExternal.ToInt(Emp["Sex"], 0);
            return rp;
        }
        /// <summary>
        /// Assigns access groups to employees from JSON with three fields: arrAcsID
        /// (comma-separated group IDs, default "1"), empIDList (objects with id) and isCover
        /// (default 1). With isCover 1, existing assignments are deleted and replaced. With isCover
        /// 0, the groups are added to what already exists. A single group with isCover 1 is written
        /// to each employee's ACCESSID; several groups, or isCover 0, become per-employee rows.
        /// Returns "-1" for an empty list and "" otherwise.
        /// </summary>
        public string SaveEmpAcs(string json)
        {
            Hashtable jsonHash = APExternal.Decode(json) as Hashtable;
            string arrAcsID = APExternal.ToString(jsonHash["arrAcsID"], "");
            ArrayList empIDList = jsonHash["empIDList"] as ArrayList;
            int isCover = APExternal.ToInt(jsonHash["isCover"], 1);
            if (arrAcsID == "")
            {
                arrAcsID = "1";
            }
            if (empIDList == null || empIDList.Count == 0)
            {
                return "-1";
            }
            List<int> acsID = new List<int>();
            // Example: "3,x,5" keeps 3 and 5, because values that do not parse become 0 and only
            // positive IDs are kept. A value without a comma is parsed with default 1 and is not
            // filtered, so "0" yields group 0. The single-group branch below reads acsID[0], so
            // the list must not end up empty there.
            if (arrAcsID.Contains(","))
            {
                string[] arrStr = arrAcsID.Split(',');
                foreach (string aid in arrStr)
                {
                    int t = AcsSystem.APSystem.ToInt(aid, 0);
                    if (t > 0)
                    {
                        acsID.Add(t);
                    }
                }
            }
            else
            {
                acsID.Add(AcsSystem.APSystem.ToInt(arrAcsID, 1));
            }
            // Several groups, or adding with isCover 0, go through the per-employee row table.
            // Only a single group with replacement is written into the employee's own ACCESSID.
            bool IsExistsMore = acsID.Count > 1;

            if (isCover == 0)
            {
                IsExistsMore = true;
            }

            // Replacement mode: before any new data is written, each employee's change is logged
            // with the new group list and the old rows are removed. IsExistsMore is forwarded to
            // DeleteTEmpAccess.
            if (isCover == 1)
            {
                foreach (Hashtable emp in empIDList)
                {
                    int EmployeeID = APExternal.ToInt(emp["id"], 0);
                    string batRecord = WebServer.BLL.BLLAuthorityUpdateLog.GetAuthorityUpdateString(EmployeeID, acsID);
                    // curOne feeds only the log text and is read from the VEmployee cache by
                    // numeric EmployeeID.
                    var curOne = MemoryTBHandle.VEmployee.GetEmpDataEmployeeID(EmployeeID.ToString());
                    WebServer.Log.AuthorityUpdateLog.SetLog("SaveEmpAcs(" +
                                                      $"{AcsLanguage.ChangeLang.GetBackstageString("BLLEmpAcsUp12", "Backstage", "")}" +
                                                      $"-{AcsLanguage.ChangeLang.GetBackstageString("BLLEmpAcsUp13", "Backstage", "")})" +
                                                      $"_1-{AcsLanguage.ChangeLang.GetBackstageString("BLLEmpAcsUp2", "Backstage", "")}" +
                                                      $":{AcsLanguage.ChangeLang.GetBackstageString("BLLEmpAcsUp8", "Backstage", "")}{APExternal.ToString(curOne["CardNo"], "")}" +
                                                      $" {AcsLanguage.ChangeLang.GetBackstageString("BLLEmpAcsUp3", "Backstage", "")}" +
                                                      $":{APExternal.ToString(curOne["EmployeeName"], "")}" +
                                                      $" {AcsLanguage.ChangeLang.GetBackstageString("BLLEmpAcsUp9", "Backstage", "")}:" +
                                                      $"{APExternal.ToString(curOne["EmployeeCode"], "")}-{AcsLanguage.ChangeLang.GetBackstageString("BLLEmpAcsUp7", "Backstage", "")}{batRecord}");
                    //删除权限
                    DALAccess.DeleteTEmpAccess(EmployeeID, IsExistsMore);
                }
            }

            ArrayList empIDs = new ArrayList();


            if (IsExistsMore)
            {
                DataTable dtEmpAccess = GetEmpAccessTableStructure();
                DataTable dtnow = null;
                // In add mode the current assignment table is loaded once, so existing employee
                // and group pairs can be skipped below.
                if (isCover == 0)
                {
                    dtnow = DALAccess.QueryAllTEmpAccess();

                }
                foreach (Hashtable emp in empIDList)
                {

                    int employeeID = APExternal.ToInt(emp["id"], 0);
                    var curOne = MemoryTBHandle.VEmployee.GetEmpDataEmployeeID(employeeID.ToString());
                    // The employee's current ACCESSID is added to the list for this employee only,
                    // so the group they already hold is kept as a row; -1 is not added.
                    // empAcsAdded records the addition so it can be removed afterwards. Example:
                    // acsID [3,5] and ACCESSID 7 produce rows 3, 5 and 7, and the next employee
                    // starts again from [3,5].
                    int empAcsid = -1;//当前人员所关联的权限组
                    bool empAcsAdded = false;
                    if (curOne != null)
                    {
                        empAcsid = APExternal.ToInt(curOne["ACCESSID"], -1);
                        if (empAcsid != -1 && !acsID.Contains(empAcsid))
                        {
                            acsID.Add(empAcsid);
                            empAcsAdded = true;
                        }
                    }
                    // Each employee in this branch is passed -1 through UpdateEmpAcs after their
                    // current ACCESSID has been read above. The ID is collected for the cache
                    // refresh and controller distribution at the end.
                    DALAccess.UpdateEmpAcs(employeeID, -1); ;
                    empIDs.Add(employeeID);
                    foreach (int AccessNID in acsID)
                    {
                        if (isCover == 0)
                        {
                            // A linear query over the whole loaded table runs for each employee
                            // and group pair, and a pair already stored is skipped. Duplicate IDs
                            // in arrAcsID are not filtered by this check.
                            EnumerableRowCollection<DataRow> query =
                            from order in dtnow.AsEnumerable()
                            where APExternal.ToInt(order["EmployeeID"], 0) == employeeID
                            && APExternal.ToInt(order["AccessNID"], 0) == AccessNID
                            select order;
                            if (query.Count() > 0)
                            {
                                continue;
                            }
                        }
                        DataRow dtr = dtEmpAccess.NewRow();

                        dtr["EmployeeID"] = employeeID;
                        // All optional columns are first set to DBNull, so group rows carry no
                        // door data. AccessNID is then set, and Type 0 marks a group row, as
                        // opposed to the Type 1 door rows built in SaveEmpsByLayuiAccess.
                        dtr["AreaID"] = DBNull.Value;
                        dtr["DoorID"] = DBNull.Value;
                        dtr["DoorIndex"] = DBNull.Value;
                        dtr["TzItem"] = DBNull.Value;
                        dtr["AccessNID"] = DBNull.Value;
                        dtr["STDoor"] = DBNull.Value;

                        dtr["AccessNID"] = AccessNID;
                        dtr["Type"] = 0;//选择的是门禁
                        dtEmpAccess.Rows.Add(dtr);
                    }
                    if (empAcsAdded)
                    {
                        // Removes the temporarily added group so it does not carry over to the
                        // next employee.
                        acsID.RemoveAll(t => t == empAcsid);
                    }

                }

                // Every row for every employee is inserted in one InsertDoorTZ call after the
                // loop.
                DALAccess.InsertDoorTZ(dtEmpAccess);
            }
            else
            {
                // Single-group replacement: each employee's ACCESSID is set to the one group
                // through the overload below.
                int acsid = acsID[0];
                foreach (Hashtable emp in empIDList)
                {
                    int id = APExternal.ToInt(emp["id"], 0);
                    empIDs.Add(id);
                    SaveEmpAcs(id.ToString(), acsid);
                }
            }
            // Each changed employee is re-added to the VEmployee cache by GUID EmpID. Employees
            // not found in the cache are skipped.
            foreach (var wk in empIDs)
            {
                Hashtable wa = MemoryTBHandle.VEmployee.GetEmpDataEmployeeID(wk.ToString());
                if (wa != null)
                {
                    MemoryTBHandle.VEmployee.Add(APExternal.ToString(wa["EmpID"],""));
                }
            }
            // AddEmployeeDistribute receives the collected numeric IDs last, after the database
            // and cache have been updated.
            ControllerAddDistribute.AddEmployeeDistribute(empIDs, null, null, null);
            return "";
        }
        /// <summary>
        /// Overload used by the single-group branch. EmpID here is the numeric employee ID as text,
        /// not the GUID EmpID field.
        /// </summary>
        public void SaveEmpAcs(string EmpID, int AcsID)
        {
            DALEmployee.UpdateAcsIdByEmployeeId(EmpID, AcsID);
        }

        public bool UpdateEmpNoPhoto(Hashtable Emp, bool asNew)
        {
            return DALEmployee.UpdateEmpNoPhoto(Emp, asNew);
        }
        public bool UpdateEmpWithPhoto(Hashtable Emp, bool asNew)
        {
            return DALEmployee.UpdateEmpWithPhoto(Emp, asNew);
        }
        public string UpEmpPhotoName(string id, string filename)
        {
            return DALEmployee.UpdatePhotoNameById(id, filename);
        }
        /// <summary>
        /// Changes the caller's Hashtable: a missing or zero ACCESSID becomes 1 before insertion,
        /// so callers that read the same Hashtable afterwards see 1.
        /// </summary>
        public bool InsertEmp(Hashtable Emp)
        {
            if (APExternal.ToInt(Emp["ACCESSID"],0)==0) Emp["ACCESSID"] = 1;
            return DALEmployee.InsertEmployee(Emp);
        }
        public bool InsertAcsAndDoorTZ(DataTable list)
        {
            return DALAccess.InsertDoorTZ(list);
        }

        public void RemoveEmp(string EmpID)
        {
            DALEmployee.RemoveEmp(EmpID);
        }

        public void AddBlackListEmp(string EmpID,string user)
        {
            DALEmployee.AddBlackListEmp(EmpID, user);
        }

        public void RemoveEmpESD(string EmployeeID)
        {
            DALEmployee.RemoveEmpESD(EmployeeID);
        }
        /// <summary>
        /// Accepts comma-separated IDs. Each part is removed and logged separately, so a failure
        /// midway leaves the earlier ones removed. An empty argument returns without doing
        /// anything, and both paths return an empty string.
        /// </summary>
        public string Remove(object Id)
        {
            string EmpID = APExternal.ToString(Id, "");
            if (EmpID == "")
            {
                return "";
            }

            string[] arr = EmpID.Split(',');
            foreach (var v in arr)
            {
                RemoveEmp(v);
                DeleteLog.SetLog(AcsLanguage.ChangeLang.GetBackstageString("APEmp_Remove_Value1", "Backstage", "") + "：" + v + ",time：" + DateTime.Now.ToString());
            }
            return "";
        }

        /// <summary>
        /// Same comma-splitting as Remove, blacklisting each ID under the given user name, without
        /// a delete log.
        /// </summary>
        public string AddBlackList(object Id, string user)
        {
            string EmpID = APExternal.ToString(Id, "");
            if (EmpID == "")
            {
                return "";
            }

            string[] arr = EmpID.Split(',');
            foreach (var v in arr)
            {
                AddBlackListEmp(v, user);
            }
            return "";
        }

        /// <summary>
        /// Removes each comma-separated ID from the blacklist. An empty argument returns at once.
        /// </summary>
        public string RemoveBlcklist(object BlcklistId)
        {
            string EmpID = APExternal.ToString(BlcklistId, "");
            if (EmpID == "")
            {
                return "";
            }

            string[] arr = EmpID.Split(',');
            foreach (var v in arr)
            {
                DALEmployee.RemoveBlcklist(v);
            }
            return "";
        }
        /// <summary>
        /// Exceptions from the insert or the log are caught and recorded through SaveExceptLog.
        /// Callers such as SaveEmpsCards cannot tell success from failure.
        /// </summary>
        public void InsertEmpCard(Hashtable Emp)
        {
            try
            {
                DALEmployee.InsertEmployeeByCard(Emp);
                mediator.SaveLog(Language.Current.Emp_Add, true, new Hashtable(), Emp);
            }
            catch (Exception ex)
            {
                mediator.SaveExceptLog(Language.Current.Emp_Add, ex.Message);
            }
        }

        /// <summary>
        /// The old record is read before the update so the log can show old and new values. Emp
        /// must carry id; without it the ToString call throws into the catch below.
        /// </summary>
        public void UpdateEmpCard(Hashtable Emp, bool asNew)
        {
            try
            {
                Hashtable oldEmp = DALEmployee.GetEmployeeById(Emp["id"].ToString());
                DALEmployee.UpdateEmployeeByCard(Emp, asNew);
                mediator.SaveLog(Language.Current.Emp_Edit, true, oldEmp, Emp);
            }
            catch (Exception ex)
            {
                mediator.SaveExceptLog(Language.Current.Emp_Edit, ex.Message);
            }
        }
        public void UpdateEmpCard(string id, string newCard, string NewCode)
        {
            DALEmployee.UpdateEmployeeCardById(id, newCard, NewCode);
        }

        /// <summary>
        /// Only this variant looks up the editing user's department list and passes it to
        /// DALEmployee. The ALL variants pass department, job and free-text filters instead.
        /// </summary>
        public bool BatchEditEmps<T>(string type, string UserID, string IDSelect, T t)
        {
            string doptList = mediator.GetUserDept(UserID);
            return DALEmployee.EditEmpData(type, t, UserID, IDSelect, doptList);
        }

        public bool BatchEditALLEmps<T>(string type, T t, string UserID, string deptid, string jobid, string complex)
        {
            return DALEmployee.EditEmpAllData(type, t, UserID, deptid, jobid, complex);
        }


        public bool BatchEditByAcs<T>(string type, T t, string UserID, string deptid, string jobid, string complex,object acsList)
        {
            return DALEmployee.EditEmpAllDatabyAcs(type, t, UserID, deptid, jobid, complex, acsList);
        }
        /// <summary>
        /// Reverses the byte order of a 32-bit decimal card number. Example: 16909060 is
        /// 0x01020304; its bytes from low to high are 04 03 02 01, and the result is 0x04030201 =
        /// 67305985. Null or empty input returns "0". Non-numeric text or a value above
        /// uint.MaxValue makes Convert.ToUInt32 throw.
        /// </summary>
        public string GetReCard(string Cardno)
        {
            if (string.IsNullOrEmpty(Cardno)) return "0";
            uint _intVal = Convert.ToUInt32(Cardno);
            byte[] b = new Byte[4] { (byte)(_intVal & 0xFF), (byte)((_intVal >> 8) & 0xFF), (byte)((_intVal >> 16) & 0xFF), (byte)((_intVal >> 24) & 0xFF), };
            // Each product stays below 2^32 because every byte is at most 255, and the four
            // products occupy separate bytes, so the sum cannot overflow.
            uint num1 = ((uint)b[0]) * 0x1000000;
            uint num2 = ((uint)b[1]) * 65536;
            uint num3 = ((uint)b[2]) * 256;
            uint num4 = ((uint)b[3]);
            return (num1 + num2 + num3 + num4).ToString();

        }


        /// <summary>
        /// Looks up a third-party card record by the card's hexadecimal form. The decimal text is
        /// formatted as uppercase hex and padded to eight digits, so 255 becomes "FF" and then
        /// "000000FF". Parse failures and DAL exceptions both return an empty Hashtable, which
        /// GetDataFromThirdSys treats as no record.
        /// </summary>
        private Hashtable getXMCardNo(string Cardno)
        {
            if (string.IsNullOrEmpty(Cardno)) return new Hashtable();
            try
            {
                uint orig = Convert.ToUInt32(Cardno);
                String newCard = orig.ToString("X2");
                newCard = newCard.PadLeft(8, '0');
                return DALEmployee.getXMCard(newCard);
            }
            catch
            {
                return new Hashtable();
            }
        }

        /// <summary>
        /// 中国身份证
        /// </summary>
        public Hashtable AddChinaCard(DateTime Datetime, byte Reader, string Name, string Sex, string Nation, DateTime Birthday, string Address, string Pensoncode, string Dept, DateTime DateFrm, DateTime DateTo, byte[] photo, bool isVisitor = false, bool isBase64 = false)
        {
            // Creates an employee from identity-card data and returns the stored record, read back
            // from the cache by PersonCode. The identity number fills EmployeeCode, PersonCode and
            // QRCode, Nation goes to Note4, and access group 1 is set. If the insert fails, the
            // built Hashtable is returned. If anything throws, the error is logged and the partly
            // built Hashtable is returned.
            Hashtable Emp = new Hashtable();
            try
            {
                Emp["id"] = 0;
                Emp["EmpID"] = Guid.NewGuid().ToString();
				// A visitor whose identity number is already cached keeps that record's EmpID. Its
				// EmployeeID is passed as coverID, the same key that SaveEmps and the import fill
				// with a matching visitor's ID.
				if (isVisitor)
				{
                    Hashtable vdata= MemoryTBHandle.VEmployee.GetEmpPersonCodeData(Pensoncode);
                    if (vdata != null && vdata.Count > 0)
                    {
                        Emp["EmpID"]= APExternal.ToString(vdata["EmpID"], "");
                        Emp["coverID"]= APExternal.ToString(vdata["EmployeeID"], "");
                    }
                    Emp["isVisitor"] = 1;
				}
                Emp["EmployeeCode"] = Pensoncode;
                Emp["EmployeeName"] = Name;
                Emp["EnglishName"] = "";
                Emp["CardNo"] = "";
                Emp["pin"] = "";
                Emp["EmpEnable"] = true;
                Emp["Sex"] = APExternal.ToBooleanValueInt(Sex);
                Emp["Birthday"] = Birthday;
                Emp["PersonCode"] = Pensoncode;
                Emp["QRCode"] = Pensoncode;
                Emp["Home"] = Address;
                Emp["Phone"] = "";
                Emp["Email"] = "";
                Emp["Car"] = "";
                Emp["JobID"] = 0;
                Emp["DeptID"] = 0;
                Emp["RegDate"] = DateTime.Now;
                Emp["EndDate"] = DateTo;
                Emp["ACCESSID"] = 1;
                Emp["Note1"] = "";
                Emp["Note3"] = "";
                Emp["Note2"] = "";
                Emp["Note4"] = Nation;
                Emp["Note5"] = "";
                // isBase64 chooses how the bytes are stored: true writes them as a .jpg through
                // SaveEmpPhotoBytes, and false treats them as a .wlt image that is converted to
                // .bmp.
                if (photo != null && photo.Length != 0)
                {
					string PhotoName ="";
					if (isBase64)
					{
						PhotoName = this.SaveEmpPhotoBytes(photo);
					}
					else
					{
						PhotoName = this.SaveEmpwltPhotoBytes(photo);
					}
                    Emp["PhotoName"] = PhotoName;
                }
                if (InsertEmp(Emp))
                {
                    // Only a successful insert triggers the re-read. The cache lookup then
                    // replaces the locally built Hashtable.
                    Emp = this.GetEmpPersonCode(Pensoncode.ToString());
                }
                return Emp;

            }
            catch (Exception ex)
            {
                mediator.SaveSystemLog("AddChinaCard", ex.Message.ToString(), false);
                return Emp;
            }
        }
		/// <summary>
		/// Updates one column directly with parameterized SQL, matched by the GUID EmpID. The
		/// return value is whatever DBSys.Execute reports, and no cache is refreshed here.
		/// </summary>
		public bool  SetEmpNote1(string EmpID,string Note1)
		{
			string sql = "UPDATE TEmployee SET Note1 = @Note1 WHERE EmpID=@EmpID";
            Hashtable ht = new Hashtable();
            ht["EmpID"]= EmpID;
            ht["Note1"] = Note1;
            return DBSys.Execute(sql, ht);
		}
		//保存身份证照片 wlt类型
		private string SaveEmpwltPhotoBytes(byte[] value)
        {
            // Inputs shorter than 1000 bytes are rejected with an empty name and nothing is
            // written. Otherwise the bytes go to <GUID>.wlt in ProjectData\EmpPhoto under the
            // application base, and GetBmp converts that file. The returned name is <GUID>.bmp
            // whatever GetBmp reports; a result other than 1 is only logged.
            if(value.Length < 1000)
			{
                return "";
			}          
            string filename = "";
            try
            {
                string tempFile = System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
                string CompleteName = System.Guid.NewGuid().ToString();
                string inputname = CompleteName + ".wlt";
                filename = CompleteName + ".bmp";
                string fileName = $"{tempFile}{"ProjectData\\EmpPhoto\\" + inputname}";
                // The stream is closed before GetBmp runs, so the file is fully written when the
                // converter opens it by path.
                FileStream fs = File.Create(fileName);
                
                fs.Write(value, 0, value.Length);
                fs.Close();
                mediator.SaveSystemLog("SaveEmpwltPhotoBytes", "ok",false);
                int  ret=GetBmp(fileName, 2);//将wlt文件转成bmp照片保存
                if (ret != 1)
                {
                    mediator.SaveSystemLog("GetBmp", "result="+ ret.ToString(), false);
                }
                
                return filename;
            }
            catch (Exception ex)
            {
                mediator.SaveSystemLog("SaveEmpwltPhotoBytes", ex.Message.ToString(), false);
                return filename;
            }
        }

        /// <summary>
        /// Native converter from WltRS.dll, called with the full .wlt path and the integer argument
        /// passed above. A return of 1 is treated as success.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("WltRS.dll", EntryPoint = "GetBmp", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern int GetBmp(string pucPHMsg, int intf);

        //保存jpg照片
        private string SaveEmpPhotoBytes(byte[] value)
        {
            // Returns <GUID>.jpg in every case, including when value is empty (no file is written)
            // and when the write throws (the exception is swallowed). A caller may therefore store
            // a name that has no file behind it.
            string tempFile = System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            string filename = Guid.NewGuid().ToString() + ".jpg";
            string fileName = $"{tempFile}{"ProjectData\\EmpPhoto\\" + filename}";
            try
            {
                MemoryStream ms = new MemoryStream(value);
                if (value.Length != 0)
                {
                    using (FileStream fs = File.Create(fileName))
                    {
                        fs.Write(value, 0, value.Length);
                        fs.Close();
                    }
                }
            }
            catch { }
            return filename;
        }
        /// <summary>
        /// Reconciles a local employee (Emp, empty when none exists) with a third-party record
        /// (emp). With no third-party record, the local one is removed if it exists and an empty
        /// Hashtable is returned. A local record whose third-party status is 1 is returned with
        /// Deleted false and EmpEnable false. In every other case a fresh record is built from the
        /// third-party fields: it is inserted with its photo when there is no local record, or
        /// passed to UpdateEmpWithPhoto otherwise.
        /// </summary>
        private Hashtable GetDataFromThirdSys(Hashtable Emp,Hashtable emp, object Sex, string Nation, string  PensonCode, string Address, object Birthday)
        {
            bool IsAdd = Emp.Count == 0;
            if (emp.Count == 0)
            {
                if (!IsAdd) RemoveEmp(Emp["id"].ToString());
                return new Hashtable();
            }
            int status = APExternal.ToInt(emp["status"], 0);
            Emp["Deleted"] = false;
            Emp["EmpEnable"] = IsAdd;
            if (!IsAdd && status == 1) return Emp;
            Emp = new Hashtable();
            Emp["EmployeeID"] = 0;
            Emp["ACCESSID"] = 1;
            Emp["id"] = 0;
            Emp["EmpID"] = Guid.NewGuid().ToString();
            Emp["EmployeeCode"] = APExternal.ToString(emp["outid"], "");
            Emp["EmployeeName"] = APExternal.ToString(emp["name"], "");
            Emp["EnglishName"] = "";
            Emp["pin"] = "";
            Emp["Sex"] = Sex;
            Emp["Phone"] = "";
            Emp["Email"] = "";
            Emp["Car"] = "";
            Emp["JobID"] = 0;
            Emp["RegDate"] = DateTime.Now;
            Emp["ACCESSID"] = 1;
            Emp["Note1"] = "";
            Emp["Note3"] = "";
            Emp["Note2"] = "";
            Emp["Note4"] = Nation;
            Emp["Note5"] = "";
            // scardsnr is read as hexadecimal and stored as decimal text, so "00BC614E" becomes
            // "12345678".
            Emp["CardNo"] = Convert.ToInt64(APExternal.ToString(emp["scardsnr"], ""), 16).ToString();
            Emp["PersonCode"] = PensonCode;
            Emp["Home"] = Address;
            Emp["Birthday"] = Birthday;
            Emp["EndDate"] = Convert.ToDateTime(emp["nousedate"]);
            string deptName = APExternal.ToString(emp["dpname"], "");
            string parentClassName = APExternal.ToString(emp["dpname1"], "");
            string parentParentClassName = APExternal.ToString(emp["dpname2"], "");
            string big6 = APExternal.ToString(emp["dpname3"], "");
            // The department name and up to three ancestor names are passed to the mediator;
            // AddDept's result is stored as DeptID and GetDept1Name supplies DeptName.
            Emp["DeptID"] = mediator.AddDept(deptName, parentClassName, parentParentClassName, big6);
            Emp["DeptName"] = mediator.GetDept1Name(deptName, parentClassName, parentParentClassName, big6);
            if (IsAdd)
            {
                byte[] photo;
                // A photo that is present must be a byte array, or the cast throws. A missing
                // photo is saved as an empty array, which still yields a file name from
                // SaveEmpPhotoBytes.
                if (emp["Photo"] != null)
                    photo = (byte[])emp["Photo"];
                else photo = new byte[0];
                string PhotoName = SaveEmpPhotoBytes(photo);
                Emp["PhotoName"] = PhotoName;
                InsertEmp(Emp);
            }
            else UpdateEmpWithPhoto(Emp, false);
            return Emp;
        }
        /// <summary>
        /// 现代中国身份证
        /// </summary>
        public Hashtable PressXMChinaCard(Hashtable Emp, string PensonCode, string Sex, string Nation, DateTime Birthday, string Address)
        {
            // Sex must be text that Convert.ToBoolean accepts ("True" or "False" in any case);
            // otherwise FormatException reaches the caller. The third-party lookup uses the
            // identity number.
            Hashtable emp = DALEmployee.getXMPensonCode(PensonCode.ToString());
            return GetDataFromThirdSys(Emp, emp, Convert.ToBoolean(Sex),Nation, PensonCode, Address, Birthday);
        }
        /// <summary>
        /// 现代中国身份证
        /// </summary>
        public Hashtable PressXMCard(Hashtable Emp, string Card)
        {
            // The third-party card record supplies the identity number and sex. Address and nation
            // are passed empty, and the birthday passed is 25 years from now.
            Hashtable emp = getXMCardNo(Card);
            string PensonCode = APExternal.ToString(emp["idcardno"], "");
            return GetDataFromThirdSys(Emp, emp, emp["sex"], "", PensonCode, "", System.DateTime.Now.AddYears(25));
        }
        //人员是否可通行
        public bool EmpCanDown(bool Enable, DateTime EndTime, bool Deleted)
        {
            // A disabled or deleted employee gets false before EndTime is looked at.
            if (!Enable)
            {
                return false;
            }
            if (Deleted)
            {
                return false;
            }
            return Enable || EndTime > DateTime.Now;
        }

        /// <summary>
        /// Copies an employee Hashtable into a download record for a controller. A missing CardNo
        /// or pin becomes "0", and a missing EndDate falls back to date. A missing ACCESSID,
        /// Deleted or EmpEnable reads as 0 or false through Convert. Emp itself is also changed,
        /// because its ESDMode is replaced by the normalised value.
        /// </summary>
        public REmpDownload SetEmployee(REmpDownload vEmp, uint id, Hashtable Emp, DateTime date)
        {
            vEmp.EmployeeID = id;
            vEmp.ACCESSID = Convert.ToInt32(Emp["ACCESSID"]);
            vEmp.photo = APExternal.ToString(Emp["PhotoName"], "");
            vEmp.EmployeeName = APExternal.ToString(Emp["EmployeeName"], "");
            vEmp.CardNo = APExternal.ToString(Emp["CardNo"], "0");
            vEmp.pin = APExternal.ToString(Emp["pin"], "0");
            vEmp.China = APExternal.ToString(Emp["PersonCode"], "");
            vEmp.QRCode = APExternal.ToString(Emp["QRCode"], "");
            vEmp.phone = APExternal.ToString(Emp["Phone"], "");
            vEmp.EndDate = APExternal.ToDate(Emp["EndDate"], date);
            vEmp.Deleted = Convert.ToBoolean(Emp["Deleted"]);
            vEmp.EmpEnable = Convert.ToBoolean(Emp["EmpEnable"]);
            Emp["ESDMode"] = GetESDValue(Emp["ESDMode"]);
            vEmp.ESDMode = APExternal.ToString(Emp["ESDMode"], "");
            //头像转换
            vEmp.PhotoBase64 = APExternal.ToString(Emp["PhotoBase64"], "");
            vEmp.JobName = APExternal.ToString(Emp["JobName"], "");//岗位
            vEmp.GESDMode = APExternal.ToInt(Emp["GESDMode"], 0);//指纹加密
            vEmp.EmployeeCode = APExternal.ToString(Emp["EmployeeCode"], "");
            vEmp.EmpID = APExternal.ToString(Emp["EmpID"], "");
            vEmp.IsAdmin = APExternal.ToInt(Emp["IsAdmin"], 0);
            return vEmp;
        }

        /// <summary>
        /// Null or empty becomes "0,0,0,0", four zeros separated by commas. Any other value is
        /// passed through unchecked.
        /// </summary>
        private string GetESDValue(object o)
        {
            if (o == null)
            {
                return "0,0,0,0";
            }
            if (o.ToString() == "")
            {
                return "0,0,0,0";
            }
            return o.ToString();
        }

        /// <summary>
        /// Sets the card of a disabled or deleted employee to "0" in the caller's record. Only a
        /// disabled employee returns 0: a deleted but enabled one still returns 1, with card "0".
        /// Example: EmpEnable false gives card "0" and result 0.
        /// </summary>
        public byte SetEmpCard(ref REmpDownload vEmp)
        {
            byte Enable = (byte)1;
            if (!vEmp.EmpEnable)
            {
                vEmp.CardNo = "0";
                Enable = (byte)0;
            }
            if (vEmp.Deleted)
                vEmp.CardNo = "0";
            return Enable;
        }

        /// <summary>
        /// Saves card-only edits row by row. CardNo and EmployeeCode are trimmed, rows marked 1 by
        /// the state helpers are inserted and rows marked 2 are updated, and rows that CheckEmp
        /// reports as conflicting are skipped. PersonCode is passed empty, so no blacklist or
        /// identity check takes place. Returns an empty string whatever the outcome.
        /// </summary>
        public string SaveEmpsCards(System.Collections.ArrayList vData)
        {
            string result = "";

            string id = "";
            string state = "";
            string card = "";
            string code = "";
            int id0 = 0;
            ArrayList empList = (ArrayList)vData;
            foreach (Hashtable EmpHt in empList)
            {
                id = APExternal.ToString(EmpHt["id"], "");
                state = APExternal.ToString(EmpHt["_state"], "edit");
                card = APExternal.ToString(EmpHt["CardNo"], "").Trim();
                code = APExternal.ToString(EmpHt["EmployeeCode"], "").Trim();
                EmpHt["CardNo"] = card;
                EmpHt["EmployeeCode"] = code;

                id0 = APExternal.IsAdd(state);
                id0 = APExternal.IsEdit(state, id0);
                // New rows are checked as id 0, so any existing owner of the card or code counts
                // as another employee.
                id = id0 == 1 ? "0" : id;
                var s1 = CheckEmp(Convert.ToUInt32(id), card, code, "", ref result);

                if (APExternal.ToBoolean(s1["error"]))
                {
                    if (id0 == 1)
                    {
                        // new DateTime() is DateTime.MinValue (0001-01-01 00:00:00). The new GUID
                        // EmpID is assigned here, before the insert.
                        EmpHt["createtime"] = new DateTime();
                        EmpHt["EmpID"]=System.Guid.NewGuid().ToString();//插入guid
                        InsertEmpCard(EmpHt);
                    }
                    else if (id0 == 2)
                    {
                        UpdateEmpCard(EmpHt, false);
                    }
                }
            }
            return "";
        }

        #region 导入人员表格显示
        /// <summary>
        /// Imports spreadsheet rows in batches of size and reports progress to all web clients.
        /// Conflicts are checked against lookup tables built once from existing employees and
        /// extended as rows are accepted, so duplicates within the file are caught as well.
        /// Accepted rows become insert records; missing jobs, departments and access groups are
        /// created along the way. Each row's Result becomes the success or failure text, and index
        /// picks the batch whose per-code results are reported in detail.
        /// </summary>
        public void BatchSaveEmps(ref ArrayList rows, int index, int size)
        {
            try
            {
                int RowCount = rows.Count;
                ArrayList joblist = APExternal.ToArrayList(mediator.GetJobs());
                ArrayList DeptList = mediator.GetDept();
                ArrayList AccesseList = APExternal.ToArrayList(mediator.GetAccessList());
                ArrayList EmpCodeList = APExternal.ToArrayList(mediator.GetEmpCodeList());
                DataTable blackList = DALEmployee.GetBlacklist();
                Hashtable EmpCodes = new Hashtable();
                Hashtable CardNos = new Hashtable();
                Hashtable PersonCodes = new Hashtable();
                Hashtable BlackPersonCodes = new Hashtable();
                // Each existing employee's keys map to 0 for a regular employee, or to the
                // EmployeeID for a visitor; EmpCodeIsExist reads these as conflict or merge
                // target. The initial value 1 is overwritten on the first iteration.
                int visitorId = 1;//新增访客允许新增相同卡号

                foreach (Hashtable at in EmpCodeList)
                {
                    visitorId = 0;
                    if (APExternal.ToInt(at["isVisitor"], 0) == 1)
                    {
                        visitorId = APExternal.ToInt(at["EmployeeID"], 0);
                    }
                    EmpCodes[APExternal.ToString(at["EmployeeCode"], "0")] = visitorId;
                    CardNos[APExternal.ToString(at["CardNo"], "0")] = visitorId;
                    PersonCodes[APExternal.ToString(at["PersonCode"], "0")] = visitorId;
                }
                // Blacklisted identity numbers are kept in a separate table with value 1. Any row
                // carrying one fails, whatever its other keys.
                foreach (DataRow dt in blackList.Rows)
                {
                    BlackPersonCodes[APExternal.ToString(dt["PersonCode"].ToString(), "0")] = 1;
                }
                var ldp = mediator.GetESDMode();
                ArrayList aract = new ArrayList();
                ArrayList dt1 = new ArrayList();

                for (int i = 0; i < rows.Count; i++)
                {
                    Hashtable r = (Hashtable)(rows[i]);
                    Hashtable at = new Hashtable();
                    string code = APExternal.ToString(r["EmployeeCode"], "");
                    string cardno = APExternal.ToString(r["CardNo"], "");
                    string personCode = APExternal.ToString(r["PersonCode"], "");
                    //获取需要覆盖的人员ID
                    int employeeid = 0;
                    // employeeid comes back non-zero when the row matches visitor records, and it
                    // becomes the insert's coverID.
                    if (EmpCodeIsExist(ref EmpCodes, ref CardNos, ref PersonCodes,BlackPersonCodes, code, cardno, personCode, ref employeeid))
                    {
                        // A conflicting row adds a failure entry (error 1) to aract at once and is
                        // marked failed in rows. BatchInsert later skips such rows when lining
                        // records up with rows.
                        AddImpResult(ref aract, 1, code);
                        r["Result"] = Language.Current.Str_Fail;
                        rows[i] = r;
                    }
                    else
                    {
                        at["EmployeeCode"] = r["EmployeeCode"];
                        at["EmployeeName"] = r["EmployeeName"];
                        at["PhotoName"] = r["PhotoName"];
                        // Only the three spellings 女, Female and female map to 1; anything else,
                        // including a blank, becomes 0.
                        if (APExternal.ToString(r["Sex"], "") == "女" || APExternal.ToString(r["Sex"], "") == "Female" || APExternal.ToString(r["Sex"], "") == "female") at["Sex"] = 1; else at["Sex"] = 0;
                        at["JobID"] = GetJobID(ref joblist, APExternal.ToString(r["JobName"], ""));
                        at["CardNo"] = r["CardNo"];
                        at["QRCode"] = r["QRCode"];
                        at["DeptID"] = GetDepID(ref DeptList, r);
                        at["ACCESSID"] = GetAccessID(ref AccesseList, APExternal.ToString(r["AccessName"], ""));
                        at["EmpEnable"] = 1;
                        at["BeKQ"] = 0;
                        at["Deleted"] = 0;
                        at["Leave"] = 0;
                        at["MapVisible"] = 1;
                        at["ShowCardNo"] = 1;
                        at["Home"] = APExternal.ToString(r["Home"], "");
                        // A missing EndDate or Birthday defaults to now through APExternal.ToDate,
                        // and both are stored as text in AcsTime.TimeLongFormat. MaxCardTimes
                        // defaults to 1000 and CardTimesNow to 0.
                        at["EndDate"] = APExternal.ToDate(r["EndDate"], DateTime.Now).ToString(AcsSystem.AcsTime.TimeLongFormat); ;
                        at["MaxCardTimes"] = APExternal.ToInt(r["MaxCardTimes"], 1000);
                        at["CardTimesNow"] = APExternal.ToInt(r["CardTimesNow"], 0);
                        at["Phone"] = r["Phone"];
                        at["PersonCode"] = r["PersonCode"];
                        at["Birthday"] = APExternal.ToDate(r["Birthday"], DateTime.Now).ToString(AcsSystem.AcsTime.TimeLongFormat);
                        at["imgUrl"] = APExternal.ToString(r["imgUrl"], "");
                        at["RegDate"] = DateTime.Now;
                        if (employeeid != 0)
                        {
                            at["coverID"] = employeeid;
                        }
                        string ESDValue = APExternal.ToString(r["ESDName"], "");
                        if (ESDValue == "")
                        {
                            at["ESDMode"] = "0";
                        }
                        else
                        {
                            try
                            {
                                // ESDName is matched by Name in the mode table from
                                // mediator.GetESDMode. Single quotes are doubled so the name can
                                // sit inside the filter's string literal. An unknown name or a
                                // filter error falls back to "0".
                                DataRow[] drs = ldp.Select("Name='" + ESDValue.Replace("'", "''") + "'");
                                if (drs.Length != 0)
                                    at["ESDMode"] = drs[0]["Number"];
                                else
                                    at["ESDMode"] = "0";
                            }
                            catch (Exception ex)
                            {
                                at["ESDMode"] = "0";
                            }

                        }
                        dt1.Add(at);
                    }
                    // Flush point: after every size-th row and after the last row. Example: 120
                    // rows with size 50 flush after rows 50, 100 and 120, with counts 50, 100 and
                    // 120.
                    if ((i + 1) % size == 0 || (i + 1) == RowCount)
                    {
                        BatchInsert(dt1, ref rows, i + 1, size, index, ref aract, RowCount);
                    }
                }
                // The closing message reports 100 percent and carries any failure entries added
                // after the last flush.
                Hashtable h = new Hashtable();
                h.Add("type", 1);
                h.Add("data", APExternal.Encode(aract));
                h.Add("percent", "100");
                aract.Clear();
                string userData = APExternal.Encode(h);
                string str = mediator.buildStr2Send("", "Event", userData);
                mediator.send2AllClient(str, 0);
            }
            catch (Exception ex)
            {

                // An exception anywhere in the import is logged to the WebSocket log, and the
                // closing 100-percent message is not sent.
                WebSocketLog.SetLog("导入人员：" + ex.Message);


            }
        }
        /// <summary>
        /// Inserts one batch and reports it. count is the number of rows processed so far, and crow
        /// starts at the first row of this batch: count 120 with size 50 gives 120 - 20 = 100, and
        /// count 100 gives 100 - 50 = 50. Rows already marked failed are stepped over, so each
        /// record in d1 lines up with the row it came from. batret becomes 0 only if the loop ends
        /// without an exception. Send2Client runs in finally either way, and the exception itself
        /// is dropped.
        /// </summary>
        private void BatchInsert(ArrayList d1, ref ArrayList rows, int count, int size, int index, ref ArrayList result, int total)
        {
            int batret = 1;
            int crow = count - (count % size == 0 ? size : count % size);
            try
            {
                foreach (Hashtable at in d1)
                {
                    while (crow < count && APExternal.ToString(((Hashtable)rows[crow])["Result"], "") == Language.Current.Str_Fail)
                    {
                        crow++;
                    }
                    // A record flagged error fails its row without an insert. BatchSaveEmps does
                    // not set this key, so InsertEmp runs for the records it builds.
                    if (APExternal.ToBoolean(at["error"]))
                    {
                        Hashtable r = (Hashtable)rows[crow];
                        r["Result"] = Language.Current.Str_Fail;
                    }
                    else
                    {
                        bool IsSuccess = InsertEmp(at);
                        if (!IsSuccess)
                        {

                            Hashtable r = (Hashtable)rows[crow];
                            r["Result"] = Language.Current.Str_Fail;
                        }
                    }
                    crow++;
                }
                batret = 0;
            }
            catch (Exception e)
            {
            }
            finally
            {
                Send2Client(d1, ref rows, count, size, index, ref result, total, batret, 1);
            }

        }
        
        /// <summary>
        /// Finishes a batch for the web clients. Rows in the batch that have not already failed get
        /// the success text when batret is 0, or the failure text otherwise. Per-code results are
        /// added for the batch chosen by index, and the result list is sent as an Event with a
        /// progress percentage. result and d1 are then cleared, which is how the callers' batch
        /// lists start empty for the next batch. type is 1 from the import and 0 from the departure
        /// import.
        /// </summary>
        private void Send2Client(ArrayList d1, ref ArrayList rows, int count, int size, int index, ref ArrayList result, int total, int batret, int type)
        {
            try
            {
                int begin = 0;
                int end = size;
                int begin2 = 0;
                // On the last call (count equals total) the range is every row from 0. On other
                // calls count is a multiple of size, so begin is 0 and begin2 is count - size.
                // Example: size 50 and count 100 update rows 50 to 99.
                if (count == total)
                    end = total;
                else
                {
                    begin = count % size;
                    end = size;
                    begin2 = count - size;
                }
                for (int i = begin; i < end; i++)
                {
                    Hashtable r = (Hashtable)rows[begin2 + i];
                    if (APExternal.ToString(r["Result"], "") != Language.Current.Str_Fail)
                    {
                        if (batret == 0) r["Result"] = Language.Current.Str_Success;
                        else r["Result"] = Language.Current.Str_Fail;
                    }
                    rows[begin2 + i] = r;
                }
                // Detail is sent for one batch only, where count lies between index*size+1 and
                // (index+1)*size inclusive. Example: index 1 with size 50 accepts counts 51 to
                // 100.
                if (index * size < count && count < (index + 1) * size + 1)
                {
                    foreach (Hashtable at in d1)
                    {
                        AddImpResult(ref result, batret, APExternal.ToString(at["EmployeeCode"], ""));
                    }
                }

                Hashtable h = new Hashtable();
                h.Add("type", type);
                h.Add("data", APExternal.Encode(result));
                if (total > 0)
                    h.Add("percent", 100 * count / total);
                else
                    h.Add("percent", "100");
                result.Clear();
                d1.Clear();
                string userData = APExternal.Encode(h);
                string str = mediator.buildStr2Send("", "Event", userData);
                mediator.send2AllClient(str, 0);
            }
            catch (Exception ex)
            {
                // If anything above throws, the accumulated results are still sent with percent
                // 100 and both lists are cleared, so the caller's next batch does not resend them.
                Hashtable h = new Hashtable();
                h.Add("type", type);
                h.Add("data", APExternal.Encode(result));
                h.Add("percent", "100");
                result.Clear();
                d1.Clear();
                string userData = APExternal.Encode(h);
                string str = mediator.buildStr2Send("", "Event", userData);
                mediator.send2AllClient(str, 0);
            }
        }

        /// <summary>
        /// error follows the batret convention: 0 for success and 1 for failure.
        /// </summary>
        private void AddImpResult(ref ArrayList result, int tmp, string code)
        {
            Hashtable aa = new Hashtable();
            aa.Add("error", tmp);
            aa.Add("EmployeeCode", code);
            result.Add(aa);
        }

        /// <summary>
        /// Returns true when the row must be rejected. A blacklisted PersonCode rejects at once. A
        /// key found with value 0 belongs to a regular employee or to an earlier row of this
        /// import, and it rejects the row. A key found with a visitor's EmployeeID marks that
        /// visitor, and if several keys point at visitors they must name the same one. Example:
        /// code A1 maps to visitor 12 and card 888 to visitor 15, so the row is rejected; with both
        /// at 12, employeeid becomes 12.
        /// </summary>
        private bool EmpCodeIsExist(ref Hashtable hsEmployeeCode, ref Hashtable hsCardNo, ref Hashtable hsPersonCode,Hashtable blackPersonCode, string code, string cardno, string personCode,ref int employeeid)
        {
            int EmployeeIDPersonCode = 0;
            int EmployeeIDCardNo = 0;
            int EmployeeIDCode = 0;

            object visitorid = blackPersonCode[personCode];
            if (visitorid!=null)
            {
                return true;
            }

            visitorid = hsEmployeeCode[code];
            if(visitorid!=null)
            {
                int id = APExternal.ToInt(visitorid, 0);
                if (id != 0)
                {
                    EmployeeIDCode = id;
                }
                else
                {
                    return true;
                }
            }

            visitorid = hsCardNo[cardno];
            if (visitorid != null)
            {
                int id = APExternal.ToInt(visitorid, 0);
                if (id != 0)
                {
                    EmployeeIDCardNo = id;
                }
                else
                {
                    return true;
                }
            }

            visitorid = hsPersonCode[personCode];
            if (visitorid != null)
            {
                int id = APExternal.ToInt(visitorid, 0);
                if (id != 0)
                {
                    EmployeeIDPersonCode = id;
                }
                else
                {
                    return true;
                }
            }

            
            if (EmployeeIDPersonCode != 0 || EmployeeIDCardNo != 0|| EmployeeIDCode != 0)
            {
                int counts = 0;
                if (EmployeeIDPersonCode != 0)
                {
                    employeeid = EmployeeIDPersonCode;
                    counts++;
                }
                
                if (EmployeeIDCode != 0)
                {
                    employeeid = EmployeeIDCode;
                    counts++;
                }
                if (EmployeeIDCardNo != 0)
                {
                    employeeid = EmployeeIDCardNo;
                    counts++;
                }
                // With two or more visitor hits, every pair of non-zero IDs is compared. Any
                // mismatch rejects the row; otherwise employeeid is the shared ID. With a single
                // hit, the assignments above have already chosen it.
                if (counts > 1)
                {
					if (EmployeeIDCode != 0)
					{
                        if (EmployeeIDPersonCode != 0 && EmployeeIDCode!= EmployeeIDPersonCode)
                        {
                            return true;
                        }
                        if (EmployeeIDCardNo != 0 && EmployeeIDCode != EmployeeIDCardNo)
                        {
                            return true;
                        }
                        employeeid = EmployeeIDCode;
                    }
                    if(EmployeeIDCardNo != 0)
                    {
                        if (EmployeeIDCode != 0 && EmployeeIDCardNo != EmployeeIDCode)
                        {
                            return true;
                        }
                        if (EmployeeIDPersonCode != 0 && EmployeeIDPersonCode != EmployeeIDCardNo)
                        {
                            return true;
                        }
                        employeeid = EmployeeIDCardNo;
                    }
					if (EmployeeIDPersonCode != 0)
					{
                        if (EmployeeIDCode != 0 && EmployeeIDPersonCode != EmployeeIDCode)
                        {
                            return true;
                        }
                        if (EmployeeIDCardNo != 0 && EmployeeIDPersonCode != EmployeeIDCardNo)
                        {
                            return true;
                        }
                        employeeid = EmployeeIDPersonCode;
                    } 

                }
            }
            // Accepted rows register their keys so that later rows in the same file collide. The
            // value is employeeid, 0 for a new employee, which makes a repeat reject. EmployeeCode
            // is registered even when empty, so a second row with an empty code is rejected; blank
            // CardNo and PersonCode are not registered.
            hsEmployeeCode[code] = employeeid;
            if (cardno != "")
            {
                hsCardNo[cardno] = employeeid;
            }
            if (personCode != "")
            {
                hsPersonCode[personCode] = employeeid;
            }
            return false;
        }

        /// <summary>
        /// Finds a job by exact name in the cached list. An unknown name is saved through the
        /// mediator and appended with its new JobID, so later rows with that name reuse it instead
        /// of saving again.
        /// </summary>
        private int GetJobID(ref ArrayList job, string jobname)
        {
            foreach (Hashtable at in job)
            {
                if (APExternal.ToString(at["JobName"], "") == jobname)
                    return APExternal.ToInt(at["JobID"], 0);
            }
            Hashtable jobdt = new Hashtable();
            jobdt.Add("JobName", jobname);
            ArrayList j = new ArrayList();
            j.Add(jobdt);
            string id = mediator.SaveJob(j);
            jobdt.Add("JobID", id);
            job.Add(jobdt);
            return APExternal.ToInt(id, 0);
        }

        /// <summary>
        /// Matches the exact name first; after that, a blank name means group 1. An unknown name is
        /// saved as a new group through mediator.SaveAccess, whose result is parsed as the ID. The
        /// name is then appended to the local list, so the loop above finds it and the group is not
        /// saved a second time.
        /// </summary>
        private int GetAccessID(ref ArrayList access, string acsname)
        {
            foreach (Hashtable at in access)
            {
                if (APExternal.ToString(at["AccessName"], "") == acsname)
                    return APExternal.ToInt(at["ACCESSID"], 0);
            }
            if (acsname.Trim() == "")
            {
                return 1;
            }
            Hashtable aadt = new Hashtable();
            aadt.Add("AccessName", acsname);
            aadt.Add("_state", "add");
            ArrayList a = new ArrayList();
            a.Add(aadt);
            string AccID = mediator.SaveAccess(a, new ArrayList());
            access.Add(aadt);
            return APExternal.ToInt(AccID, 0);
        }

        //获取人员所属部门ID
        private int GetDepID(ref ArrayList dept, Hashtable p)
        {
            // Resolves a department path of up to three levels, DeptName1 (top) to DeptName3,
            // creating each missing level under the one found before it. A blank level stops the
            // walk and returns the deepest ID so far, which is 0 when DeptName1 is blank. The list
            // stores each entry with its own name in DeptName1 and its ancestors, nearest first,
            // in DeptName2 and DeptName3, so the arguments are passed reversed. Example:
            // Sales/East/Team1 checks (Sales,,), then (East,Sales,), then (Team1,East,Sales).
            int depid = 0;
            string DeptName1 = APExternal.ToString(p["DeptName1"], "");
            string DeptName2 = APExternal.ToString(p["DeptName2"], "");
            string DeptName3 = APExternal.ToString(p["DeptName3"], "");
            if (DeptName1 == "")
            {
                return depid;
            }
            else
            {
                if (!CheckDeptExist(dept, DeptName1, "", "", ref depid))
                {
                    // depid is still 0 here, so a new top-level department gets parent 0.
                    InsertDept(ref dept, 0, DeptName1, null, null, DeptName1, ref depid);
                }
            }
            if (DeptName2 == "")
            {
                return depid;
            }
            else
            {

                if (!CheckDeptExist(dept, DeptName2, DeptName1, "", ref depid))
                {
                    // depid holds the level-1 ID found or created above, and it becomes the parent
                    // of the new department.
                    InsertDept(ref dept, 1, DeptName2, DeptName1, null, DeptName2, ref depid);
                }
            }

            if (DeptName3 == "")
            {
                return depid;
            }
            else
            {

                if (!CheckDeptExist(dept, DeptName3, DeptName2, DeptName1, ref depid))
                {
                    InsertDept(ref dept, 2, DeptName3, DeptName2, DeptName1, DeptName3, ref depid);
                }
                return depid;
            }

        }

        //保存部门信息
        private void InsertDept(ref ArrayList dept, int level, string name1, string name2, string name3, string name, ref int id)
        {
            // id carries the parent in and the new department's ID out. It is sent as UpDeptID,
            // replaced by the parsed result of mediator.SaveDepartment, and the new entry is added
            // to the local list so later rows find it.
            Hashtable dp = new Hashtable();

            dp.Add("DeptName", name);
            dp.Add("_level", level);
            dp.Add("_state", "add");
            dp.Add("UpDeptID", id);

            ArrayList ar = new ArrayList();
            ar.Add(dp);

            id = APExternal.ToInt(mediator.SaveDepartment(ar, new ArrayList()), 0);
            UpdateDeptList(ref dept, level, name1, name2, name3, id);
        }

        //检查部门是否存在
        private bool CheckDeptExist(ArrayList dept, string dept1, string dept2, string dept3, ref int id)
        {
            // All three name columns must match exactly, and the first match wins. A missing
            // ancestor column is read as empty, so it matches a shorter path.
            foreach (Hashtable p in dept)
            {
                string d1 = APExternal.ToString(p["DeptName1"], "");
                string d2 = APExternal.ToString(p["DeptName2"], "");
                string d3 = APExternal.ToString(p["DeptName3"], "");
                if (d1 == dept1 && d2 == dept2 && d3 == dept3)
                {
                    id = APExternal.ToInt(p["DeptID"], 0);
                    return true;
                }

            }
            return false;
        }

        //更新部门列表
        private void UpdateDeptList(ref ArrayList dept, int level, string name1, string name2, string name3, int id)
        {
            // name2 and name3 are null for upper levels. CheckDeptExist reads them through
            // APExternal.ToString with an empty default.
            Hashtable hs = new Hashtable();
            hs.Add("DeptLevel", 0);
            hs.Add("DeptName1", name1);
            hs.Add("DeptName2", name2);
            hs.Add("DeptName3", name3);
            hs.Add("DeptID", id);
            dept.Add(hs);
        }

        /// <summary>
        /// Defines an employee table schema column by column, with EmployeeID typed as Guid. The
        /// table must not already have these columns, since Columns.Add throws on a duplicate name.
        /// </summary>
        private void BuildEmpTable(ref DataTable dt)
        {
            dt.Columns.Add("EmployeeID", typeof(System.Guid));
            dt.Columns.Add("EmployeeCode", typeof(System.String));
            dt.Columns.Add("EmployeeName", typeof(System.String));
            dt.Columns.Add("EnglishName", typeof(System.String));
            dt.Columns.Add("CardNo", typeof(System.String));
            dt.Columns.Add("pin", typeof(System.String));
            dt.Columns.Add("EmpEnable", typeof(System.Boolean));
            dt.Columns.Add("Sex", typeof(System.Boolean));
            dt.Columns.Add("Birthday", typeof(System.DateTime));
            dt.Columns.Add("PersonCode", typeof(System.String));
            dt.Columns.Add("Home", typeof(System.String));
            dt.Columns.Add("Phone", typeof(System.String));
            dt.Columns.Add("Email", typeof(System.String));
            dt.Columns.Add("Car", typeof(System.String));
            dt.Columns.Add("JobID", typeof(System.Int32));
            dt.Columns.Add("DeptID", typeof(System.Int32));
            dt.Columns.Add("Photo", typeof(System.String));
            dt.Columns.Add("RegDate", typeof(System.DateTime));
            dt.Columns.Add("EndDate", typeof(System.DateTime));
            dt.Columns.Add("ACCESSID", typeof(System.Int32));
            dt.Columns.Add("Deleted", typeof(System.Boolean));
            dt.Columns.Add("Leave", typeof(System.Boolean));
            dt.Columns.Add("LeaveDate", typeof(System.DateTime));
            dt.Columns.Add("BeKQ", typeof(System.Boolean));
            dt.Columns.Add("MapID", typeof(System.Int32));
            dt.Columns.Add("XPoint", typeof(System.Int32));
            dt.Columns.Add("YPoint", typeof(System.Int32));
            dt.Columns.Add("MapVisible", typeof(System.Boolean));
            dt.Columns.Add("OwnerDoor", typeof(System.Int32));
            dt.Columns.Add("LastEventID", typeof(System.Int32));
            dt.Columns.Add("Event2EmpID", typeof(System.Int32));
            dt.Columns.Add("Status", typeof(System.Boolean));
            dt.Columns.Add("TimeStampx", typeof(System.DateTime));
            dt.Columns.Add("ShowCardNo", typeof(System.Boolean));
            dt.Columns.Add("Note1", typeof(System.String));
            dt.Columns.Add("Note2", typeof(System.String));
            dt.Columns.Add("Note3", typeof(System.String));
            dt.Columns.Add("Note4", typeof(System.String));
            dt.Columns.Add("Note5", typeof(System.String));
            dt.Columns.Add("TimeStamp", typeof(System.DateTime));
            dt.Columns.Add("isBlackCard", typeof(System.Boolean));
            dt.Columns.Add("AcsString", typeof(System.String));
            dt.Columns.Add("PhotoName", typeof(System.String));
            dt.Columns.Add("PhotoName2", typeof(System.String));
            dt.Columns.Add("MaxCardTimes", typeof(System.Int32));
            dt.Columns.Add("BeInt", typeof(System.Int32));
            dt.Columns.Add("EmpID", typeof(System.String));
            dt.Columns.Add("CardTimesNow", typeof(System.Int32));
            dt.Columns.Add("QRCode", typeof(System.String));

            dt.Columns.Add("ESDMode", typeof(System.String));

            dt.Columns.Add("LastUpdate", typeof(System.DateTime));//时间戳
        }
        #endregion
        #region 在离职人员导入
        /// <summary>
        /// Processes a departure import. Each row's EmployeeCode is looked up in the current code
        /// list: unknown or blank codes are marked failed, and known employees are queued. Every
        /// size rows and at the last row, the queue goes to BatchUpdateEmp, which calls
        /// RemoveEmpESD for each employee and reports with type 0. Send2Client clears the queue
        /// between batches.
        /// </summary>
        public void LogOffEmp(ref ArrayList rows, int index, int size)
        {
            DataTable EmpDt = new DataTable(); 
            EmpDt.Columns.Add("EmployeeID", typeof(System.Int32));
            EmpDt.Columns.Add("EmployeeCode", typeof(System.String));

            int RowCount = rows.Count;
            int batchsave_count = RowCount / size;
            ArrayList EmpCodes = APExternal.ToArrayList(mediator.GetEmpCodeList());
            ArrayList result = new ArrayList();
            ArrayList EmpIDList= new ArrayList();
            // i starts at 1, so it equals the number of rows processed, which is the count
            // BatchUpdateEmp and Send2Client expect; the current row is rows[i - 1].
            for (int i = 1; i <= rows.Count; i++)
            {
                Hashtable dr = (Hashtable)rows[i - 1];
                Hashtable EmpDr = new Hashtable();
                string strCode = APExternal.ToString(dr["EmployeeCode"], "");
                string EmployeeID = "";
                if (!this.CheckEmpExist(EmpCodes, strCode,out EmployeeID))
                {
                    dr["Result"] = "失败";
                    rows[i - 1] = dr;
                }
                else
                {
                    EmpDr["EmployeeID"] = EmployeeID;
                    EmpIDList.Add(EmpDr);
                }

                if ((i % size == 0) || (i == RowCount))
                {
                    this.BatchUpdateEmp(EmpIDList, ref rows, i, size, index, ref result, RowCount);
                }
            }
        }
        /// <summary>
        /// There is no catch. If RemoveEmpESD throws, batret stays 1, the rows are reported as
        /// failed in finally, and the exception then propagates out of LogOffEmp.
        /// </summary>
        private void BatchUpdateEmp(ArrayList d1, ref ArrayList rows, int count, int size, int index, ref ArrayList result, int total)
        {
            int batret = 1;
            try
            {
                foreach (Hashtable dr in d1)
                {
                    this.RemoveEmpESD(APExternal.ToString(dr["EmployeeID"], ""));
                }
                    batret = 0;
            }
            finally
            {
                Send2Client(d1, ref rows, count, size, index, ref result, total, batret, 0);
            }
}
        /// <summary>
        /// Linear search in which the first matching code wins. A blank code returns false with an
        /// empty employeeid.
        /// </summary>
        private bool CheckEmpExist(ArrayList emp, string code, out string employeeid)
        {
            employeeid = "";
            if (code == "")
                return false;
            foreach (Hashtable dt in emp)
            {
                if (APExternal.ToString(dt["EmployeeCode"], "") == code)
                {
                    employeeid = APExternal.ToString(dt["EmployeeID"], "");
                    return true;
                }
            }
            return false;
        }
        #endregion
        /// <summary>
        /// Returns the next visitor card number from DALEmployee.GetNewMaxCardNo as text. The
        /// callers check it with CheckCardNo and draw again until it is accepted.
        /// </summary>
        public string VisitorCard()
        {
            return DALEmployee.GetNewMaxCardNo().ToString();
        }

        /// <summary>
        /// Layui新增
        /// </summary>
        /// <param name="rows">数据</param>
        /// <param name="o">人員權限(null时使用rows內的参数,new ArrayList时使用数据库的关联数据是{"value":1,"otype":"acs","OPanelID":0}或{"value":1,"otype":"door","OPanelID":1}的json数组)</param>
        public string SaveEmpsByLayuiAccess(System.Collections.ArrayList rows, object o = null)
        {
            // Saves employee rows from a Layui form, with access chosen through o. For each row it
            // resolves ACCESSID (from o, or from the older accids field when o has no entries),
            // fills visitor defaults, runs CheckEmp and stores the photo. It then inserts or
            // updates and, when o is given, rewrites the employee's group and door rows. A saved
            // visitor ends the call at once with JSON for the visitor pass; otherwise the last
            // row's check decides the return. Per-row exceptions are logged and the next row is
            // tried.
            Hashtable rp = null;
            string XMVisitorQRCode = "";
            foreach (Hashtable d in rows)
            {
                try
				{
                    uint id = (uint)APExternal.ToInt(d["id"], 0);
                    string state = APExternal.ToString(d["_state"], "edit");
                    int isUpdateEmpPhoto = APExternal.ToInt(d["isUpdateEmpPhoto"], 0);
                    string card = APExternal.ToString(d["CardNo"], "").Trim();
                    string code = APExternal.ToString(d["EmployeeCode"], "").Trim();
                    #region layui新增的权限功能
                    ArrayList p = new ArrayList();
                    ArrayList door = new ArrayList();
                    int accessid = 1;
                    if (o != null)
                    {
                        p = (ArrayList)o;
                    }
                    try
                    {
                        int DoorCount = 0;
                        foreach (Hashtable wa in p)
                        {
                            // Converts each value in place through AcsIDToInt, so the code below
                            // reads integers.
                            wa["value"] = APExternal.AcsIDToInt(wa["value"], 0);
                        }
                        // Several entries, or a single door, give accessid -1 (per-employee rows).
                        // A single group gives that group's ID, and no entries leave the default
                        // 1. Example: [{value:4,otype:acs}] gives 4, and adding
                        // {value:9,otype:door} gives -1.
                        if (p.Count > 1)
                        {
                            accessid = -1;
                        }
                        else if (p.Count == 1)
                        {
                            Hashtable mAcs = p[0] as Hashtable;
                            if (APExternal.ToString(mAcs["otype"], "") == "acs")
                            {
                                accessid = APExternal.ToInt(mAcs["value"], 0);
                            }
                            else if (APExternal.ToString(mAcs["otype"], "") == "door")
                            {
                                accessid = -1;
                            }
                        }
                        if (p.Count > 0)
                        {
                            ArrayList DoorListT = new ArrayList();
                            foreach (Hashtable acs in p)
                            {
                                Hashtable otypeAcs = new Hashtable();
                                if (p.Count == 1)
                                {
                                    if (APExternal.ToString(acs["otype"], "") == "acs")
                                    {
                                        accessid = APExternal.ToInt(acs["value"], 0);
                                        otypeAcs["AccessNID"] = accessid;
                                    }
                                    else if (APExternal.ToString(acs["otype"], "") == "door")
                                    {
                                        accessid = -1;
                                        door.Add(acs);
                                    }
                                }
                                if (p.Count > 1)
                                {
                                    accessid = -1;
                                    if (acs["Type"] == null)
                                    {
                                        DoorCount++;
                                        DoorListT.Add(acs);
                                    }
                                    else
                                    {
                                        door.Add(acs);
                                    }
                                }
                            }
                            if (DoorCount > 1)
                            {
                                accessid = -1;
                                foreach (Hashtable item in DoorListT)
                                {
                                    door.Add(item);
                                }
                                DoorCount = 0;
                            }
                            if (accessid != 0)
                            {
                                d["ACCESSID"] = accessid;
                            }
                        }
                        else   //用的老的功能
                        {
                            // Path used when o has no entries. accids other than -2 becomes
                            // ACCESSID, with "0" mapped to group 1. When accids is missing or -2,
                            // the row's ACCESSID is kept (a blank becomes 1), and
                            // DALEmployee.DeleteEmpAccess is called for the cached employee found
                            // by EmployeeCode.
                            if (APExternal.ToString(d["accids"], "") != "-2" && d["accids"] != null)
                            {
                                d["ACCESSID"] = APExternal.ToString(d["accids"], "");
                                if (APExternal.ToString(d["accids"], "") == "0")
                                {
                                    d["ACCESSID"] = 1;
                                }
                            }
                            else
                            {
                                if (APExternal.ToString(d["ACCESSID"], "") == "")
                                {
                                    d["ACCESSID"] = 1;
                                }
                                var curOne = MemoryTBHandle.VEmployee.GetEmpCodeData(APExternal.ToString(d["EmployeeCode"], ""));
                                if (curOne != null)
                                {
                                    DALEmployee.DeleteEmpAccess(curOne["EmployeeID"].ToString());
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        //ignore
                    }
                    // accessid is still 1 on the path without o entries, so this line applies only
                    // values resolved from o.
                    if (accessid != 1)
                    {
                        d["ACCESSID"] = accessid;
                    }
                    #endregion
                    // Visitor rows get defaults: a fourteen-digit local timestamp (year to second)
                    // as code, a generated card, a timestamped visitor name, the card as QR code,
                    // a fixed birthday and enabled status.
                    if (APExternal.ToString(d["isVisitor"],"")=="1")//新增访客信息
                    {
                        if (string.IsNullOrEmpty(code))
                        {
                            code = DateTime.Now.ToLocalTime().ToString("yyyyMMddHHmmss");
                        }
                        if (string.IsNullOrEmpty(card))
                        {
                            // Card numbers are drawn until DALEmployee.CheckCardNo accepts one.
                            // The loop has no limit, so it depends on GetNewMaxCardNo eventually
                            // returning an accepted number.
                            card = VisitorCard();
                            bool ca = DALEmployee.CheckCardNo(card);
                            while (!ca)
                            {
                                card = VisitorCard();
                                ca = DALEmployee.CheckCardNo(card);
                            }
                        }
                        if (string.IsNullOrEmpty(d["EmployeeName"].ToString()))
                        {
                            d["EmployeeName"]=Language.Current.VisitorName+ DateTime.Now.ToLocalTime().ToString("MMddHHmm");
                        }
                        // The visitor's QR code is the card number. It is kept for the JSON
                        // returned after the save.
                        XMVisitorQRCode = card;
                        d["QRCode"]= XMVisitorQRCode;
                        d["RegDate"] = DateTime.Now.ToLocalTime().ToString(AcsSystem.AcsTime.TimeLongFormat);
                        d["Birthday"] = "2000-01-01";
                        d["EmpEnable"] = 1;
                    }
                    else
                    {
                        d["isVisitor"] =0;
                    }
                    d["CardNo"] = card;
                    d["EmployeeCode"] = code;
                    d["PersonCode"] = APExternal.ToString(d["PersonCode"], "");
                    // The state helpers yield 1 for an add and 2 for an edit, as the branches
                    // below use them. An add is checked as id 0, so every existing owner counts as
                    // someone else.
                    int id0 = APExternal.IsAdd(state);
                    id0 = APExternal.IsEdit(state, id0);
                    if (id0 == 1)
                    {
                        id = 0;
                    }
                    string ConflictEmployeeID = "";
					string PersonCode = APExternal.ToString(d["PersonCode"], "");
					rp = CheckEmp(id, card, code, PersonCode, ref ConflictEmployeeID);


                    d["coverID"] = ConflictEmployeeID;
                    // error true means no conflict. A visitor row that conflicts but found a
                    // visitor record to merge into is let through anyway.
                    if (!APExternal.ToBoolean(rp["error"]) && APExternal.ToString(d["isVisitor"], "") == "1" && ConflictEmployeeID != "")
                    {
                        rp["error"] = true;
                    }

                    object employeeID = null;
                    int EmployeeIDType = 0;                    
                    // EmpID is generated only for adds that do not carry one, and that happens
                    // before the photo is saved under it.
                    if (id0 == 1)
                    {
                        if (d["EmpID"] == null)
                        {
                            d["EmpID"] = Guid.NewGuid().ToString();
                        }
                    }
                    string key = "";
                    if (isUpdateEmpPhoto == 1)
					{
                        // The photo is stored before the insert or update so its key can be
                        // written afterwards. It is stored even when the row then fails CheckEmp.
                        key = GlobalData.empPhoto.SaveEmpPhoto(APExternal.ToString(d["EmpID"], ""), APExternal.ToString(d["image"], ""), d);
                    }
                    
                    if (APExternal.ToBoolean(rp["error"]))
                    {
                        if (id0 == 1)
                        {
                            d["createtime"] = new DateTime();
                            bool success= InsertEmp(d);
                            if (success)
                            {
                                EmpUpdateLog.SetLog("添加人员:卡号" + APExternal.ToString(d["CardNo"], "") + "名称:" + APExternal.ToString(d["EmployeeName"], "") + "工号:" + APExternal.ToString(d["EmployeeCode"], ""));
                                mediator.SaveLog("添加人员", true, new Hashtable(), d);
                            }
                            // employeeID and EmployeeIDType tell UpdatePhotoNameByeEmp how to find
                            // the record: type 1 by the new GUID EmpID, type 2 by the numeric id
                            // of the edited employee.
                            employeeID = d["EmpID"];
                            EmployeeIDType = 1;
                        }
                        else if (id0 == 2)
                        {
                            bool success = UpdateEmpNoPhoto(d, false);
                            if (success)
                            {
                                EmpUpdateLog.SetLog("修改人员:卡号" + APExternal.ToString(d["CardNo"], "") + "名称:" + APExternal.ToString(d["EmployeeName"], "") + "工号:" + APExternal.ToString(d["EmployeeCode"], ""));
                                mediator.SaveLog("修改人员", true, new Hashtable(), d);
                            }
                            employeeID = id.ToString();
                            EmployeeIDType = 2;
                        }

                        // When o is given, the employee's access rows are rebuilt. The existing
                        // ones are deleted through the cached EmployeeID. Then, when accessid is
                        // -1, a Type 0 row is added per group entry and a Type 1 row per door
                        // entry whose time zone is in the TDoorTime cache; doors not in the cache
                        // are skipped.
                        if (o != null)
                        {
                            var curOne = MemoryTBHandle.VEmployee.GetEmpCodeData(d["EmployeeCode"].ToString());
                            if (curOne != null && curOne.Count > 0)
                            {
                                int _EmployeeID = APExternal.ToInt(curOne["EmployeeID"], 0);
                                DALEmployee.DeleteEmpAccess(_EmployeeID.ToString());
                                if (p != null)
                                {
                                    if (accessid == -1)
                                    {
                                        DataTable dtEmpAccess = GetEmpAccessTableStructure();

                                        foreach (Hashtable acs in p)
                                        {
                                            DataRow dtr = dtEmpAccess.NewRow();

                                            dtr["EmployeeID"] = _EmployeeID;
                                            dtr["AreaID"] = DBNull.Value;
                                            dtr["DoorID"] = DBNull.Value;
                                            dtr["DoorIndex"] = DBNull.Value;
                                            dtr["TzItem"] = DBNull.Value;
                                            dtr["AccessNID"] = DBNull.Value;
                                            dtr["STDoor"] = DBNull.Value;
                                            int acsid = APExternal.ToInt(acs["value"], 0);
                                            if (APExternal.ToString(acs["otype"], "") == "acs" )
                                            {
                                                dtr["AccessNID"] = acsid;
                                                dtr["Type"] = 0;
                                                dtEmpAccess.Rows.Add(dtr);
                                            }
                                            else if(APExternal.ToString(acs["otype"], "") == "door")
                                            {
                                                var TDoorTZ = MemoryTBHandle.TDoorTime.GetDoorOneTZ(acsid.ToString());
                                                if (TDoorTZ != null)
                                                {
                                                    dtr["AreaID"] = APExternal.ToInt(TDoorTZ["AreaID"],0);
                                                    dtr["DoorID"] = APExternal.ToInt(TDoorTZ["DoorID"], 0);
                                                    // DoorIndex takes the cached DoorAddress value, and
                                                    // TzItem the door's time-zone item.
                                                    dtr["DoorIndex"] = APExternal.ToInt(TDoorTZ["DoorAddress"], 0);
                                                    dtr["TzItem"] = APExternal.ToInt(TDoorTZ["TzItem"], 0);
                                                    dtr["Type"] = 1;
                                                    dtEmpAccess.Rows.Add(dtr);
                                                }
                                            }
                                        }
                                        if (dtEmpAccess.Rows.Count > 0)
                                        {
                                            InsertAcsAndDoorTZ(dtEmpAccess);
                                        }

                                    }
                                }                                
                            }
                        }
                    }

                    // employeeID is set only when the row passed CheckEmp, and key is non-empty
                    // only when a photo was uploaded.
                    if (key != "")
                    {                        
                        DALEmployee.UpdatePhotoNameByeEmp(employeeID.ToString(), key, EmployeeIDType);
                    }
                    if (rp != null)
                    {
                        if (APExternal.ToBoolean(rp["error"]))
                        {
                            // The first saved visitor ends the loop, so the remaining rows are not
                            // processed. The caller receives the name, QR code, usage limit, end
                            // date and visit details as JSON.
                            if (APExternal.ToString(d["isVisitor"], "") == "1")
                            {
                                Hashtable vwx = new Hashtable();
                                vwx["EmployeeName"] = d["EmployeeName"];
                                vwx["QRCode"] = XMVisitorQRCode;
                                vwx["MaxCardTimes"]= d["MaxCardTimes"];
                                vwx["EndDate"] = d["EndDate"];
                                vwx["VisitorJob"] = d["VisitorJob"];
                                vwx["VisitorDept"] = d["VisitorDept"];
                                vwx["VisitorPerson"] = d["VisitorPerson"];
                                return APExternal.Encode(vwx);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    EmpLog.SetLog(e.ToString());
                }
            }
            // Only the last processed row's check result is reported; a conflict on an earlier row
            // is not returned.
            if (rp != null)
            {
                if (!APExternal.ToBoolean(rp["error"]))
                {
                    string result = APExternal.Encode(rp);
                    return result;
                }
            }
            return "";
        }
        /// <summary>
        /// Main employee save, like SaveEmpsByLayuiAccess but without the o access list. Each row's
        /// PersonCode is encrypted, and the card is normalised through GetWG34CardNo and
        /// range-checked. Visitor defaults are filled and CheckEmp runs with an optional blacklist
        /// bypass. The photo is stored, then the row is inserted or updated with change logs.
        /// Moving from independent settings (-1) to a group deletes the per-employee access rows,
        /// and a successful save starts the customised update task.
        /// </summary>
        public string SaveEmps(ArrayList rows, object o = null)
        {
            Hashtable rp = null;
            string XMVisitorQRCode = "";
            foreach (Hashtable d in rows)
            {
                try
                {
					// auths (accids) and newAcsId (ACCESSID) are captured before any change. A row
					// without ACCESSID throws here; the catch below logs it and moves on.
					string auths = APExternal.ToString(d["accids"], "");
					string newAcsId = d["ACCESSID"].ToString();
                    uint id = (uint)APExternal.ToInt(d["id"], 0);
                    string state = APExternal.ToString(d["_state"], "edit");
                    int isUpdateEmpPhoto = APExternal.ToInt(d["isUpdateEmpPhoto"], 0);
					// PersonCode is encrypted first, so CheckEmp and the blacklist compare against
					// the encrypted form, and the encrypted value is what gets stored.
					d["PersonCode"] = WebServer.GlobalDataHandle.EmpIdentityDataHandle.Encrypt(APExternal.ToString(d["PersonCode"], ""));
					string card = APExternal.ToString(d["CardNo"], "").Trim();
                    string code = APExternal.ToString(d["EmployeeCode"], "").Trim();
					card = DBSys.GetWG34CardNo(card);//中韩测试，卡号输入10位十进制转成16进制
					bool isCheckBlack = true;//黑名单判断默认
					if (APExternal.ToString(d["isNoCheckBlack"], "") == "1")
					{
						isCheckBlack = false;
					}
					// Card checks run after conversion. More than 10 characters, or a decimal
					// value above uint.MaxValue (4294967295), returns an error JSON for the whole
					// call, and later rows are not saved. A non-numeric card makes long.Parse
					// throw, and only that row is skipped by the catch.
					if (card.Length>10)
					{
						Hashtable eprr = new Hashtable();
						eprr["error"] = true;
						eprr["message"] = AcsLanguage.ChangeLang.GetBackstageString("APEmp_SaveEmps_Value1", "Backstage", "");
						rp = eprr;
						string result = APExternal.Encode(eprr);
						return result;
                    }
                    if (!string.IsNullOrEmpty(card))
                    {
                        long crt = long.Parse(card);
                        if (crt > uint.MaxValue)
                        {
                            Hashtable crrj = new Hashtable();
                            crrj["error"] = true;
                            crrj["message"] = AcsLanguage.ChangeLang.GetBackstageString("APEmp_SaveEmps_Value1", "Backstage", "");
                            rp = crrj;
                            string result = APExternal.Encode(crrj);
                            return result;
                        }
                    }
                    if (APExternal.ToString(d["isVisitor"], "") == "1")//新增访客信息
                    {
                        if (string.IsNullOrEmpty(code))
                        {
                            code = DateTime.Now.ToLocalTime().ToString("yyyyMMddHHmmss");
                        }
                        if (string.IsNullOrEmpty(card))
                        {
                            card = VisitorCard();
                            bool ca = DALEmployee.CheckCardNo(card);
                            while (!ca)
                            {
                                card = VisitorCard();
                                ca = DALEmployee.CheckCardNo(card);
                            }
                        }
                        if (string.IsNullOrEmpty(d["EmployeeName"].ToString()))
                        {
                            d["EmployeeName"] = Language.Current.VisitorName + DateTime.Now.ToLocalTime().ToString("MMddHHmm");
                        }
                        var RegDate = APExternal.ToString(d["RegDate"], "");
                        // A supplied QRCode is kept; otherwise the card number becomes the QR
                        // code.
                        d["QRCode"] = APExternal.ToString(d["QRCode"], "") == "" ? card : APExternal.ToString(d["QRCode"], "");

                        XMVisitorQRCode = d["QRCode"].ToString();
                        if (string.IsNullOrEmpty(RegDate))
                        {
                            d["RegDate"] = DateTime.Now.ToLocalTime().ToString(AcsSystem.AcsTime.TimeLongFormat);
                        }
                        else
                        {
                            // A supplied RegDate is parsed with DateTime.Parse and reformatted.
                            // Text it cannot parse throws, and the row is skipped.
                            d["RegDate"] = DateTime.Parse(RegDate).ToString(AcsSystem.AcsTime.TimeLongFormat);
                        }
                        d["Birthday"] = "2000-01-01";
                        d["EmpEnable"] = APExternal.ToString(d["EmpEnable"], "1");
                    }
                    else
                    {
                        d["isVisitor"] = 0;
                    }
                    d["CardNo"] = card;
                    d["EmployeeCode"] = code;
                    d["PersonCode"] = APExternal.ToString(d["PersonCode"], "");
                    int id0 = APExternal.IsAdd(state);
                    id0 = APExternal.IsEdit(state, id0);
                    if (id0 == 1)
                    {
                        id = 0;
                    }
                    string ConflictEmployeeID = "";
                    string PersonCode = APExternal.ToString(d["PersonCode"], "");
                    rp = CheckEmp(id, card, code, PersonCode, ref ConflictEmployeeID, isCheckBlack);
                    d["coverID"] = ConflictEmployeeID;
                    // For an add that matched a visitor record, the row's id is replaced by that
                    // visitor's EmployeeID, alongside coverID.
                    if (ConflictEmployeeID != "")
					{
                        if (id0 == 1)
                        {
                            d["id"] = ConflictEmployeeID;

                        }
					}


                    object employeeID = null;
                    int EmployeeIDType = 0;
                    if (id0 == 1)
                    {
                        if (AcsSystem.APSystem.ToString(d["EmpID"]) == "")
                        {
                            d["EmpID"] = Guid.NewGuid().ToString();
                        }
                    }
                    string key = "";
                    if (isUpdateEmpPhoto == 1)
                    {
                        key = GlobalData.empPhoto.SaveEmpPhoto(APExternal.ToString(d["EmpID"], ""), APExternal.ToString(d["image"], ""), d);
                        EmpLog.SetLog(APExternal.ToString(d["UserName"], "") + "-Update Personnel information-:Photo");
                    }
                    bool isAdd = false;
                    string EmpID = "";
                    if (APExternal.ToBoolean(rp["error"]))
                    {
                        if (id0 == 1)
                        {
                            d["createtime"] = new DateTime();
                            isAdd = InsertEmp(d);
                            if (isAdd)
                            {
                                // For adds, SetUpdateEmpLog runs after a successful insert. For
                                // edits it runs before UpdateEmpNoPhoto, so the comparison with
                                // the cached record is made before the database write.
                                SetUpdateEmpLog(d, true);
                                EmpUpdateLog.SetLog("新增人员:卡号" + APExternal.ToString(d["CardNo"], "") + "名称:" + APExternal.ToString(d["EmployeeName"], "") + "工号:" + APExternal.ToString(d["EmployeeCode"], ""));
                            }
                            employeeID = d["EmpID"];
							EmpID= APExternal.ToString(employeeID, "");
                            EmployeeIDType = 1;
                        }
                        else if (id0 == 2)
                        {
                            SetUpdateEmpLog(d);
                            isAdd = UpdateEmpNoPhoto(d, false);
                            if (isAdd)
                            {
                                EmpUpdateLog.SetLog("修改人员:卡号" + APExternal.ToString(d["CardNo"], "") + "名称:" + APExternal.ToString(d["EmployeeName"], "") + "工号:" + APExternal.ToString(d["EmployeeCode"], ""));
                            }
                            EmpID = APExternal.ToString(d["EmpID"], "");
                            employeeID = id.ToString();
                            EmployeeIDType = 2;
                            // A change away from independent settings (accids -1) to another
                            // ACCESSID is logged, and the per-employee access rows are deleted.
                            if (auths != newAcsId && auths == "-1")
                            {
                                var curOne = MemoryTBHandle.VEmployee.GetEmpCodeData(d["EmployeeCode"].ToString());
                                if (curOne != null && curOne.Count > 0)
                                {
                                    int _EmployeeID = APExternal.ToInt(curOne["EmployeeID"], 0);
                                    string batRecord = WebServer.BLL.BLLAuthorityUpdateLog.GetAuthorityUpdateString(_EmployeeID,new List<int>()
                                    {
                                        APExternal.ToInt(newAcsId,0)
                                    });
                                    WebServer.Log.AuthorityUpdateLog.SetLog("SaveEmps-UpdateEmp-" +
                                                                      $"{AcsLanguage.ChangeLang.GetBackstageString("BLLEmpAcsUp2", "Backstage", "")}" +
                                                                      $":{AcsLanguage.ChangeLang.GetBackstageString("BLLEmpAcsUp8", "Backstage", "")}{APExternal.ToString(d["CardNo"], "")}" +
                                                                      $" {AcsLanguage.ChangeLang.GetBackstageString("BLLEmpAcsUp3", "Backstage", "")}" +
                                                                      $":{APExternal.ToString(d["EmployeeName"], "")}" +
                                                                      $" {AcsLanguage.ChangeLang.GetBackstageString("BLLEmpAcsUp9", "Backstage", "")}:" +
                                                                      $"{APExternal.ToString(d["EmployeeCode"], "")}-" +
                                                                      $"{AcsLanguage.ChangeLang.GetBackstageString("BLLEmpAcsUp16", "Backstage", "")}" +
                                                                      $"{batRecord}");
                                    DALEmployee.DeleteEmpAccess(_EmployeeID.ToString());
                                }
                            }
                        }
                        if (isAdd)
                        {
                            // The customised update task runs on the thread pool with the GUID
                            // EmpID and 0, and the save does not wait for it.
                            Task.Factory.StartNew(() =>
                            {
                                BaseCustomizingEmpUpdateTask.TaskExecute(EmpID, 0);
                            });
                        }
					}

                    if (key != "")
                    {
                        DALEmployee.UpdatePhotoNameByeEmp(employeeID.ToString(), key, EmployeeIDType);
                    }
                    if (rp != null)
                    {
                        if (APExternal.ToBoolean(rp["error"]))
                        {
                            if (APExternal.ToString(d["isVisitor"], "") == "1")
                            {
                                Hashtable vwx = new Hashtable();
                                vwx["EmployeeName"] = d["EmployeeName"];
                                vwx["QRCode"] = XMVisitorQRCode;
                                vwx["MaxCardTimes"] = d["MaxCardTimes"];
                                vwx["EndDate"] = d["EndDate"];
                                vwx["VisitorJob"] = d["VisitorJob"];
                                vwx["VisitorDept"] = d["VisitorDept"];
                                vwx["VisitorPerson"] = d["VisitorPerson"];
                                string result = APExternal.Encode(vwx);
                                return result;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    EmpLog.SetLog(e.ToString());
                }
            }
            if (rp != null)
            {
                if (!APExternal.ToBoolean(rp["error"]))
                {
                    // rp["result"] already holds encoded JSON, so the reply is that JSON text
                    // encoded again as a string. SaveEmpsByLayuiAccess encodes the whole rp
                    // instead.
                    string result = APExternal.Encode(rp["result"].ToString());
                    return result;
                }
            }
            return "";
        }
        /// <summary>
        /// 设置日志
        /// </summary>
        /// <param name="emp">人员缓存</param>
        /// <param name="IsAdd">是否添加操作</param>
        private void SetUpdateEmpLog(Hashtable emp,bool IsAdd = false)
        {
            // Writes an audit entry for an employee add or edit. Names for ACCESSID, JobID and
            // DeptID are first filled into emp from the caches, with -1 shown as Independent
            // settings. For an edit, each watched key is compared with the cached record, and
            // differing ones are logged as old>new display values. For an add, every non-empty
            // display field is listed. Nothing is logged without an EmpID, for an edit with no
            // cached record, or when no line was produced.
            string empid = APExternal.ToString(emp["EmpID"], "");
            if (string.IsNullOrEmpty(empid))
            {
                return;
            }
            var wa = MemoryTBHandle.VEmployee.GetEmpDataEmpID(empid);
            if (!IsAdd)
            {
                if (wa == null || wa.Count == 0)
                {
                    return;
                }
            }
            emp["AccessName"] = "";
            string acsID = APExternal.ToString(emp["ACCESSID"], "");
            if (acsID == "-1")
            {
                emp["AccessName"] = "Independent settings";
            }
            else
            {
                var acshs = MemoryTBHandle.TACCESS.GetACCESS(acsID);
                if (acshs != null && acshs.Count > 0)
                {
                    emp["AccessName"] = APExternal.ToString(acshs["AccessName"], "");
                }
            }
            string JobIDStr = APExternal.ToString(emp["JobID"], "");
            if (JobIDStr != "0")
            {
                string JobNameStr = MemoryTBHandle.tJob.GetNameByJobid(JobIDStr);

                emp["JobName"] = JobNameStr;
            }
            string DeptIDStr = APExternal.ToString(emp["DeptID"], "");
            if (DeptIDStr != "0")
            {
                string DeptNameStr = MemoryTBHandle.tDeptA.GetNameByDeptid(DeptIDStr);
                emp["DeptName"] = DeptNameStr;
            }
            var LogBuider = new StringBuilder();
            // Each entry maps the key compared on edit to a label and the field that is shown.
            // Example: JobID 3 in the cache and 5 in emp differ, so the line reads Job:<cached
            // JobName>><new JobName>.
            var UpdateContrast = new Dictionary<string, string[]>();
            UpdateContrast["EmployeeCode"] = new string[] { "Code", "EmployeeCode" };//工号
            UpdateContrast["EmployeeName"] = new string[] { "Name", "EmployeeName" };//名字
            UpdateContrast["EnglishName"] = new string[] { "English Name", "EnglishName" };
            UpdateContrast["CardNo"] = new string[] { "CardNo", "CardNo" };
            UpdateContrast["EmpEnable"] = new string[] { "Enable", "EmpEnable" };
            UpdateContrast["QRCode"] = new string[] { "QRCode", "QRCode" };
            UpdateContrast["PersonCode"] = new string[] { "ID", "PersonCode" };
            UpdateContrast["Home"] = new string[] { "Address", "Home" };
            UpdateContrast["Phone"] = new string[] { "Phone", "Phone" };
            UpdateContrast["EndDate"] = new string[] { "Period of validity", "EndDate" };
            UpdateContrast["ACCESSID"] = new string[] { "Limits of authority", "AccessName" };
            UpdateContrast["JobID"] = new string[] { "Job", "JobName" };
            UpdateContrast["DeptID"] = new string[] { "Department", "DeptName" };
            // EmpEnable becomes "1" only from the text "True"; any other value gives "0". For an
            // edit the cached side is normalised, and for an add the incoming side.
            if (!IsAdd)
            {
                string enable = APExternal.ToString(wa["EmpEnable"], "");
                enable = enable == "True" ? "1" : "0";
                wa["EmpEnable"] = enable;
            }
			else
			{
				var ekop= APExternal.ToString(emp["EmpEnable"], "");
				ekop = ekop == "True" ? "1" : "0";
				emp["EmpEnable"] = ekop;
			}
            if (!IsAdd)
            {
                foreach (var row in UpdateContrast)
                {
                    if (APExternal.ToString(wa[row.Key], "") != APExternal.ToString(emp[row.Key], ""))
                    {
                        LogBuider.Append(row.Value[0] + ":" + APExternal.ToString(wa[row.Value[1]], "-") + ">" + APExternal.ToString(emp[row.Value[1]], "-") + "\n");
                    }
                }
            }
            else
            {
                foreach (var row in UpdateContrast)
                {
                    if (APExternal.ToString(emp[row.Value[1]], "") != "")
                    {
                        LogBuider.Append(row.Value[0] + ":" + APExternal.ToString(emp[row.Value[1]], "") + "\n");
                    }
                }
            }
            var tips = LogBuider.ToString();
            if (tips.Length > 0)
            {
                EmpLog.SetLog(APExternal.ToString(emp["UserName"], "") + "-Update Personnel information-" + APExternal.ToString(emp["EmployeeName"], "-")+":"+tips);
                mediator.SaveLog(tips, AcsLanguage.ChangeLang.GetBackstageString(IsAdd? "AddEmp" : "UpdateEmp", "Backstage", ""), true);
            }
        }
        #region 权限
        /// <summary>
        /// Schema for the rows that InsertDoorTZ takes. The two builders in this class, in
        /// SaveEmpAcs and SaveEmpsByLayuiAccess, leave ControlID unset.
        /// </summary>
        private DataTable GetEmpAccessTableStructure()
        {
            DataTable dtEmpAccess = new DataTable();
            dtEmpAccess.Columns.Add("EmployeeID", System.Type.GetType("System.Int32"));
            dtEmpAccess.Columns.Add("AreaID", System.Type.GetType("System.Int32"));
            dtEmpAccess.Columns.Add("ControlID", System.Type.GetType("System.Int32"));
            dtEmpAccess.Columns.Add("DoorID", System.Type.GetType("System.Int32"));
            dtEmpAccess.Columns.Add("DoorIndex", System.Type.GetType("System.Int32"));
            dtEmpAccess.Columns.Add("TzItem", System.Type.GetType("System.Int32"));
            dtEmpAccess.Columns.Add("AccessNID", System.Type.GetType("System.Int32"));
            dtEmpAccess.Columns.Add("STDoor", System.Type.GetType("System.String"));
            dtEmpAccess.Columns.Add("Type", System.Type.GetType("System.Int32"));
            return dtEmpAccess;
        }
        #endregion
        /// <summary>
        /// Stores the photo data text through empPhoto and records the key with
        /// UpdatePhotoNameByeEmp. type selects GUID or numeric lookup, as in the save paths. The
        /// returned key carries the save time in parentheses, and errors are logged and yield an
        /// empty string.
        /// </summary>
        public string SaveEmployeePhotoA(object vData, object empid, string filePath, int type)
        {
            try
            {
                string strdata = APExternal.ToString(vData, "");
                string id = APExternal.ToString(empid, "");
                string key=GlobalData.empPhoto.SaveEmpPhoto(id, strdata, null);                
                DALEmployee.UpdatePhotoNameByeEmp(id, key, type);
                return key + "(" + DateTime.Now.ToString() + ")";

            }
            catch (Exception e)
            {

                WebSocketLog.SetLog("SaveEmployeePhoto:" + e.Message);

                return "";
            }
        }
        /// <summary>
        /// Same as SaveEmployeePhotoA, but records the name through UpdatePhotoNameById and returns
        /// the bare key.
        /// </summary>
        public string SaveEmployeePhoto(object vData, object Id, string filePath,int type)
        {
            try
            {
                string strdata = APExternal.ToString(vData, "");
                string id = APExternal.ToString(Id, "");
                string key=GlobalData.empPhoto.SaveEmpPhoto(id, strdata, null);
                this.UpEmpPhotoName(id, key);            
                return key;
            }
            catch (Exception e)
            {
                WebSocketLog.SetLog("SaveEmployeePhoto:" + e.Message);
                return "";
            }
        }
        
        /// <summary>
        /// Deletes the employee's current photo file under ProjectData\EmpPhoto. When PhotoName is
        /// empty the path is the folder itself; File.Exists returns false for a directory, so
        /// nothing is deleted.
        /// </summary>
        private void DeleteEmpOldImage(string tempFile, string id)
        {
            Hashtable Emp = DALEmployee.GetEmployeeByEmp(id);
            string PhotoName = APExternal.ToString(Emp["PhotoName"],"");
            PhotoName = $"{tempFile}{"ProjectData\\EmpPhoto\\" + PhotoName}";
            if (File.Exists(PhotoName))
            {
                File.Delete(PhotoName);
            }

        }
        /// <summary>
        /// Reads the cache, unlike the database-backed GetEmpCard, GetEmpPIN and GetEmpCode above.
        /// Each of these lookups passes its column name to VEmployee.GetEmployeeByCode.
        /// </summary>
        public Hashtable GetEmpData(string Card)
        {
            var wa = MemoryTBHandle.VEmployee.GetEmployeeByCode("CardNo", Card, true);
            return wa;
        }
        public Hashtable GetEmpQRCodeData(string Qrcode)
        {
            return MemoryTBHandle.VEmployee.GetEmployeeByCode("QRCode", Qrcode, true);
        }
        public Hashtable GetEmpEmpIDData(string EmpID)
        {
            return MemoryTBHandle.VEmployee.GetEmployeeByCode("EmpID", EmpID, true);
        }
		public Hashtable GetEmpPINData(string Pin)
		{
			return MemoryTBHandle.VEmployee.GetEmployeeByCode("Pin", Pin, true);
		}
		public Hashtable GetEmpEmployeeIDData(int EmployeeID)
		{
			return MemoryTBHandle.VEmployee.GetEmployeeByCode("EmployeeID", EmployeeID.ToString(), true);
		}
		public Hashtable GetEmpPersonCode(string personCode)
        {
            return MemoryTBHandle.VEmployee.GetEmployeeByCode("PersonCode", personCode, true);
        }
    }
}

/*
 * Queues device callback payloads and turns each one into a stored card event on a single
 * background task. AddTask wraps the JSON and a type name in a TaskModel and enqueues it; the loop
 * begun by Start dequeues one item at a time and passes it to FaceCallBack. The type name selects
 * a DataHandle subclass, created by reflection and cached, that converts the JSON into a Hashtable
 * with shared keys such as Serial, ip, time, id, card, temperature and FaceSnap. FaceCallBack then
 * finds the person and controller in the memory tables, works out the event type, checks
 * Dog.GetDogVerification and hands an MTmpCardEvent to CardEventRecordHandle.Add.
 */
using System.Collections.Generic;
using AcsSystem;
using System;
using System.Collections;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using WebServer.CardEventRecord;
using WebServer.FaceCallBack;
using WebServer.FaceCallBack.Model;

namespace WebServer.FaceCallBack
{
    public class FaceCallBackHandle
    {
        /// <summary>
        /// Read and written only by FaceCallBack and CreateDataHandle, which both run on the single
        /// consumer task.
        /// </summary>
        static Dictionary<string, DataHandle> DataHandleList = new Dictionary<string, DataHandle>();

        /// <summary>
        /// Synchronized so that callers of AddTask and the consumer task can share it.
        /// </summary>
        static Queue taskList = Queue.Synchronized(new Queue());

        static bool IsStart = false;

        public static void Start()
        {
            if (IsStart == false)
            {
                IsStart = true;
                Task.Factory.StartNew(onTask);
            }
        }

        static void onTask()
        {
            while (IsStart)
            {
                try
                {
                    object o = null;
                    // With a single consumer, a non-zero Count means the following Dequeue finds
                    // an item.
                    if (taskList.Count > 0)
                    {
                        o = taskList.Dequeue();
                    }

                    TaskModel tk = o as TaskModel;
                    if (tk != null)
                    {
                        FaceCallBack(tk.json, tk.type);
                    }
                    else
                    {
                        // When the queue is empty, the loop polls again after 100 ms.
                        Thread.Sleep(100);
                    }
                }
                catch (Exception ex)
                {
                    Thread.Sleep(100);
                }

            }
        }

        public static void AddTask(string json, string type)
        {
            TaskModel tk = new TaskModel();
            tk.json = json;
            tk.type = type;
            taskList.Enqueue(tk);

        }

        static DataHandle CreateDataHandle(string className)
        {
            try
            {
                if (string.IsNullOrEmpty(className) == false)
                {
                    // For example, type "KF2" resolves to WebServer.FaceCallBack.KF2DataHandle.
                    // CreateInstance yields null for an unknown name, and that null is cached as
                    // well, so later payloads of that type are skipped without another lookup.
                    DataHandle dh = (DataHandle)System.Reflection.Assembly.Load("WebServer").CreateInstance("WebServer.FaceCallBack." + className + "DataHandle");
                    DataHandleList[className] = dh;
                    return dh;
                }
            }
            catch (Exception ex)
            {

            }
            // Reached for an empty type name or when loading throws; nothing is cached then, so
            // the load is tried again on the next payload.
            return null;
        }

        static void FaceCallBack(string json, string type)
        {
            try
            {
                Hashtable data = new Hashtable();

                DataHandle dh = null;

                if (DataHandleList.ContainsKey(type))
                {
                    dh = DataHandleList[type];
                }
                else
                {
                    dh = CreateDataHandle(type);
                }

                if (dh == null)
                {
                    return;
                }

                // A null result means the handler rejected the payload, and nothing is recorded.
                data = dh.DataToHashtable(json);

                if (data == null)
                {
                    return;
                }

                string Serial = APExternal.ToString(data["Serial"], "");

                Hashtable hTempP;

                string PersonCode = APExternal.ToString(data["Identity"], "");
                string card = APExternal.ToString(data["card"], "");
                // 读卡器

                if (card.Length > 10)
                {
                    // A card value longer than 10 characters is looked up as a person code: an
                    // 11-digit card replaces PersonCode, while "12345" stays a card.
                    PersonCode = card;
                }

                // Lookup order is PersonCode first, then CardNo, then EmployeeID from data["id"].
                if (PersonCode != "")
                {
                    hTempP = MemoryTBHandle.VEmployee.GetEmployeeByCode("PersonCode", PersonCode, true);
                }
                else if (card != "")
                {
                    hTempP = MemoryTBHandle.VEmployee.GetEmployeeByCode("CardNo", card, true);
                }
                else
                {
                    hTempP = MemoryTBHandle.VEmployee.GetEmployeeByCode("EmployeeID", data["id"].ToString(), true);
                }

                List<Hashtable> cList = MemoryTBHandle.vControl.QueryAllControlList();
                if (cList.Count == 0)
                {
                    AcsBS.FaceCallBackLog.SetLog("查询到的控制器的数量为0");
                    return;
                }

                // A controller matches on IP or on Serial; only the first match is used below.
                var ca = cList.AsEnumerable().Where(t => t["IP"].ToString() == APExternal.ToString(data["ip"], "") || t["Serial"].ToString() == Serial);

                // 如果存储到的回掉是异常的 那么卡号修改为测试卡号
                // 方便添加异常记录事件

                bool IsModifyCardNo = false;


                string bwqrz = APExternal.ToString(data["temperature"], "");

                // Example: with OutliersTemperature 37.3, a reading of "37.5" sets IsModifyCardNo
                // and "36.8" leaves it false; no reading also leaves it false.
                if (bwqrz != "")
                {
                    double snrz = double.Parse(bwqrz);
                    if (snrz >= AcsSystem.GlobalAPConfig.Temperature.DataModel.OutliersTemperature)
                    {
                        IsModifyCardNo = true;
                    }
                    else
                    {
                        IsModifyCardNo = false;
                    }
                }

                // An unknown person with a temperature reading gets a placeholder card number,
                // "7654321" when the reading is abnormal and "1234567" otherwise. This adds a key,
                // so the event-type step below no longer treats the record as an unknown person.
                if (hTempP.Count == 0)
                {
                    if (bwqrz != "")
                    {
                        if (IsModifyCardNo)
                        {
                            hTempP["CardNo"] = "7654321";
                        }
                        else
                        {
                            hTempP["CardNo"] = "1234567";
                        }
                    }
                }

                int OpenInOut = 1;
                int ControlID = 0;
                if (ca.Count() > 0)
                {
                    Hashtable hTemp = ca.First();
                    // The matched controller's Serial replaces the payload's, so a match by IP
                    // still records the controller's serial.
                    Serial = APExternal.ToString(hTemp["Serial"], "");
                    OpenInOut = APExternal.ToInt(hTemp["CardsOpenInOut"], 1);
                    ControlID = APExternal.ToInt(hTemp["ControlID"], 0);

                    int IsReader1 = APExternal.ToInt(hTemp["IsReader"], 0);

                    // Controllers flagged as readers produce no record here.
                    if (IsReader1 > 0)
                    {
                        AcsBS.FaceCallBackLog.SetLog(Serial + "是作为读头使用 禁止上传记录");
                        return;
                    }
                }

                // 默认数据事件类型
                int EventType = 0;

                // Only an empty person table gives 1. A known person gives 104 for an abnormal
                // temperature or 11 when the controller's CardsOpenInOut is 1, and 10 for any
                // other value.
                if (hTempP.Count == 0)
                {
                    EventType = 1;
                }
                else
                {
                    if (OpenInOut == 1)
                    {
                        EventType = IsModifyCardNo ? 104 : 11;
                    }
                    else
                    {
                        EventType = 10;
                    }
                }

                // 判断授权狗
                if (Dog.GetDogVerification() == false)
                {
                    // This check runs after all lookups, so an unverified state drops the record
                    // with only this log line.
                    AcsBS.FaceCallBackLog.SetLog("加密狗验证失败 不存储刷卡记录");
                    return;
                }



                MTmpCardEvent mTmp = new MTmpCardEvent();

                mTmp.Serial = Serial;
                mTmp.CardNo = APExternal.ToString(hTempP["CardNo"], "");

                // The time key is required: a missing value throws, and the catch below logs it.
                mTmp.EventTime = data["time"].ToString();
                mTmp.EventType = EventType;
                mTmp.Reader = 0;
                mTmp.DoorIndex = 1;

                mTmp.HTMP = bwqrz;

                // Holds only the GUID file name written by the handler, without folder or
                // extension.
                mTmp.PhotoFileName = APExternal.ToString(data["FaceSnap"], "");


                CardEventRecordHandle.Add(mTmp, false);

            }
            catch (Exception ex)
            {
                WebServerLog.SetLog(ex.ToString());
            }
        }
    }
}

/*
 * Lets the external interface list controllers and send commands to them. OperationController
 * binds the request and picks the target. A ControlID of "-1" sends the command to every door of
 * every supported controller on a background task. Any other ControlID sends it to one controller
 * and door. Operation maps the numeric OperationType to one WebServer.Service call, and GetRet
 * turns the text that call returns into 1 or 0 for the response code.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using AcsSystem;
using WebServer;

namespace UploadEvent
{
    public class InterfaceController
    {
        private DAInterfaceController dal = new DAInterfaceController();
        private WebServer.Service service = new WebServer.Service();
        private Mediator mediator = Mediator.GetMediator();

        public object QueryController()
        {
            return dal.QueryController();
        }

        /// <summary>
        /// Returns the bool false when OperationType is missing or zero. Otherwise it returns the
        /// int from GetRet. In broadcast mode that int is 1 as soon as the task is queued, before
        /// any device has answered.
        /// </summary>
        public object OperationController(string json, string mess)
        {
            MOperationController mc;
            var dataModel = new MCurrency.CMOperationController();
            dataModel = JSON.JsonToModel<MCurrency.CMOperationController>(dataModel, json);
            if (dataModel == null || dataModel.OperationType == 0)
            {
                 mess = "未提供参数OperationType";
                return false;
            }
            else
            {
                mc = dataModel.Data;
            }
            string ret = "false";
            if (mc.ControlID == "-1")
            {
                // The broadcast runs on the thread pool, so the request does not wait for every
                // controller. Exceptions inside it are only logged and never reach the caller.
                System.Threading.Tasks.Task.Factory.StartNew(() => 
                 {
                     try
                     {
                         var dic = mediator.GetAllHardware();
                         foreach (var item in dic.Values)
                         {
                             // Only gate, one-, two- and four-door and face controllers are
                             // included. Any other hardware in the mediator's table is skipped.
                             if (item.Data.ModeType == TControlType.TAP_Gate || item.Data.ModeType == TControlType.TAP_1Door || item.Data.ModeType == TControlType.TAP_2Door || item.Data.ModeType == TControlType.TAP_4Door || item.Data.ModeType == TControlType.TAP_HqFace)
                             {
                                 int count = 0;
                                 // Gates use a fixed count of 2. Other types ask the hardware for
                                 // its door count. A four-door unit therefore runs Operation with
                                 // DoorAddress "0" to "3".
                                 if (item.Data.ModeType == TControlType.TAP_Gate)
                                 {
                                     count = 2;
                                 }
                                 else
                                 {
                                     count = item.hardwareType.GetDoorNumofControl();
                                 }
                                 for (int i = 0; i < count; i++)
                                 {
                                     // The one request model is reused and overwritten for each
                                     // door. The calls run in sequence on this task, so each one
                                     // sees the values set just before it.
                                     mc.ControlID = item.Data.ControlID.ToString();
                                     mc.Serial = item.Data.Serial;
                                     mc.DoorAddress = i.ToString();
                                     Operation(dataModel.OperationType, mc, mess);
                                 }
                             }
                         }
                     }
                     catch (Exception ex)
                     {
                         InterfaceLog.SetLog(ex.ToString());
                     }

                 });
                ret = "true";
            }
            else
            {
                ret = Operation(dataModel.OperationType, mc, mess);
            }
            return GetRet(ret);
        }

        /// <summary>
        /// Maps OperationType 1 to 12 to a service call and returns that call's text result. An
        /// unknown type returns "false".
        /// </summary>
        private string Operation(int OperationType, MOperationController mc, string mess)
        {
            mess = "";
            string ret = "false";
            if (OperationType == 1)//常闭，清除开门、清除关门
            {
                ret = service.OpenDoor(mc.Serial, mc.ControlID, mc.DoorAddress);
            }
            else if (OperationType == 2)//常开，清除开门、清除关门
            {
                ret = service.CloseDoor(mc.Serial, mc.ControlID, mc.DoorAddress);
            }
            else if (OperationType == 3)//常亮
            {
                ret = service.LockORUnlock(mc.Serial, mc.ControlID, mc.DoorAddress, true);//锁定是true，解除是false
            }
            else if (OperationType == 4)//还原
            {
                ret = service.LockORUnlock(mc.Serial, mc.ControlID, mc.DoorAddress, false);//锁定是true，解除是false
            }
            else if (OperationType == 5)//布防
            {
                // SetAlarm, SetFire and ReSet take a JSON array of serials. Serial S1 is sent as
                // ["S1"], so one controller is addressed as a one-element list. DoorAddress is not
                // passed for these operations.
                ret = service.SetAlarm("[\"" + mc.Serial + "\"]", mc.ControlID, 1);
            }
            else if (OperationType == 6)//撤防
            {
                ret = service.SetAlarm("[\"" + mc.Serial + "\"]", mc.ControlID, 0);
            }
            else if (OperationType == 7)//火警
            {
                ret = service.SetFire("[\"" + mc.Serial + "\"]", mc.ControlID, 1);
            }
            else if (OperationType == 8)//解除火警
            {
                ret = service.SetFire("[\"" + mc.Serial + "\"]", mc.ControlID, 0);
            }
            else if (OperationType == 9)//常闭，开门保持、清除关门
            {
                ret = service.OpenDoorLong(mc.Serial, mc.ControlID, mc.DoorAddress);
            }
            else if (OperationType == 10)//初始化
            {
                ret = service.ReSet("[\"" + mc.Serial + "\"]");
            }            
            else if (OperationType == 11)//重新下载白名单
            {
                // DownloadCard and SendPara return bools. They are turned into "true" or "false"
                // so GetRet can read every result the same way.
                ret = service.DownloadCard(mc.Serial)?"true":"false";
            }
            else if (OperationType == 12)//重新下载参数
            {
                ret = service.SendPara(mc.Serial)?"true":"false";
            }
            else
            {
                mess = "参数OperationType未正确提供";
            }
            return ret;
        }

        /// <summary>
        /// Text that contains the success word gives 1 and text that contains the failure word
        /// gives 0. Checking the words first lets a descriptive service message decide the result
        /// before APExternal.ToBoolean reads the rest, such as "true" or "false".
        /// </summary>
        private int GetRet(string ret)
        {
            var res = 0;
            if (ret.Contains("成功"))
            {
                res = 1;
            }
            else if (ret.Contains("失败"))
            {
                res = 0;
            }
            else
            {
                res = WebServer.APExternal.ToBoolean(ret) ? 1 : 0;
            }

            return res;
        }
    }
}

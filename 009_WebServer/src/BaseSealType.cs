/*
 * Turns a controller ID, a door record or an employee row into the arguments that the inherited
 * TcpBaseData frame builders take, and returns the finished frame bytes. Controller frames look
 * the controller up through Mediator and return null when it is not registered. Door frames first
 * build a Hashtable with parsed values and defaults and then wrap it in RDoor. Card frames convert
 * the employee row with THardwareList.ToEmpDownload. The empty subclasses add no behaviour; the
 * face-model branch swaps the card frame for a FaceHttpData command.
 */
using System;
using System.Collections;
using WebServer.ControllerDistribute;

namespace WebServer
{
    /// <summary>
    /// 拉取模式的命令封装（ControllerSealBase 用）：在 TcpBaseData 帧之上，按控制器ID/门/人员行取数据。
    /// ReflexFactory 按型号名找 "SealType" + 型号（TAP_1Door → SealType1Door）
    /// </summary>
    public class BaseSealType : TcpBaseData
    {
        /// <summary>
        /// Returns null when Mediator has no controller for the ID; each public caller then returns
        /// null instead of building a frame.
        /// </summary>
        private static RController GetController(string ControllerID)
        {
            APControl c = Mediator.GetMediator().GetControlByID(ControllerID);
            return c == null ? null : c.Data;
        }

        /// <summary>控制器参数帧(99)</summary>
        public virtual byte[] SetControl(string ControllerID)
        {
            RController rc = GetController(ControllerID);
            // The cast to object selects the inherited SetControl(object) overload, so the frame
            // comes from the base builder rather than this string overload.
            return rc == null ? null : SetControl((object)rc);
        }

        /// <summary>控制器ESD参数帧(211)</summary>
        public virtual byte[] SetControlESD(string ControllerID)
        {
            RController rc = GetController(ControllerID);
            return rc == null ? null : SetControlCESD(rc);
        }

        /// <summary>门时区帧(13)</summary>
        public virtual byte[] GetControllerOpeningHours(RDoorTZ tz)
        {
            // DoorAddress is narrowed to a byte, so only its low eight bits reach the frame.
            return AddTimeZone((byte)tz.DoorAddress, tz.Item, tz.FrmTime, tz.ToTime, tz.week, tz.PassBack, tz.Indetify, tz.EndDate, tz.Group);
        }

        /// <summary>门参数帧(97)</summary>
        public virtual byte[] GetSetDoor(MPullDoor dr)
        {
            // DoorID and ControlID are always 0, DoorName is empty and DoorEnable is true,
            // whatever the input holds. Numeric fields fall back to defaults when they cannot be
            // parsed; for example, an empty OpenTime becomes 5 seconds.
            Hashtable rec = new Hashtable();
            rec["DoorID"] = 0;
            rec["ControlID"] = 0;
            rec["DoorName"] = "";
            rec["DoorAddress"] = APExternal.ToInt(dr.DoorAddress, 0);
            rec["OpenTime"] = APExternal.ToInt(dr.OpenTime, 5);
            rec["CloseOutTime"] = APExternal.ToInt(dr.CloseOutTime, 0);
            // These two flags are stored as booleans that are true for any nonzero value, so "2"
            // and "1" both give true.
            rec["DoorAlerm2Long"] = APExternal.ToInt(dr.DoorAlerm2Long, 0) != 0;
            rec["PassBack"] = APExternal.ToInt(dr.PassBack, 0) != 0;
            rec["DoorEnable"] = true;
            rec["AlarmMast"] = APExternal.ToInt(dr.DoorAlarmMast, 0);
            rec["AlarmTime"] = APExternal.ToInt(dr.AlarmTime, 0);
            rec["MCardsOpen"] = APExternal.ToInt(dr.MCardsOpen, 0);
            rec["MCardsOpenInOut"] = APExternal.ToInt(dr.MCardsOpenInOut, 0);
            rec["ControlAlarmTime"] = APExternal.ToInt(dr.DoorAlarmTime, 0);
            rec["fireTime"] = APExternal.ToInt(dr.fireTime, 0);
            rec["DuressPIN"] = dr.DuressPIN;
            rec["LiftDoorJson"] = dr.LiftDoorJson;
            return SetDoor(new RDoor(rec));
        }

        /// <summary>单卡帧(98)：人员行（EmployeeID, CardNo, pin, EmployeeName, QRCode, PersonCode, EndDate, Serial, TZ）</summary>
        public virtual byte[] GetAddCardr(Hashtable Employee)
        {
            REmpDownload v = THardwareList.ToEmpDownload(Employee);
            // TZ must already be a byte array; anything else, including a missing key, gives the
            // default of four bytes set to 1.
            byte[] tz = Employee["TZ"] as byte[];
            if (tz == null) tz = new byte[] { 1, 1, 1, 1 };
            // Public pull parameters are looked up by the row's Serial, and a missing Serial is
            // looked up as an empty string.
            MPullPublicParam pp = PullPublicParam.GetMPullPublicParam(APExternal.ToString(Employee["Serial"], ""));
            // The start date is set one hour before the current time, and the enable flag is sent
            // as 1 or 0.
            return AddCard(v.EmployeeID, v.CardNo, v.pin, v.EmployeeName, v.QRCode, v.China, tz, (byte)(v.EmpEnable ? 1 : 0),
                DateTime.Now.AddHours(-1), v.EndDate, pp, Employee);
        }
    }

    /// <summary>
    /// These subclasses inherit every frame builder unchanged; they differ from BaseSealType only
    /// by name.
    /// </summary>
    public class SealType1Door : BaseSealType { }
    public class SealType2Door : BaseSealType { }
    public class SealType4Door : BaseSealType { }
    public class SealTypeLift : BaseSealType { }
    public class SealTypeHttp : BaseSealType { }
    public class SealTypeGate : BaseSealType { }
    public class SealTypeCloudC : BaseSealType { }
    public class SealTypeCloudC2Door : BaseSealType { }
    public class SealTypeCloudC4Door : BaseSealType { }
    public class SealTypeGateESD : BaseSealType { }
    public class SealTypeMfdQR : BaseSealType { }

    /// <summary>
    /// 人脸机等(FaceTypeHandle 所列型号与 HQ)：人员命令为 FaceHttpData 的 JSON(Index, Name, CardNo, Status, photo=照片名)，驱动的 AddCard(PullCmd) 解析
    /// </summary>
    public class SealTypeFace : BaseSealType
    {
        /// <summary>
        /// The face version sends the photo name instead of a QR code, with no time-zone bytes and
        /// no public parameters. The status is 1 only when the employee is enabled and not deleted,
        /// so a deleted employee is sent with status 0.
        /// </summary>
        public override byte[] GetAddCardr(Hashtable Employee)
        {
            REmpDownload v = THardwareList.ToEmpDownload(Employee);
            return new FaceHttpData().AddCard(v.EmployeeID, v.CardNo, v.pin, v.EmployeeName, v.photo, v.China, null, (byte)(v.EmpEnable && !v.Deleted ? 1 : 0),
                DateTime.Now.AddHours(-1), v.EndDate, null, Employee);
        }
    }
    /// <summary>
    /// These face-model names inherit the FaceHttpData card command without change.
    /// </summary>
    public class SealTypeHqFace : SealTypeFace { }
    public class SealTypeKfFace : SealTypeFace { }
    public class SealTypeLkFace : SealTypeFace { }
    public class SealTypeHM001Face : SealTypeFace { }
    public class SealTypeZGYZT : SealTypeFace { }
    public class SealTypeMfdFace : SealTypeFace { }
    public class SealTypeZKFace : SealTypeFace { }
    public class SealTypeZKFP : SealTypeFace { }
    public class SealTypeCyFace : SealTypeFace { }
    public class SealTypeDHFace : SealTypeFace { }
    public class SealTypeMHKZHG5Face : SealTypeFace { }
    public class SealTypeYCFace : SealTypeFace { }
    public class SealTypeYfFace : SealTypeFace { }
    public class SealTypeZKFaceFP : SealTypeFace { }
    public class SealTypeBaiDuAIFace : SealTypeFace { }
    public class SealTypeXjcFace : SealTypeFace { }
    public class SealTypeGardaBexFace : SealTypeFace { }
    public class SealTypeKsFace : SealTypeFace { }
    public class SealTypePullCloud : BaseSealType { }
}

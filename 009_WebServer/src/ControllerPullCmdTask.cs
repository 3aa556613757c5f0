/*
 * Serves queued device commands from the TPullCmd table in pull mode. Each heartbeat reports the
 * result of the previous command, marks it finished, and fetches the controller's next pending
 * row, where pending means Result is NULL. GetAckHeart wraps that command into a heartbeat reply
 * frame using the model-specific TcpBaseData. Commands are stored as hex text and decoded by
 * HexToBytes.
 */
using System;
using System.Data;
using System.Text;
using WebServer.ControllerDistribute.Model;

namespace WebServer
{
    /// <summary>
    /// 拉取模式下发：设备心跳带回上一条命令的流水号与结果，服务器记录结果并取出该设备的下一条 TPullCmd 命令
    /// </summary>
    public static class ControllerPullCmdTask
    {
        /// <summary>是否启用拉取下发</summary>
        public static bool Enable = true;

        public static bool GetEnable()
        {
            return Enable;
        }

        /// <summary>
        /// 记录上一条命令的结果（lastId 为 0 表示没有），取下一条未执行命令
        /// </summary>
        public static PullCmd GetAckHeartPublic(string serial, uint lastId, byte status)
        {
            if (!Enable || string.IsNullOrEmpty(serial))
                return null;
            try
            {
                APControl control = Mediator.GetMediator().GetControlBySerial(serial);
                if (control == null || control.Data == null || control.Data.ControlID <= 0)
                    return null;
                int controlID = control.Data.ControlID;
                if (lastId > 0)
                {
                    // The ControlID and Result IS NULL conditions limit the update to this
                    // controller's own pending row, so a repeated report for a finished ID changes
                    // nothing.
                    DBSys.Execute("UPDATE TPullCmd SET Result=" + status + ",RunTime=GETDATE(),Finished=1 WHERE ID=" + lastId + " AND ControlID=" + controlID + " AND Result IS NULL");
                }
                // Higher Priority comes first, then the lower ID; for example, ID 9 with priority
                // 2 is sent before ID 5 with priority 1.
                DataTable dt = DBSys.QueryDataTable("SELECT TOP 1 ID,CmdHex FROM TPullCmd WHERE ControlID=" + controlID + " AND Result IS NULL ORDER BY Priority DESC,ID");
                if (dt == null || dt.Rows.Count == 0)
                    return null;
                PullCmd cmd = new PullCmd();
                cmd.ID = Convert.ToUInt32(dt.Rows[0]["ID"]);
                cmd.CmdHex = HexToBytes(APExternal.ToString(dt.Rows[0]["CmdHex"], ""));
                return cmd;
            }
            catch (Exception e)
            {
                // Any error, including a bad hex string, is logged and returns null, so the caller
                // sends a plain heartbeat reply.
                ControllerLog.SetLog("GetAckHeartPublic:" + e.Message);
                return null;
            }
        }

        /// <summary>
        /// 心跳应答帧(86)：带下一条命令（无命令时返回 null，由调用方回普通心跳应答）
        /// </summary>
        public static byte[] GetAckHeart(string serial, uint indexCmd, byte cmdOK)
        {
            PullCmd cmd = GetAckHeartPublic(serial, indexCmd, cmdOK);
            if (cmd == null || cmd.CmdHex == null || cmd.CmdHex.Length == 0)
                return null;
            APControl control = Mediator.GetMediator().GetControlBySerial(serial);
            // When no model-specific builder exists, the base TcpBaseData frame is used.
            TcpBaseData tcp = ReflexFactory.GetTcpBaseData((int)control.Data.ModeType) as TcpBaseData;
            if (tcp == null) tcp = new TcpBaseData();
            return tcp.AckHeart(cmd.ID, (uint)AcsSystem.GlobalAPConfig.View.DataModel.OEMCode, cmd.CmdHex);
        }

        /// <summary>十六进制串（可带空格）转字节</summary>
        public static byte[] HexToBytes(string hex)
        {
            // Spaces and dashes are removed, so "0A-1B 2C" becomes the bytes 0x0A, 0x1B, 0x2C.
            hex = (hex ?? "").Replace(" ", "").Replace("-", "");
            // An odd length drops the last character; for example, "ABC" yields only 0xAB. Non-hex
            // characters make Convert.ToByte throw.
            if (hex.Length % 2 != 0) hex = hex.Substring(0, hex.Length - 1);
            byte[] b = new byte[hex.Length / 2];
            for (int i = 0; i < b.Length; i++)
                b[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return b;
        }
    }
}

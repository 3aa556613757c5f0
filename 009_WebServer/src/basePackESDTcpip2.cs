/*
 * Extends basePackCloudC with ESD handling: swipe records get an APEsd built from fixed buffer
 * positions, card downloads get a check-item byte, and SetESDControl packs a 0xD3 configuration
 * frame.
 */
using static WebServer.APTcpCloudB;
using System;

namespace WebServer
{
    /// <summary>
    /// 新标ESD
    /// </summary>
    public class basePackESDTcpip2 : basePackCloudC
    {

        /// <summary>
        /// 管理类
        /// </summary>
        /// <param name="_mediator"></param>
        public basePackESDTcpip2(Mediator _mediator)
            : base(_mediator)
        {
        }
        /// <summary>
        /// 设置卡的ESD元素
        /// </summary>
        /// <param name="data"></param>
        /// <param name="buffRX"></param>
        public override void SetEventESD(CloudC_RTCPCardData data, byte[] buffRX)
        {
            // Reads absolute frame positions 39–41 and 42–57 rather than header-relative offsets;
            // a shorter frame throws inside unPackReadEventCloudC's try and leaves Esd unset.
            APEsd tEsd = new APEsd();
            tEsd.GetESDResult(buffRX[39]);
            tEsd.GetESDCheckItem(buffRX[40]);
            tEsd.CheckESDComplete(buffRX[41]);
            byte[] bufferes = new byte[16];
            for (int i = 0; i < 16; i++)
            {
                bufferes[i] = buffRX[42 + i];
            }
            tEsd.CheckValue(bufferes);
            data.Esd = tEsd;
        }

        /// <summary>
        /// 下载卡中的ESD元素
        /// </summary>
        /// <param name="vEmp"></param>
        public override void SetSendEmpTcpOneESD(REmpDownload vEmp)
        {

            // A null mode defaults to "0,0,0,0" before parsing, and two bytes follow: the check
            // item, then a zero.
            if (vEmp.ESDMode == null)
            {
                vEmp.ESDMode = "0,0,0,0";
            }
            APEsd tEsd = new APEsd();
            tEsd.SetESDCheckItem(vEmp.ESDMode);
            PutBuf(tEsd.CheckItem());
            PutBuf(0);
        }

        /// <summary>
        /// 设置ESD控制器
        /// </summary>
        /// <param name="value"></param>
        public override void SetESDControl(RController Data, APEsd value)
        {
            try
            {
                // The frame body is the AB-card flag as 1 or 0, CheckDelay, then 16 ESDRange
                // bytes; an ESDRange shorter than 16 throws and is only logged.
                SetBufCommand(0xd3);
                if (value.ESDABCardEabled == true)
                {
                    PutBuf(1);
                }
                else
                {
                    PutBuf(0);
                }
                PutBuf(value.CheckDelay);
                for (int i = 0; i < 16; i++)
                {
                    PutBuf(value.ESDRange[i]);
                }
            }
            catch (Exception e)
            {
                WebSocketLog.SetLog("ESD控制器封包：" + e.Message);
            }
        }
    }
}

/*
 * Keeps one shared CLEDSender and a table of per-IP sender settings, and turns MSendData items
 * into calls on that sender. OpenLed must run for an IP before any send to it, because UpdteLeaf,
 * SnedOneObject and TestSend look the IP up and only log and return when it is absent. The
 * full-screen paths build a root, one chapter, one 500x500 region and one leaf on a handle K.
 * SetData then adds each item by SendType, and K is sent.
 */
using System;
using System.Collections.Generic;

namespace TALSATOR
{
    public static class LEDSendMethod
    {
        static CLEDSender LEDSender;
        /// <summary>
        /// Runs once before the class is first used, and IsStrat starts false, so Do_LED_Startup is
        /// called right after the sender is created.
        /// </summary>
        static LEDSendMethod()
        {
            LEDSender = new CLEDSender();
            if (!IsStrat)
            {
                IsStrat = true;
                LEDSender.Do_LED_Startup();
            }
        }
        const Int32 WM_LED_NOTIFY = 1025;
        static bool IsStrat;
        /// <summary>
        /// 以ip储存所有设备信息
        /// </summary>
        static Dictionary<string, TSenderParam> TDeviceParamList = new Dictionary<string, TSenderParam>();
        /// <summary>
        /// Builds one device's settings and stores them under ip, replacing any earlier entry for
        /// that ip. Convert.ToUInt16(port) throws OverflowException outside 0 to 65535, and the
        /// remote port is fixed at 6666.
        /// </summary>
        private static void SetDeviceParam(string ip, int port, int modelType)
        {


            TSenderParam tSenderParam = new TSenderParam(); ;
            TDeviceParam item = new TDeviceParam();
            item.devType = 1;
            item.comPort = (UInt16)Convert.ToInt16(1);
            item.comSpeed = 0;
            item.locPort = Convert.ToUInt16(port);
            item.rmtHost = ip;
            item.rmtPort = 6666;
            item.dstAddr = (UInt16)Convert.ToInt16(0);
            tSenderParam.notifyMode = 1;
            tSenderParam.wmHandle = 0;
            tSenderParam.wmMessage = WM_LED_NOTIFY; ;
            tSenderParam.modelType = GetColorType(modelType);
            tSenderParam.devParam = item;
            TDeviceParamList[ip] = tSenderParam;

        }
        /// <summary>
        /// Keeps 1 to 4 unchanged and maps every other value to 2, so both 0 and 7 give 2.
        /// </summary>
        private static int GetColorType(int type)
        {
            switch (type)
            {
                case 1:
                    return 1;
                case 2:
                    return 2;
                case 3:
                    return 3;
                case 4:
                    return 4;
                default:
                    return 2;
            }
        }
        #region 公开方法
        /// <summary>
        /// 打开帐户直接调用这个方法
        /// </summary>
        public static void OpenLed(string ip, int port, int IntModelType)
        {
            SetDeviceParam(ip, port, IntModelType);
        }
        /// <summary>
        /// 更新
        /// </summary>
        public static void UpdteLeaf(string ip, Dictionary<string, MSendData> lm)
        {
            // An empty dictionary returns before the IP is checked or anything is built.
            if (lm.Count == 0) { return; }
            if (!TDeviceParamList.ContainsKey(ip))
            {
                LedLog.SetLog("UpdteLeaf:找不到内存中对应ip的设备");
                return;
            }
            // TSenderParam is a struct, so this is a copy: the notifyMode change and the by-ref
            // send touch only the local copy, not the stored entry.
            TSenderParam tSenderParam = TDeviceParamList[ip];
            tSenderParam.notifyMode = 1; ;
            UInt16 K = (UInt16)LEDSender.Do_MakeRoot(
                33, tSenderParam.modelType, -1);
            LEDSender.Do_AddChapter(K, 30000, 1);

            LEDSender.Do_AddRegion(K, 0, 0, 500, 500, 0);


            LEDSender.Do_AddLeaf(K, 10000, 1);


            foreach (MSendData m in lm.Values)
            {
                SetData(m, K);
            }
            LEDSender.Do_LED_SendToScreen(ref tSenderParam, K);


        }
        /// <summary>
        /// 更新单叶（只更新叶子节点）
        /// </summary>
        public static void SnedOneObject(string ip, MSendData m)
        {
            if (!TDeviceParamList.ContainsKey(ip))
            {
                LedLog.SetLog("UpdteLeaf:找不到内存中对应ip的设备");
                return;
            }
            TSenderParam tSenderParam = TDeviceParamList[ip];
            // Builds one object addressed by m.index instead of the root/chapter/region/leaf
            // chain.
            ushort K = (ushort)LEDSender.Do_MakeObject(
                41,
                1,
                0, 0, 0, m.index, tSenderParam.modelType);
            SetData(m, K);
            LEDSender.Do_LED_SendToScreen(ref tSenderParam, K);
            LedLog.SetLog(string.Format("已发送数据:索引-{0}内容-{1}", m.index, m.strValue));
            // Blocks the caller 80 ms after each send, so looping over n objects takes at least n
            // times 80 ms.
            System.Threading.Thread.Sleep(80);
        }
        /// <summary>
        /// Same build as UpdteLeaf for one item, but with no empty check.
        /// </summary>
        public static void TestSend(string ip, MSendData mSendData)
        {
            if (!TDeviceParamList.ContainsKey(ip))
            {
                LedLog.SetLog("UpdteLeaf:找不到内存中对应ip的设备");
                return;
            }
            TSenderParam tSenderParam = TDeviceParamList[ip];
            ushort K = (ushort)LEDSender.Do_MakeRoot(
                33, tSenderParam.modelType, -1);


            LEDSender.Do_AddChapter(K, 30000, 1);
            LEDSender.Do_AddRegion(K, 0, 0, 500, 500, 0);

            LEDSender.Do_AddLeaf(K, 10000, 1);

            SetData(mSendData, K);
            LEDSender.Do_LED_SendToScreen(ref tSenderParam, K);
        }
        #endregion
        /// <summary>
        /// Types 5 and unknown values add nothing, yet the callers still send K.
        /// </summary>
        private static void SetData(MSendData m, ushort K)
        {
            switch (m.SendType)
            {
                case 1:
                case 2:
                case 3:
                    AddText(m, K);
                    break;
                case 4:
                    AddDateTime(m, K);
                    break;
                case 5:
                    break;
                case 6:
                    AddTable(m, K);
                    break;
                default:
                    break;
            }
        }

        private static void AddText(MSendData m, ushort K)
        {
            LEDSender.Do_AddText(
                K,
                m.left, m.top, m.width, m.height,
                1,
                m.strValue,
                m.fontname, m.fontsize, m.fontcolor, m.fontstyle,
                m.inType, m.inTypeTime, m.outType, m.outTypeTime,
                0, m.stopspeed, m.stoptime);
        }

        /// <summary>
        /// Falls back to the built-in pattern when TimeFormat is null or empty. The font name is
        /// fixed, so m.fontname is ignored here.
        /// </summary>
        private static void AddDateTime(MSendData m, ushort K)
        {
            string TimeFormat = "#y-#m-#d #h:#n:#s";
            if (!string.IsNullOrEmpty(m.TimeFormat))
            {
                TimeFormat = m.TimeFormat;
            }

            LEDSender.Do_AddDateTime(K, m.left, m.top, m.width, m.height, 1, "宋体", m.fontsize, m.fontcolor, m.fontstyle, 0, 0, 0, 0, TimeFormat);
        }
        /// <summary>
        /// TableName is also the base name of the ini file that TableHandle writes.
        /// </summary>
        private static void AddTable(MSendData m, ushort K)
        {


            LEDSender.Do_AddTable(K, m.left, m.top, m.width, m.height,
                1, m.TableName, m.strValue, 1, 5, 1, 1, 0, 1, 3000);

        }
    }
}

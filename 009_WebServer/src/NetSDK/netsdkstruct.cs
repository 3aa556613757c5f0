/*
 * Managed mirrors of native device-SDK structures, laid out for P/Invoke marshaling, plus helpers
 * that turn their raw fields into .NET strings and times. Fixed-size byte and uint arrays carry
 * MarshalAs ByValArray sizes and are meant to hold exactly that many elements. The
 * string-parameter constructors on the user and group structs allocate those arrays at the
 * declared sizes. The byte-array string helpers on the configuration structs share one pattern:
 * walk the buffer, skip zero bytes and cast each remaining byte straight to a char, with no
 * multibyte decoding. NET_TIME adds pattern-based formatting and a DateTime conversion that falls
 * back to the current time.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace NetSDK
{
    /// <summary>
    /// Structure for defining Time of NetDev.
    /// </summary>
    public struct NET_TIME
    {
        /// <summary>
        /// Calendar fields are plain ints with no range checks here; ToDateTime needs them inside
        /// DateTime's ranges (month 1–12, day valid for the month, hour 0–23, minute and second
        /// 0–59) or it falls back to the current time.
        /// </summary>
        public int dwYear;
        public int dwMonth;
        public int dwDay;
        public int dwHour;
        public int dwMinute;
        public int dwSecond;

        /// <summary>
        /// Builds text by replacing tokens in FormatStyle one field at a time: year, month, day,
        /// hour, minute, second. Tokens are case-sensitive, so lowercase m is month and uppercase M
        /// is minute; with dwMonth 3 and dwMinute 8 the pattern "mm:MM" becomes "03:08". Each field
        /// has a two-letter form that zero-pads and a one-letter form that does not.
        /// </summary>
        public string ToString(string FormatStyle)
        {
            string retstr = FormatStyle;
            string tmpstr = "";
            // Only the longest year token present is handled: yyyy is checked before yy, and yy
            // before y. String.Replace substitutes every occurrence of the chosen token.
            if (retstr.IndexOf("yyyy") != -1)
            {
                // "0000".Remove(4 - n) keeps 4 - n zeros for an n-digit year, so 987 becomes "0" +
                // "987" = "0987".
                tmpstr = "0000".Remove(4 - dwYear.ToString().Length) + dwYear.ToString();
                retstr = retstr.Replace("yyyy", tmpstr);
            }
            else if (retstr.IndexOf("yy") != -1)
            {
                // Years with more than two digits keep only their last two under yy, so 12345
                // gives "45"; shorter years are zero-padded to two, so 7 gives "07".
                if (dwYear.ToString().Length > 2)
                {
                    tmpstr = dwYear.ToString().Substring(dwYear.ToString().Length - 2);
                    retstr = retstr.Replace("yy", tmpstr);
                }
                else
                {
                    tmpstr = "00".Remove(2 - dwYear.ToString().Length) + dwYear.ToString();
                    retstr = retstr.Replace("yy", tmpstr);
                }
            }
            else if (retstr.IndexOf("y") != -1)
            {
                // A single y inserts the full year unpadded at every y in the pattern.
                tmpstr = dwYear.ToString();
                retstr = retstr.Replace("y", tmpstr);
            }

            tmpstr = "";
            if (retstr.IndexOf("mm") != -1)
            {
                // Same padding trick for two digits: month 3 has length 1, "00".Remove(1) is "0",
                // giving "03"; month 11 removes both zeros and stays "11".
                tmpstr = "00".Remove(2 - dwMonth.ToString().Length) + dwMonth.ToString();
                retstr = retstr.Replace("mm", tmpstr);
            }
            else if (retstr.IndexOf("m") != -1)
            {
                tmpstr = dwMonth.ToString();
                retstr = retstr.Replace("m", tmpstr);
            }

            tmpstr = "";
            if (retstr.IndexOf("dd") != -1)
            {
                tmpstr = "00".Remove(2 - dwDay.ToString().Length) + dwDay.ToString();
                retstr = retstr.Replace("dd", tmpstr);
            }
            else if (retstr.IndexOf("d") != -1)
            {
                tmpstr = dwDay.ToString();
                retstr = retstr.Replace("d", tmpstr);
            }

            tmpstr = "";
            if (retstr.IndexOf("hh") != -1)
            {
                tmpstr = "00".Remove(2 - dwHour.ToString().Length) + dwHour.ToString();
                retstr = retstr.Replace("hh", tmpstr);
            }
            else if (retstr.IndexOf("h") != -1)
            {
                tmpstr = dwHour.ToString();
                retstr = retstr.Replace("h", tmpstr);
            }

            tmpstr = "";
            // Uppercase MM/M stands for minutes and is kept separate from the lowercase month
            // token handled above.
            if (retstr.IndexOf("MM") != -1)
            {
                tmpstr = "00".Remove(2 - dwMinute.ToString().Length) + dwMinute.ToString();
                retstr = retstr.Replace("MM", tmpstr);
            }
            else if (retstr.IndexOf("M") != -1)
            {
                tmpstr = dwMinute.ToString();
                retstr = retstr.Replace("M", tmpstr);
            }

            tmpstr = "";
            if (retstr.IndexOf("ss") != -1)
            {
                tmpstr = "00".Remove(2 - dwSecond.ToString().Length) + dwSecond.ToString();
                retstr = retstr.Replace("ss", tmpstr);
            }
            else if (retstr.IndexOf("s") != -1)
            {
                tmpstr = dwSecond.ToString();
                retstr = retstr.Replace("s", tmpstr);
            }

            return retstr;
        }
        /// <summary>
        /// Unpadded default form joined as year-month-day hour:minute:second, so month 3 and minute
        /// 8 appear as "3" and "8".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}-{1}-{2} {3}:{4}:{5}", dwYear, dwMonth, dwDay, dwHour, dwMinute, dwSecond);
        }

        public DateTime ToDateTime()
        {
            // A field outside DateTime's range, such as the month 0 of a default struct, makes the
            // constructor throw. The catch then returns DateTime.Now instead of the stored time.
            try
            {
                return new DateTime(dwYear, dwMonth, dwDay, dwHour, dwMinute, dwSecond);
            }
            catch
            {
                return DateTime.Now;
            }
        }
    }

    /// <summary>
    /// Structure for defining Operation information of NetDev.
    /// </summary>
    public struct OPERATION_INFO
    {
        public string errCode;
        public string errMessage;
        /// <summary>
        /// Uppercases the whole pattern before substituting, so ERRCODE and ERRMSG match in any
        /// case and literal text comes out uppercase, while the inserted values keep their own
        /// case. An empty pattern falls back to "errcode:errmsg!", so errCode "5" with errMessage
        /// "fail" gives "5:fail!".
        /// </summary>
        public string ToString(string FormatStyle)
        {
            string retstr = FormatStyle;
            if (retstr.Length == 0)
            {
                retstr = "errcode:errmsg!";
            }
            retstr = retstr.ToUpper();

            // A null errCode or errMessage removes its token, since String.Replace with a null new
            // value deletes the matches.
            retstr = retstr.Replace("ERRCODE", errCode).Replace("ERRMSG", errMessage);

            return retstr;
        }
    }

    /// <summary>
    /// Structure for defining User details of NetDev.
    /// </summary>
    public struct USER_INFO
    {
        public uint dwID;
        public uint dwGroupID;
        /// <summary>
        /// name and passWord are fixed 8-byte buffers in the native layout, so longer text cannot
        /// fit.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] name;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] passWord;
        public uint dwRightNum;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public uint[] rights;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] memo;
        public uint dwReusable;     /* 是否可以重用 0:不可以  1:可以 */

        /// <summary>
        /// Structure for defining User details of NetDev.
        /// </summary>
        public USER_INFO(string st)
        {
            // Every array is created at its MarshalAs SizeConst length (8, 8, 100, 32). A
            // USER_INFO made with new USER_INFO() and no argument leaves these arrays null.
            dwID = 0;
            dwGroupID = 0;
            dwRightNum = 0;
            dwReusable = 0;
            name = new byte[8];
            passWord = new byte[8];
            rights = new uint[100];
            memo = new byte[32];
        }
    }

    /// <summary>
    /// Structure for defining User group details of NetDev.
    /// </summary>
    public struct USER_GROUP_INFO
    {
        public uint dwID;     /* 索引 */
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] name;      /* 组名 */
        public uint dwRightNum;  /* 权限数 */
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public uint[] rights;    /* 权限列表(对应索引见NETDEV_RTYPE) */
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] memo;       /* 备注 */


        /// <summary>
        /// Structure for defining User group details of NetDev.
        /// </summary>
        public USER_GROUP_INFO(string strP)
        {
            // Arrays are sized to their SizeConst values of 8, 100 and 32. Without this
            // constructor a default USER_GROUP_INFO has null arrays.
            dwID = 0;
            name = new byte[8];
            dwRightNum = 0;
            rights = new uint[100];
            memo = new byte[32];
        }


    }

    /// <summary>
    /// Structure for defining System details of NetDev.
    /// </summary>
    public struct NETDEV_SYSTEM_ATTR_CFG
    {
        /// <summary>
        /// 网络设备系统属性配置信息 
        /// </summary>
        public uint dwSize;
        /// <summary>
        /// 网络设备版本信息 
        /// </summary>
        public NET_VERSION_INFO stVersion;
        /// <summary>
        /// DSP能力描述  
        /// </summary>
        public NET_DSP_ENCODECAP stDspEncodeCap;

        /// <summary>
        /// 以PACK_CHECK_CODE结尾的字符进行校验和
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)]
        public Byte[] szDevSerialNo;	   /*48 序列号*/
        /// <summary>
        /// 网络设备型号，普通/定制型。取值参考NETDEV_DEVICE_TYPE枚举:
        /// </summary>
        public Byte byDevType;
        /// <summary>
        /// 不换行且不加空格的设备型号
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public Byte[] szDevType;	   /* 显示给用户的设备型号 */
        /// <summary>
        /// 视频采集口数目，例如networkVideoServer为1，DVR或DVS为实际的视频输入
        /// </summary>
        public Byte byVideoCaptureNum;
        /// <summary>
        /// 音频采集口数目
        /// </summary>
        public Byte byAudioCaptureNum;
        /// <summary>
        /// 对讲输入口数目
        /// </summary>
        public Byte byTalkInChanNum;
        /// <summary>
        /// 对讲输出口数目
        /// </summary>
        public Byte byTalkOutChanNum;
        /// <summary>
        /// 解码输出路数
        /// </summary>
        public Byte byDecodeChanNum;
        /// <summary>
        /// 报警输入路数
        /// </summary>
        public Byte byAlarmInNum;
        /// <summary>
        /// 报警输出路数
        /// </summary>
        public Byte byAlarmOutNum;
        /// <summary>
        /// 控制网口数目
        /// </summary>
        public Byte byNetIONum;
        /// <summary>
        /// USB接口数目
        /// </summary>
        public Byte byUsbIONum;
        /// <summary>
        /// IDE个数
        /// </summary>
        public Byte byIdeIONum;
        /// <summary>
        /// 串口个数
        /// </summary>
        public Byte byComIONum;
        /// <summary>
        /// 并口个数
        /// </summary>
        public Byte byLPTIONum;
        /// <summary>
        /// VGA数目，对networkVideoServer，表示视频输出口数；对于DVR等，表示国际通用视频输出口(1-PAL制,0-NTSC制)；
        /// </summary>
        public Byte byVgaIONum;
        /// <summary>
        /// IDE控制器数目，且表示报警输入路数（无用）
        /// </summary>
        public Byte byIdeControlNum;
        /// <summary>
        /// IDE控制器类型,具体取值参考NETDEV_IDE_CONTROL_TYPE枚举:
        /// </summary>
        public Byte byIdeControlType;
        /// <summary>
        /// 保留
        /// </summary>
        public Byte byCapability;
        /// <summary>
        /// 矩阵输出路数，实际就是视频输出口路数
        /// </summary>		
        public Byte byMatrixOutNum;
        /// <summary>
        /// 是否已经执行过hdd format后复盖旧资料，取值：1-复盖 0-不覆盖
        /// </summary>
        public Byte byOverWrite;
        /// <summary>
        /// /* 以M为单位: 15-15M  60-60M 120 - 2小时 240-4小时 */
        /// </summary>
        public Byte byRecordLen;
        /// <summary>
        /// 设备起始通道
        /// </summary>
        public Byte byStartChanNo;
        /// <summary>
        /// 设备编号
        /// </summary>
        public ushort wDevNo;
        /// <summary>
        /// 视频制式
        /// </summary>
        public Byte byVideoStandard;
        /// <summary>
        /// 日期格式
        /// </summary>
        public Byte byDateFormat;
        /// <summary>
        /// 日期分割方式 
        /// </summary>
        public Byte byDateSprtr;
        /// <summary>
        /// 时间格式
        /// </summary>
        public Byte byTimeFmt;
        /// <summary>
        /// Reserved
        /// </summary>
        public Byte byReserved;

        /// <summary>
        /// Reads the 48-byte serial buffer by dropping every zero byte rather than stopping at the
        /// first, and casting each other byte to a char. For example, bytes 'A','B',0,'C' yield
        /// "ABC".
        /// </summary>
        public string DevSerialNo()
        {
            string strVer = "";
            foreach (byte b in szDevSerialNo)
            {
                if (b != '\0')
                {
                    strVer += ((char)b).ToString();
                }
            }
            return strVer;
        }

        /// <summary>
        /// 返回网络设备型号，普通/定制型。
        /// </summary>
        /// <returns></returns>
        public string DevType()
        {
            string strVer = "";
            // ToString followed by int.Parse just yields byDevType's numeric value, 0–255, which
            // the switch compares with NETDEV_DEVICE_TYPE values.
            switch (int.Parse(byDevType.ToString()))
            {
                case (int)NETDEV_DEVICE_TYPE.NETDEV_TYPE_DDNS_SERVER:
                    strVer = "DDNS Server";
                    break;
                case (int)NETDEV_DEVICE_TYPE.NETDEV_MPEG4_SH:
                    strVer = "MPEG4 Shihao Recoder";
                    break;
                case (int)NETDEV_DEVICE_TYPE.NETDEV_MPEG4_ST:
                    strVer = "MPEG4 Shitong Recoder";
                    break;
                case (int)NETDEV_DEVICE_TYPE.NETDEV_TYPE_MPEG1_2:
                    strVer = "MPEG1 Two Channel Recoder";
                    break;
                case (int)NETDEV_DEVICE_TYPE.NETDEV_TYPE_MPEG1_8:
                    strVer = "MPEG1 Eight Channel Recoder ";
                    break;
                case (int)NETDEV_DEVICE_TYPE.NETDEV_TYPE_MPEG4_16:
                    strVer = "MPEG4 Sixteen Channel Recoder";
                    break;
                case (int)NETDEV_DEVICE_TYPE.NETDEV_TYPE_MPEG4_8:
                    strVer = "MPEG4 Eight Channel Recoder";
                    break;
                case (int)NETDEV_DEVICE_TYPE.NETDEV_MPEG4_ST_2:
                    strVer = "MPEG4 Shitong 2th Generation Enhanced Recorder";
                    break;
                case (int)NETDEV_DEVICE_TYPE.NETDEV_TYPE_NVS_B:
                    strVer = "MPEG4 Network Video Server II Generation";
                    break;
                case (int)NETDEV_DEVICE_TYPE.NETDEV_MPEG4_SX2:
                    strVer = "MPEG4 Shixin 16 Channel Recorder";
                    break;
                case (int)NETDEV_DEVICE_TYPE.NETDEV_TYPE_MACE:
                    strVer = "Not Real-Time";
                    break;
                case (int)NETDEV_DEVICE_TYPE.NETDEV_TYPE_MACE_RT:
                    strVer = "Not Real-Time MACE";
                    break;
                case (int)NETDEV_DEVICE_TYPE.NETDEV_TYPE_SS_NVMS:
                    strVer = "New Standard Configuration Protocal";
                    break;
                case (int)NETDEV_DEVICE_TYPE.NETDEV_TYPE_NVS:
                    strVer = "Network Video Server";
                    break;
                // NETDEV_TYPE_UNKNOWN returns "None", while a code matching no case leaves the
                // result as the empty string.
                case (int)NETDEV_DEVICE_TYPE.NETDEV_TYPE_UNKNOWN:
                    strVer = "None";
                    break;
            }
            return strVer;
        }
    }

    /// <summary>
    /// Structure for defining Mail information of NetDev.
    /// </summary>
    public struct NET_MAIL_CFG
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16, ArraySubType = UnmanagedType.ByValTStr)]
        public Byte[] sMailIPAddr;
        public ushort wMailPort;
        public ushort wReserved;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = UnmanagedType.ByValTStr)]
        public Byte[] sSenderAddr;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public Byte[] sUserName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public Byte[] sUserPsw;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public Byte[] sDestAddr;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public Byte[] sCcAddr;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public Byte[] sBccAddr;
        /// <summary>
        /// 主题
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public Byte[] sSubject;

        /// <summary>
        /// 抄送人
        /// </summary>
        /// <returns></returns>
        public string CcAddr()
        {
            // Same zero-skipping cast as DevSerialNo, over the 128-byte CC buffer.
            string strCcAddr = "";
            foreach (byte by in sCcAddr)
            {
                char ch = (char)by;
                if (ch != '\0')
                {
                    strCcAddr += ch.ToString();
                }
            }
            return strCcAddr;
        }

        /// <summary>
        /// 暗送人
        /// </summary>
        /// <returns></returns>
        public string BccAddr()
        {
            // Same conversion over the 128-byte BCC buffer.
            string strBccAddr = "";
            foreach (byte by in sBccAddr)
            {
                char ch = (char)by;
                if (ch != '\0')
                {
                    strBccAddr += ch.ToString();
                }
            }
            return strBccAddr;
        }

        /// <summary>
        /// 主题
        /// </summary>
        /// <returns></returns>
        public string Subject()
        {
            // Each byte is cast on its own, so bytes above 127 become the code points
            // U+0080–U+00FF rather than being decoded as multibyte text.
            string strSubject = "";
            foreach (byte by in sSubject)
            {
                if (by != '\0')
                {
                    strSubject += ((char)by).ToString();
                }
            }
            return strSubject;
        }
    }

    /// <summary>
    /// 网络设备网络配置信息 
    /// </summary>
    public struct NETDEV_NET_CFG
    {
        /// <summary>
        /// 网络配置结构大小 
        /// </summary>
        public uint dwSize;
        /// <summary>
        ///设备名称
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public Byte[] sDevName;			/* 名称 */
        /// <summary>
        ///网络系统的最大连接数 
        /// </summary>
        public ushort wTcpMaxConnectNum;	/* 最大TCP连接 */
        /// <summary>
        /// TCP监听端口
        /// </summary>
        public ushort wTcpPort;				/* TCP监听端口 */
        /// <summary>
        /// UDP监听端口
        /// </summary>
        public ushort wUdpPort;				/* UDP监听端口 */
        /// <summary>
        /// HTTP端口
        /// </summary>
        public ushort wHttpPort;			/* HTTP监听端口 */
        /// <summary>
        /// HTTPS端口
        /// </summary>
        public ushort wHttpsPort;			/* HTTPS监听端口 */
        /// <summary>
        /// 私有加密端口，用于SDK、DeviceManager及集中平台连接设备
        /// </summary>
        public ushort wSslPort;				/* 私有加密端口，用于SDK、DeviceManager及集中平台连接设备 */
        /// <summary>
        /// 以太网配置(度支持2块以太网卡)
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public NET_ETHERNET[] stEtherNet;		/* 以太网配置(度支持2块以太网卡) */
        /// <summary>
        /// 报警服务器IP及端口号
        /// </summary>
        public NET_REMOTE_HOST struAlarmHost;	/* 报警服务器IP及端口号 */
        /// <summary>
        /// 日志服务器IP及端口号
        /// </summary>
        public NET_REMOTE_HOST struLogHost;		/* 日志服务器IP及端口号 */
        /// <summary>
        /// smtp 服务器IP及端口号
        /// </summary>
        public NET_REMOTE_HOST struSmtpHost;		/* smtp 服务器IP及端口号 */
        /// <summary>
        /// 组播IP地址及端口
        /// </summary>
        public NET_REMOTE_HOST struMultiCast;		/* 组播IP地址及端口 */
        /// <summary>
        /// NFS配置
        /// </summary>
        public NET_REMOTE_HOST struNfs;			/* NFS配置 */
        /// <summary>
        /// PPPoE配置：11表示启用pppoe，127.0.0.1表示是pptp方式
        /// </summary>
        public NET_REMOTE_HOST struPppoe;		/*  PPPoE配置：11表示启用pppoe，127.0.0.1表示是pptp方式 */
        /// <summary>
        /// PPPoE地址
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public Byte[] sPppoeIP;			/* PPPoE地址 */
        /// <summary>
        /// DDNS配置：当byHostIP.bIPVer为2时，端口为服务器数据端口
        /// </summary>
        public NET_REMOTE_HOST struDdns;				/* DDNS配置：当byHostIP.bIPVer为2时，端口为服务器数据端口 */
        /// <summary>
        /// 主机名区分网络模块序列
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public Byte[] sDdnsHostName;	/* 主机名区分网络模块序列 */
        /// <summary>
        /// DNS配置
        /// </summary>
        public NET_REMOTE_HOST struDns;		/* DNS配置 */
        /// <summary>
        /// 邮件服务器配置
        /// </summary>
        public NET_MAIL_CFG struMail;		/* 邮件服务器配置 */

        /// <summary>
        /// 设备名称
        /// </summary>
        /// <returns></returns>
        public string DevName()
        {
            // Converts the 16-byte sDevName buffer with the same zero-skipping cast. There is no
            // terminator search, so a name that fills all 16 bytes comes out whole.
            string strDevName = "";
            foreach (byte by in sDevName)
            {
                char ch = (char)by;
                if (ch != '\0')
                {
                    strDevName += ch.ToString();
                }
            }
            return strDevName;
        }
    }
}

using System;
using System.Collections;

namespace WebServer
{
    /// <summary>
    /// 防静电(ESD)测试：控制器参数、人员测试项、事件中的测试结果
    /// 测试项位：bit0 手 bit1 双手 bit2 左脚 bit3 右脚
    /// </summary>
    public class APEsd
    {
        public bool IsESD = false;
        public bool ESDOnline = false;
        public bool ESDABCardEabled = false;
        public byte CheckDelay = 0;
        public byte[] ESDRange = new byte[16];

        public int IsHand, IsDHand, IsLeftFoot, IsRightFoot;
        public string HandValue = "", DHandValue = "", LeftShoesValue = "", RightShoesValue = "";
        public string ResultHand = "", ResultDHand = "", ResultLeftFoot = "", ResultRightFoot = "";
        public bool Complete = false;

        /// <summary>控制器的ESD参数（TControl.ESD 的 JSON 行：ESDABCardEabled, CheckDelay, ESDRange[16]）</summary>
        public void SetControlESD(Hashtable data)
        {
            if (data == null) return;
            // Either 1 or a case-insensitive "true" enables it; anything else disables it.
            ESDABCardEabled = APExternal.ToInt(data["ESDABCardEabled"], 0) == 1 || APExternal.ToString(data["ESDABCardEabled"], "").ToLower() == "true";
            CheckDelay = (byte)APExternal.ToInt(data["CheckDelay"], 0);
            ArrayList range = data["ESDRange"] as ArrayList;
            if (range != null)
            {
                // At most 16 entries are copied; slots the list does not reach keep their previous
                // values.
                for (int i = 0; i < ESDRange.Length && i < range.Count; i++)
                    ESDRange[i] = (byte)APExternal.ToInt(range[i], 0);
            }
        }

        /// <summary>测试结果位：1 为通过</summary>
        public void GetESDResult(byte value)
        {
            ResultHand = ((value & 0x01) != 0) ? "1" : "0";
            ResultDHand = ((value & 0x02) != 0) ? "1" : "0";
            ResultLeftFoot = ((value & 0x04) != 0) ? "1" : "0";
            ResultRightFoot = ((value & 0x08) != 0) ? "1" : "0";
        }

        /// <summary>本次测试项</summary>
        public void GetESDCheckItem(byte value)
        {
            IsHand = value & 0x01;
            IsDHand = (value >> 1) & 0x01;
            IsLeftFoot = (value >> 2) & 0x01;
            IsRightFoot = (value >> 3) & 0x01;
            // Any set bit counts, including bits above bit 3.
            IsESD = value != 0;
        }

        public void CheckESDComplete(byte value)
        {
            Complete = value == 1;
        }

        /// <summary>测试值：4 项 × 4 字节（低字节在前），单位 kΩ</summary>
        public void CheckValue(byte[] value)
        {
            string[] v = new string[4];
            for (int i = 0; i < 4; i++)
            {
                uint x = 0;
                if (value != null && value.Length >= i * 4 + 4)
                    x = (uint)(value[i * 4] | (value[i * 4 + 1] << 8) | (value[i * 4 + 2] << 16) | (value[i * 4 + 3] << 24));
                v[i] = x.ToString();
            }
            HandValue = v[0]; DHandValue = v[1]; LeftShoesValue = v[2]; RightShoesValue = v[3];
        }

        /// <summary>人员测试项 "手,双手,左脚,右脚"（0/1）</summary>
        public void SetESDCheckItem(string mode)
        {
            // A null mode is treated as empty, and missing fields default to 0. IsESD is not
            // changed here.
            string[] s = (mode ?? "").Split(',');
            IsHand = s.Length > 0 ? APExternal.ToInt(s[0], 0) : 0;
            IsDHand = s.Length > 1 ? APExternal.ToInt(s[1], 0) : 0;
            IsLeftFoot = s.Length > 2 ? APExternal.ToInt(s[2], 0) : 0;
            IsRightFoot = s.Length > 3 ? APExternal.ToInt(s[3], 0) : 0;
        }

        public byte CheckItem()
        {
            // Each flag is masked to bit 0 before shifting, so the result is the reverse of
            // GetESDCheckItem; "1,0,1,1" gives 0x0D (13).
            return (byte)((IsHand & 1) | ((IsDHand & 1) << 1) | ((IsLeftFoot & 1) << 2) | ((IsRightFoot & 1) << 3));
        }

        /// <summary>由事件行（Hand/DHand/LeftShoes/RightShoes 值与结果）设置</summary>
        public void SetESDValue(Hashtable data)
        {
            if (data == null) return;
            // IsESD is set whenever a row is given, even if its values are empty.
            IsESD = true;
            HandValue = APExternal.ToString(data["Hand"], "");
            DHandValue = APExternal.ToString(data["DHand"], "");
            LeftShoesValue = APExternal.ToString(data["LeftShoes"], "");
            RightShoesValue = APExternal.ToString(data["RightShoes"], "");
            ResultHand = APExternal.ToString(data["ResultHand"], "");
            ResultDHand = APExternal.ToString(data["ResultDHand"], "");
            ResultLeftFoot = APExternal.ToString(data["ResultLeftFoot"], "");
            ResultRightFoot = APExternal.ToString(data["ResultRightFoot"], "");
        }
    }
}

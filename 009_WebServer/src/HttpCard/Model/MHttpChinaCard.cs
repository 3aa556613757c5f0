using System;
using System.Collections;
using WebServer.HttpCard.BaseHandle;

namespace WebServer.HttpCard.Model
{
    /// <summary>
    /// 身份证信息（设备上传）
    /// </summary>
    public class MHttpChinaCard
    {
        public string Name { get; set; } = "";
        public string Sex { get; set; } = "";
        public string Nation { get; set; } = "";
        /// <summary>
        /// These defaults (now, and now plus 20 years for DateTo) stay when the input lacks a
        /// field.
        /// </summary>
        public DateTime Birthday { get; set; } = DateTime.Now;
        public string Address { get; set; } = "";
        public string Dept { get; set; } = "";
        public DateTime DateFrm { get; set; } = DateTime.Now;
        public DateTime DateTo { get; set; } = DateTime.Now.AddYears(20);
        public byte[] PhotoData { get; set; } = new byte[0];
        public string IdCardNo { get; set; } = "";

        /// <summary>
        /// The first key with a non-empty value wins. Trimming happens after that test, so a
        /// whitespace-only value stops the search and yields "".
        /// </summary>
        protected static string Get(Hashtable h, params string[] keys)
        {
            foreach (string k in keys)
            {
                string v = APExternal.ToString(h[k], "");
                if (v != "") return v.Trim();
            }
            return "";
        }

        /// <summary>
        /// yyyyMMdd / yyyy-MM-dd / "长期"
        /// </summary>
        protected static DateTime GetDate(string v, DateTime def)
        {
            if (string.IsNullOrEmpty(v)) return def;
            // For example, "20300115" gives 2030-01-15. Any text containing "长期" gives 2099-12-31.
            // Anything else goes to the general parse, falling back to def.
            if (v.Length == 8 && DateTime.TryParseExact(v, "yyyyMMdd", null, System.Globalization.DateTimeStyles.None, out DateTime d))
                return d;
            if (v.Contains("长期")) return new DateTime(2099, 12, 31);
            return APExternal.ToDate(v, def);
        }

        protected static byte[] GetPhoto(Hashtable h)
        {
            // PhotoData is preferred over Photo. A byte array is used as is, a string is
            // base64-decoded, and a missing value gives an empty array.
            object o = h["PhotoData"] ?? h["Photo"];
            if (o is byte[]) return (byte[])o;
            string b64 = APExternal.ToString(o, "");
            if (b64 == "") return new byte[0];
            return HttpCardDataUnpack.DecodeBase64(b64);
        }
    }

    /// <summary>
    /// 二代证（类型6/26）：Name,Sex,Nation,BirthDay/Bthday,Addr,Dept,DateFrm,DateTo,Photo,Card
    /// </summary>
    public class MHttpChinaCard26 : MHttpChinaCard
    {
        public MHttpChinaCard26(Hashtable baseData)
        {
            // Null input yields a card with default values rather than an exception.
            if (baseData == null) baseData = new Hashtable();
            Name = Get(baseData, "Name");
            Sex = Get(baseData, "Sex");
            Nation = Get(baseData, "Nation");
            Birthday = GetDate(Get(baseData, "BirthDay", "Bthday", "Birthday"), DateTime.Now);
            Address = Get(baseData, "Addr", "Address");
            Dept = Get(baseData, "Dept");
            DateFrm = GetDate(Get(baseData, "DateFrm"), DateTime.Now);
            DateTo = GetDate(Get(baseData, "DateTo"), DateTime.Now.AddYears(20));
            // The base class reads Card before IdCardNo.
            IdCardNo = Get(baseData, "Card", "IdCardNo");
            PhotoData = GetPhoto(baseData);
        }
    }

    /// <summary>
    /// 人证核验（类型28）：同26，身份证号在 IdCardNo/PersonCode/Card
    /// </summary>
    public class MHttpChinaCard28 : MHttpChinaCard26
    {
        public MHttpChinaCard28(Hashtable chinaHs) : base(chinaHs)
        {
            if (chinaHs == null) return;
            // Type 28 re-reads the number with IdCardNo first, then PersonCode, then Card. It
            // replaces the base value only when one is found.
            string no = Get(chinaHs, "IdCardNo", "PersonCode", "Card");
            if (no != "") IdCardNo = no;
        }
    }
}

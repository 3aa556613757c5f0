using System.Text;

namespace AcsSystem.APConfigHandle.ConfigModel
{
    /// <summary>
    /// 编码格式配置
    /// </summary>
    public class MBaseEncoded
    {
        /// <summary>
        /// Both start as Encoding.Default. That is the system code page on .NET Framework and UTF-8
        /// on .NET Core. ApiEncoded starts as null.
        /// </summary>
        public MBaseEncoded()
        {
            encoding = Encoding.Default;
            Utf8Encoding = Encoding.Default;
        }

        /// <summary>
        /// 默认编码 Default,默认，utf-8
        /// </summary>
        public Encoding encoding { get; set; }

        /// <summary>
        /// utf-8编码 Default,默认，utf-8
        /// </summary>
        public Encoding Utf8Encoding { get; set; }
        /// <summary>
        /// api接口编码utf-8
        /// </summary>
        public Encoding ApiEncoded { get; set; }
    }
}

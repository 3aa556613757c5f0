/*
 * Binds the "TcpAes" node and keeps AesKey encrypted on disk. Before saving, the key is cut to 16
 * characters, encrypted with the fixed key field and stored as Base64. After reading, a Base64
 * value is decrypted back to its first 16 characters.
 */
using AcsSystem.APConfigHandle.ConfigModel;
using System;
using System.Linq;
using System.Text;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class TcpAesNode : APConfigBase
    {
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MTcpAes>();
        }
        public MTcpAes DataModel = new MTcpAes();

        readonly DataEncryption dataEncryption = new DataEncryption();
        readonly string key = "abcdefgh20161234";

        public TcpAesNode()
        {
            NodeName = "TcpAes";

            defaultNodeData["IsOpen"] = 0;
            defaultNodeData["AesKey"] = "";

            LoadData();
        }

        protected override void SetDataAesHandle()
        {
            var Value = NodeData["AesKey"].ToString();
            // A key that is empty or shorter than 16 characters is stored as an empty string; a
            // 20-character key keeps only its first 16.
            if (!string.IsNullOrEmpty(Value)&& Value.Length >= 16)
            {
                Value = Value.Substring(0, 16);
                var bytes = Encoding.UTF8.GetBytes(Value);
                var len = bytes.Length;

                bytes = dataEncryption.Encrypt(bytes, key, len);
                NodeData["AesKey"] = Convert.ToBase64String(bytes);
            }
            else
            {
                 NodeData["AesKey"] = "";
            }
        }

        protected override void GetDataAesHandle()
        {
            var Value = NodeData["AesKey"].ToString();

            // Only values containing "=" are treated as Base64 ciphertext; other values are left
            // as stored.
            if (!string.IsNullOrEmpty(Value) &&  Value.Contains("="))
            {
                var bytes = Convert.FromBase64String(Value);
                var len = bytes.Length;
                Value = Encoding.UTF8.GetString(dataEncryption.Decrypt(bytes, key, ref len));
                Value = Value.Substring(0, 16);
                NodeData["AesKey"] = Value;
            }
        }

    }
}

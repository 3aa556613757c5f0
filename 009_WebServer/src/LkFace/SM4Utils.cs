/*
 * Encrypts UTF-8 text with SM4 in ECB mode with PKCS7 padding through BouncyCastle, and returns
 * the ciphertext as hex. The public method only converts between text and hex; the private Encrypt
 * drives the padded cipher.
 */
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Utilities.Encoders;
using System.Text;

namespace WebServer.LkFace
{
    /// <summary>
    /// SM4 国密对称加密（BouncyCastle SM4Engine）：ECB 模式，PKCS7 填充
    /// </summary>
    public class SM4Utils
    {
        /// <summary>
        /// SM4-ECB 加密 UTF-8 文本，key 为 16 字节，返回小写十六进制密文
        /// </summary>
        public string Encrypt_ECB_Str(string plainText, byte[] key)
        {
            byte[] ret = Encrypt(Encoding.UTF8.GetBytes(plainText ?? ""), key);
            return Encoding.ASCII.GetString(Hex.Encode(ret));
        }

        private static byte[] Encrypt(byte[] data, byte[] key)
        {
            var cipher = new PaddedBufferedBlockCipher(new SM4Engine(), new Pkcs7Padding());
            cipher.Init(true, new KeyParameter(key));
            // GetOutputSize is an upper bound. With PKCS7, a 5-byte input becomes one 16-byte
            // block and a 16-byte input becomes 32 bytes, so null or empty text still gives 16
            // bytes, which is 32 hex characters.
            byte[] output = new byte[cipher.GetOutputSize(data.Length)];
            int len = cipher.ProcessBytes(data, 0, data.Length, output, 0);
            len += cipher.DoFinal(output, len);
            if (len == output.Length) return output;
            byte[] ret = new byte[len];
            System.Array.Copy(output, ret, len);
            return ret;
        }
    }
}

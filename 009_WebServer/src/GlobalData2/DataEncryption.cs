/*
 * AES helpers in ECB mode with zero padding, keyed by the UTF-8 bytes of a string. Encrypt
 * transforms the first len bytes of its input. Decrypt copies the first len ciphertext bytes,
 * decrypts them, and writes the result length back through len. Zero padding is not removed on
 * decrypt, so callers strip the trailing zero bytes themselves. Decrypt returns its input array on
 * any failure, while Encrypt lets exceptions reach the caller.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace WebServer.GlobalData2
{
    public class DataEncryption
    {
        public byte[] Decrypt(byte[] toEncryptArray, string key, ref int len)
        {
            try
            {
                //获得明文的数组内容，为字节
                byte[] buffer = new byte[len];
                Array.Copy(toEncryptArray, 0, buffer, 0, len);
                //获得密钥的字节数组（立即加密或解密数据）
                byte[] keyArray = Encoding.UTF8.GetBytes(key);
                //长度为128位（WinForm下的设置选项，Web是默认256）
                Aes rDel = Aes.Create();
                // The Key assignment below fixes the real key size from the key bytes: a 16-byte
                // key gives AES-128, a 32-byte key gives AES-256, and other lengths throw.
                rDel.KeySize = 128;
                //注意这些赋值必须在实例化后方落实，否则无效恢复默认值
                rDel.Key = keyArray;//Key，IV，(提供给对称算法的秘密道具)
                rDel.Mode = CipherMode.ECB;
                //指定使用 ECB 模式（Electronic Codebook，电子密码本模式的加密算法）
                rDel.Padding = PaddingMode.Zeros;//Padding 模式（附加在传输分组后的补充数据）
                //实例化解密对象（Key，IV）兼有
                ICryptoTransform cTransform = rDel.CreateDecryptor();
                //立即解密计算密文字节数组，转换后的字节数组（传入）
                //自动释放是以下方式的简写
                byte[] resultArray = cTransform.TransformFinalBlock(buffer, 0, len);

                // With zero padding the output is as long as the input, so 32 ciphertext bytes
                // come back as 32 bytes, padding zeros included.
                len = resultArray.Length;
                toEncryptArray = new byte[len];
                Array.ConstrainedCopy(resultArray, 0, toEncryptArray, 0, len);

                return toEncryptArray;
            }
            catch
            {
                // On failure the original array is returned and len keeps its input value.
                return toEncryptArray;

            }
        }

        public byte[] Encrypt(byte[] value, string key, int len)
        {
            //获得密钥的字节数组（立即加密或解密数据）
            byte[] keyArray = Encoding.UTF8.GetBytes(key);
            //长度为128位（WinForm下的设置选项，Web是默认256）
            Aes rDel = Aes.Create();
            // As in Decrypt, the key's byte length, not this setting, decides the AES key size.
            rDel.KeySize = 128;
            //注意这些赋值必须在实例化后方落实，否则无效恢复默认值
            rDel.Key = keyArray;//Key，IV，(提供给对称算法的秘密道具)
            rDel.Mode = CipherMode.ECB;
            //指定使用 ECB 模式（Electronic Codebook，电子密码本模式的加密算法）
            rDel.Padding = PaddingMode.Zeros;//Padding 模式（附加在传输分组后的补充数据）
            //实例化加密对象 （Key，IV）兼有
            //自动释放是以下方式的简写
            ICryptoTransform cTransform = rDel.CreateEncryptor();
            //立即加密计算明文字节数组，转换后的字节数组（传入）
            //这好似双绞线，不同的颜色混合最终的成了一根完整的线歌
            byte[] resultArray = cTransform.TransformFinalBlock(value, 0, len);
            // Zero padding rounds the output up to whole 16-byte blocks, so 5 plaintext bytes
            // encrypt to 16 bytes and 16 bytes stay 16.
            return resultArray;

        }
    }
}

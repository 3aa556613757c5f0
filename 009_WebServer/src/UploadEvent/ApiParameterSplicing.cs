/*
 * Turns a SignModel into the ordered form-field list that the signed API call posts. The business
 * data is first GBK-encoded and Base64-encoded in place, then signed. Only afterwards is it
 * URL-escaped for the list, so the signature covers the Base64 text rather than the escaped form.
 * The fields appear in the same order that SignAlgorithm concatenates them, with sign in the place
 * of key.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;

namespace UploadEvent
{
    public class ApiParameterSplicing
    {
        /// <summary>
        /// 得到Api请求参数列表
        /// </summary>
        /// <param name="signModel"></param>
        /// <returns></returns>
        public static List<KeyValuePair<string, string>> GetApiParameter(SignModel signModel)
        {
            // Overwrites signModel.data, so calling this twice on one model would Base64-encode
            // text that is already encoded.
            signModel.data= EncodeBase64(signModel.data,"GBK");

            // Signing has to follow the encoding step because GetSign reads signModel.data as it
            // stands at that moment.
            signModel.sign= SignAlgorithm.GetSign(signModel);


    
            List <KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>();
            // Only data is escaped. Base64 contains +, / and =, which Uri.EscapeDataString turns
            // into %2B, %2F and %3D; the other fields go in unchanged.
            parameters.Add(new KeyValuePair<string, string>("data", EscapeDataString(signModel.data)));
            parameters.Add(new KeyValuePair<string, string>("format", signModel.format));
            parameters.Add(new KeyValuePair<string, string>("method", signModel.method));
            parameters.Add(new KeyValuePair<string, string>("nonce", signModel.nonce));
            parameters.Add(new KeyValuePair<string, string>("projectId", signModel.projectId));
            parameters.Add(new KeyValuePair<string, string>("timestamp", signModel.timestamp));
            parameters.Add(new KeyValuePair<string, string>("version", signModel.version));
            parameters.Add(new KeyValuePair<string, string>("sign", signModel.sign));

            return parameters;
        }

        /// <summary>
        /// 加密字符串Base64
        /// </summary>
        /// <param name="code"></param>
        /// <param name="code_type"></param>
        /// <returns></returns>
        public static string EncodeBase64(string code, string code_type =  "GBK")
        {
            string encode = "";
            // The code page lookup and GetBytes run outside the try, so an unknown code_type or a
            // null code throws to the caller. Only the Base64 step has the fallback of returning
            // the input unchanged.
            byte[] bytes = Encoding.GetEncoding(code_type).GetBytes(code);
            try
            {
                encode = Convert.ToBase64String(bytes);
            }
            catch
            {
                encode = code;
            }
            return encode;
        }

        private static string EscapeDataString(string value)
        {
            // Escapes the text in slices of 3000 characters and joins the results. For 7000
            // characters, loops is 2: i = 0 and 1 take 3000 each and i = 2 takes the remaining
            // 1000. At exactly 6000 characters the last slice is empty and adds nothing.
            int limit = 3000;

            var sb = new StringBuilder();
            if (value==null)
                return null;

            if (value.Length <= limit)
                return Uri.EscapeDataString(value);

            int loops = value.Length / limit;

            for (int i = 0; i <= loops; i++)
            {
                if (i < loops)
                {
                    sb.Append(Uri.EscapeDataString(value.Substring(limit * i, limit)));
                }
                else
                {
                    sb.Append(Uri.EscapeDataString(value.Substring(limit * i)));
                }
            }

            return sb.ToString();

        }

    }
}

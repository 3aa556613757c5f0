/*
 * Sends one JSON HTTP request with a caller-chosen method and returns the response body as a
 * string, or an empty string when any exception occurs. For https URLs it first sets the
 * process-wide ServicePointManager certificate callback to CheckValidationResult, which then
 * applies to every later HttpWebRequest in the process. POST writes the UTF-8 body when data is
 * not null, and other methods send no body.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace WebServer.Face.CyFace
{
    public class HttpToolCy
    {
        public static string HttpJsonQuest(string url, string data, string MethodType)
        {
            try
            {
                if (url.StartsWith("https"))
                {
                    ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
                }
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;

                request.Method = MethodType;
                request.ContentType = "application/json";
                // Starts at zero, so a POST with null data, or any non-POST request, goes out with
                // Content-Length 0.
                request.ContentLength = 0;

                if (MethodType == "POST")
                {
                    if (data != null)
                    {
                        byte[] bytesToPost = Encoding.UTF8.GetBytes(data);
                        request.ContentLength = bytesToPost.Length;

                        Stream requestStream = request.GetRequestStream();

                        requestStream.Write(bytesToPost, 0, bytesToPost.Length);

                        requestStream.Flush();
                        requestStream.Close();

                    }
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    // The Content-Encoding header value is passed to Encoding.GetEncoding as the
                    // encoding name. A missing header means UTF-8, and a name GetEncoding does not
                    // know throws, so the method returns an empty string.
                    string charSet = response.ContentEncoding;
                    if (charSet == null || charSet.Length < 1)
                    {
                        charSet = "UTF-8";
                    }
                    StreamReader responseReader = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding(charSet));

                    string resultString = responseReader.ReadToEnd();
                    responseReader.Close();
                    return resultString;
                }
                else
                {
                    // Non-POST responses are always decoded as UTF-8, whatever the response
                    // headers say.
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    Stream dataStream = response.GetResponseStream();

                    // Open the stream using a StreamReader for easy access.
                    StreamReader reader = new StreamReader(dataStream, Encoding.UTF8);

                    // Read the content.
                    string responseFromServer = reader.ReadToEnd();

                    // Clean up the streams.
                    reader.Close();
                    dataStream.Close();
                    return responseFromServer;
                }
            }
            catch (Exception e)
            {
                // Network errors, non-success status codes (GetResponse throws WebException) and
                // decoding errors all end here, so callers cannot tell an error from an empty
                // body.
                return "";
            }
        }

        public static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return true;
        }
    }
}

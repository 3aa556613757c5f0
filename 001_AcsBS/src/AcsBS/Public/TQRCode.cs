/*
 * Renders text as a QR code PNG and returns it inline as a base64 data URL.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using QRCoder;

namespace AcsBS
{
    /// <summary>
    /// 二维码图片(QRCoder)
    /// </summary>
    public static class TQRCode
    {
        /// <summary>
        /// 内容 → PNG 图片的 data URL("data:image/png;base64,...", 可直接作 img src); 内容为空返回 ""
        /// </summary>
        public static string GetQRcode(string content)
        {
            if (string.IsNullOrEmpty(content))
                return "";
            using (QRCodeGenerator generator = new QRCodeGenerator())
            using (QRCodeData data = generator.CreateQrCode(content, QRCodeGenerator.ECCLevel.M))
            {
                PngByteQRCode png = new PngByteQRCode(data);
                // Error correction level M is used, and GetGraphic(8) draws each module 8 pixels
                // wide, so the image grows with the amount of content.
                byte[] bytes = png.GetGraphic(8);
                return "data:image/png;base64," + Convert.ToBase64String(bytes);
            }
        }
    }
}

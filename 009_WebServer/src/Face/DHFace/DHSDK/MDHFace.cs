/*
 * Input to DHFaceSDK.AddCard: the person, card number, validity end and face photo as base64.
 */
using System;

namespace WebServer.Face.DHFace.DHSDK
{
    public class MDHCardFace
    {
        public string UserID { get; set; }
        public string EmpName { get; set; }

        public DateTime EndTime { get; set; }

        public string CardNo { get; set; }

        public string EmpPhotoBase64 { get; set; }
    }
}

/*
 * Reply shape for a login call: a code, a message and data holding the token string.
 */
namespace WebServer.Face.HM001.Modle
{
    class MLogin
    {
        public class ApiResponse
        {
            public int Code { get; set; }
            public ResponseData Data { get; set; }
            public string Msg { get; set; }
        }

        public class ResponseData
        {
            public string Token { get; set; }
        }
    }
}

/*
 * Recognizes face controller types by membership in a fixed set of type codes.
 */
using System.Collections.Generic;

namespace WebServer.Controller
{
    public class FaceTypeHandle
    {
        /// <summary>
        /// Only the keys matter; every value is 0.
        /// </summary>
        private static Dictionary<int,int> faceType;
        static FaceTypeHandle()
        {
            faceType = new Dictionary<int, int>();
            faceType[20] = 0;
            faceType[22] = 0;
            faceType[23] = 0;
            faceType[24] = 0;
            faceType[25] = 0;
            faceType[26] = 0;
            faceType[28] = 0;
            faceType[29] = 0;
            faceType[31] = 0;
            faceType[32] = 0;
            faceType[33] = 0;
            faceType[34] = 0;
            faceType[35] = 0;
            faceType[39] = 0;
            faceType[40] = 0;
            faceType[41] = 0;
            faceType[42] = 0;
            faceType[43] = 0;
            faceType[44] = 0;
            faceType[58] = 0;
        }
        /// <summary>
        /// For example, 22 and 58 return true, while 21 and 30 return false.
        /// </summary>
        public static bool IsFaceController(int type)
        {
            return faceType.ContainsKey(type);
        }
    }
}

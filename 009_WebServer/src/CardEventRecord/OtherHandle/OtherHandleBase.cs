/*
 * Hook for copying extra data from a temporary card event into an MTEvent; the base version does
 * nothing.
 */
using System.Web;
using System.Web.Services;
using WebServer.CardEventRecord.Model;

namespace WebServer.CardEventRecord.OtherHandle
{
    public class OtherHandleBase
    {
        public virtual void SetOtherData(MTmpCardEvent m, MTEvent mte)
        {

        }
    }
}

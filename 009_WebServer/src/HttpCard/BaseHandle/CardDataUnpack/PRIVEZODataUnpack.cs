/*
 * Customized BASE64 handling that accepts marker-tagged codes without an employee lookup. The
 * payload is always decoded to UTF-8. Text containing "uniceramics" has the marker and any hyphens
 * removed, so "uniceramics12-34" becomes "1234", and is returned as a pass with door 0's cached
 * data and the reader number as door index. Any other payload is rejected with event type 34 and
 * status "0"; neither path calls a verifier or ORCode.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using WebServer.HttpCard.Acs;
using WebServer.HttpCard.Model;

namespace WebServer.HttpCard.BaseHandle.CardDataUnpack
{
    public class PRIVEZODataUnpack: BaseDataUnpack
    {
        public override MHttpCardReturn BASE64(MHttpControl mHttpControl, string card)
        {
            byte[] bytes = HttpCardDataUnpack.Base64ToBytes(card);
            card = Encoding.UTF8.GetString(bytes);

            MHttpCardReturn mHttpCardReturn = null;

            if (card.Contains("uniceramics"))
            {
                card = card.Replace("uniceramics", "");
                card = card.Replace("-", "");

                Hashtable doorData = MemoryTBHandle.VDoor.GetCacheVDoor(mHttpControl.ControlID.ToString(), "0");
                // If the control has no cached door 0, the method returns event type 76 and a
                // reply built from the control alone.
                if (doorData == null)
                {
                    mHttpControl.EventType = 76;
                    mHttpCardReturn = new MHttpCardReturn(mHttpControl);
                    return mHttpCardReturn;
                }

                mHttpControl.DoorData = doorData;
                mHttpControl.OpenTime = APExternal.ToString(mHttpControl.DoorData["OpenTime"], "");
               
                // The employee is built from the code alone, so EmployeeName is whatever a new
                // MHttpEmployee holds.
                MHttpEmployee mEmp = new MHttpEmployee();
                mEmp.CardNo = card;
                mHttpControl.HttpEmployee = mEmp;
                mHttpControl.EmpData = new Hashtable();
                mHttpControl.EmpData["CardNo"] = card;


                mHttpControl.EventType = GetDoorReaderEventType(mHttpControl.DeviceType, mHttpControl.Reader);
                mHttpCardReturn = new MHttpCardReturn(mHttpControl, "1", card, mHttpControl.Reader.ToString(), mHttpControl.OpenTime, mEmp.EmployeeName, mHttpControl.EventType);
              
                mHttpControl.HttpCardReturn = mHttpCardReturn;
            }
            else
            {
                mHttpControl.EventType = 34;
                mHttpCardReturn = new MHttpCardReturn(mHttpControl, "0", card, mHttpControl.Reader.ToString(), mHttpControl.OpenTime, "", mHttpControl.EventType);

            }

            return mHttpCardReturn;
        }

    }
}

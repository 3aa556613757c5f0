/*
 * Exposes controller, door and door-TZ operations to the web layer by forwarding them to the
 * object returned by ServiceInterface.GetService(). Search methods build a WebServer.APPage from
 * the caller's paging values. Many id arguments arrive as objects and are turned into strings with
 * APExternal.ToString and an empty-string default before the call. Results are the service's own
 * strings, except that SearchsDT returns the service's Hashtable and GetESDMode encodes its
 * result.
 */
using System.Collections;

namespace AcsBS
{
	public class DaHardware
    {
        /// <summary>
        /// Searchs, SearchsPage and SearchsDT build the same APPage and forward AreaSelect and the
        /// three flags in the same order. They differ only in which service method they call and,
        /// for SearchsDT, in returning a Hashtable.
        /// </summary>
        public string Searchs(
				string UserID, object AreaSelect, object key,
				object index, object size,
				object sortField, object sortOrder, bool Includedis,
                bool onlyEnble, bool isNoEnable)
        {
            WebServer.APPage apPage = new WebServer.APPage(UserID, key, sortField, sortOrder, index, size, null, null, null, null);
            return ServiceInterface.GetService().Searchs(apPage, AreaSelect , Includedis , onlyEnble, isNoEnable);
        }
		/// <summary>
		///  新版本設備加載[分頁加載數據]
		/// </summary>
		public string SearchsPage(
				string UserID, object AreaSelect, object key,
				object index, object size,
				object sortField, object sortOrder, bool Includedis,
			 	bool onlyEnble, bool isNoEnable)
		{
			// The APPage argument order is sortField, sortOrder, index, size, which differs from
			// this method's parameter order.
			WebServer.APPage apPage = new WebServer.APPage(UserID, key, sortField, sortOrder, index, size, null, null, null, null);
			return ServiceInterface.GetService().SearchsPage(apPage, AreaSelect, Includedis, onlyEnble, isNoEnable);
		}
        public void StartSearch()
        {
            ServiceInterface.GetService().StartSearch();
        }

		public Hashtable SearchsDT(
				string UserID, object AreaSelect, object key,
				object index, object size,
				object sortField, object sortOrder, bool Includedis,
		 		bool onlyEnble, bool isNoEnable)
        {
            WebServer.APPage apPage = new WebServer.APPage(UserID, key, sortField, sortOrder, index, size, null, null, null, null);
            return ServiceInterface.GetService().SearchsDT(apPage, AreaSelect, Includedis, onlyEnble, isNoEnable);
        }
        /// <summary>
        /// This GetDoorList overload forwards DoorStatus and Online along with the converted id.
        /// The one-argument overload below sends only the id.
        /// </summary>
        public string GetDoorList(object id, byte DoorStatus, bool Online)
        {
            return ServiceInterface.GetService().GetDoorList(APExternal.ToString(id, ""), DoorStatus, Online);
        }
        public string SaveHardware(object data)
        {
            
            return ServiceInterface.GetService().SaveHardware(data);
        }
        public string SaveTokenAKSK(object data)
        {
            return ServiceInterface.GetService().SaveTokenAKSK(data);
        }
        public string GetController(object id)
        {
            return ServiceInterface.GetService().GetController(id);
        }
        public string GetTokenAKSK(object id)
        {
            return ServiceInterface.GetService().GetTokenAKSK(id);
        }
        public string CheckSerial(int ControlID, string Serial)
        {
            return ServiceInterface.GetService().CheckSerial(ControlID, Serial);
        }
        public void RemoveController(object Serial)
        {
            ServiceInterface.GetService().RemoveController(Serial);
        }
        public string UpdateControllerA(object data)
        {
            return ServiceInterface.GetService().UpdateControllerA(data);
        }
        /// <summary>
        /// The door id is converted and sent before the controller id, matching the order the
        /// service call takes.
        /// </summary>
        public string GetDoorTZList(object Doorid, object cid)
        {
			string DoorID = APExternal.ToString(Doorid, "");
			string iControlID = APExternal.ToString(cid, "");
			return ServiceInterface.GetService().GetDoorTZList(DoorID, iControlID);
        }
        /// <summary>
        /// The caller gives the controller and door as cid and did. Each value is converted to a
        /// string and forwarded after data in the order id, controller, door.
        /// </summary>
        public string SaveDoorTZ(object data,object id,object cid,object did)
        {
			string iControlID = APExternal.ToString(cid, "");
			string iDoorNo = APExternal.ToString(did, "");
			string ID = APExternal.ToString(id, "");
			return ServiceInterface.GetService().SaveDoorTZ(data,ID, iControlID, iDoorNo);
        }
        
        /// <summary>
        /// Uses the same conversion and order as SaveDoorTZ, without the data argument.
        /// </summary>
        public string GetDoorTZ(object id,object cid,object did)
        {
			string iID = APExternal.ToString(id, "");
			string iControlID = APExternal.ToString(cid, "");
			string iDoorNo = APExternal.ToString(did, "");

            return ServiceInterface.GetService().GetDoorTZ(iID, iControlID, iDoorNo);
        }
        public string GetDoor(object id)
        {
			string iDoorID = APExternal.ToString(id, "");
			return ServiceInterface.GetService().GetDoor(iDoorID);
        }
        public string GetDoorList(object arID)
        {
            return ServiceInterface.GetService().GetDoorList(APExternal.ToString(arID, ""));
        }

        public string GetLiftDoorList(object arID)
        {
            return ServiceInterface.GetService().GetLiftDoorList(APExternal.ToString(arID, ""));
        }

        public string SaveDoor(object Id, object data,object idoor)
        {
            return ServiceInterface.GetService().SaveDoor(Id, data,idoor);
        }
        /// <summary>
        /// Unlike Searchs, this takes only the Includedis flag and has no onlyEnble or isNoEnable.
        /// </summary>
        public string SearchDoors(string UserID, object AreaSelect, object key, object index, object size, object sortField, object sortOrder, bool Includedis)
        {
            WebServer.APPage apPage = new WebServer.APPage(UserID, key, sortField, sortOrder, index, size, null, null, null, null);
            return ServiceInterface.GetService().SearchDoors(apPage, AreaSelect , Includedis);
        }
        public string SearchChinaController(string UserID, string type)
        {
            return ServiceInterface.GetService().SearchChinaController(UserID, type);
        }

        
        public string OnHttpStatusChange(string json)
        {
            return ServiceInterface.GetService().OnHttpStatusChange(json);
        }

        public string GetSearchCardAcs(string json)
        {
            return ServiceInterface.GetService().GetSearchCardAcs(json);
        }

        /// <summary>
        /// The only method in this class that passes the service result through APExternal.Encode.
        /// </summary>
        public string GetESDMode()
        {
            return APExternal.Encode(ServiceInterface.GetService().GetESDMode());
        }

        public string GetControESDSetValues(string ControlID)
        {
            return ServiceInterface.GetService().GetControESDSetValues(ControlID);
        }
        /// <summary>
        /// ControlID and EsdData are forwarded as strings unchanged, and nothing is returned.
        /// </summary>
        public void ControESDSetValues(string ControlID, string EsdData)
        {
            ServiceInterface.GetService().ControESDSetValues(ControlID, EsdData);
        }
        public void SendAllControlStatus()
        {
            ServiceInterface.GetService().SendAllControlStatus();
        }
        
    }
}

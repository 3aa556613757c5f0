/*
 * Maintains a map item's list of employees counted from in/out access events, held both in
 * m_data.Items (keyed "MapObjID_EventStamp") and in the TMapCountTemp table, with m_data.Value as
 * the running count. ReCalcEmpList rebuilds the list: it resets Value, builds a SQL filter from
 * the item's settings, then either hands off to boundary recalculation or replays the matching
 * stored events through OnEmpList under one guid. For a single event, OnSaveEmpList checks
 * direction and start time, GetEmpListType picks add or remove, and SaveEmpList calls AddEmplist
 * or RemoveEmpList. Both of those change Items and Value under a lock on m_data.Items.
 */
using System;
using SuperWebSocket;
using AcsSystem;
using System.Collections;
using Newtonsoft.Json;
using System.Data.SqlClient;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Dynamic;
using System.Threading;
using AcsTcp;
using WebServer.Map;
using WebServer.Map.MapItem.NewCountLabel;

namespace WebServer
{
	public class TEmpList: TMapItem
	{ 
        public override void ReCalcEmpList()
        {
            try
            {
                   // Value is reset to BeginValue before anything else, so it is reset even when
                   // the rebuild below is skipped.
                   GetBeginValue();

                Hashtable cfg = APExternal.ToHashtable(m_data.MapString);

               bool FrmToDay  = APExternal.ToBoolean(cfg["FrmToDay"]);

                // With FrmToDay off, the method stops after the reset and nothing is replayed.
                if (!FrmToDay)
                {
                    return;
                } 

                    // FrmToDay is passed by ref, and the returned time and the flag both feed
                    // Buildsql below.
                    DateTime Datetime = DeleteItemSub(m_data.id,ref FrmToDay);        
                    string sql = "";
                   Hashtable FilterHash= this.mediator.GetFilterHash();
                    Hashtable FilterHashCopy = APExternal.ToHashtable(m_data.Filter);
                    foreach(DictionaryEntry row in FilterHashCopy)
                    {
                             // Each filter entry has its own try, so one malformed entry is logged
                             // and the remaining filters still apply.
                             try
                            {
                                
                                ArrayList Filter = APExternal.ToArrayList(row.Value);
                                string key = APExternal.ToString(row.Key, "");
                                string Value = TMap.SqlValues(Filter);
                                if (!(Value == ""))
                                {

                                    // EventType filters are skipped whether they are named by the
                                    // filter key or by the mapped column, and a null FilterHash
                                    // skips every filter.
                                    if (FilterHash == null || key == "EventType")
                                    {                                        
                                    continue;
                                    }

                                    string strkey = APExternal.ToString(FilterHash[key], "");
                                    if (strkey == "EventType")
                                    {                                       
                                    continue;
                                    }
                                    // The filter key is replaced by the column name from
                                    // FilterHash, giving a clause of the form "(column
                                    // in(values))" for each filter.
                                    sql = APSystem.BuilWsql(sql, "(" + strkey
                                                            + " in(" + Value + "))");
                                    }
                            }
                             catch(Exception ex)
                            {
                                WebServerLog.SetLog(ex.Message + "obj:"+ ex.Source);
                            }
                        
                    }
                // A single guid tags this whole recalculation and goes either to boundary
                // Recalculate or to every OnEmpList call and then to Save.
                string guid = Guid.NewGuid().ToString();


                if (m_data.BoundaryMode)
                {

                    // Boundary mode uses only the filter SQL and returns here, skipping Buildsql,
                    // the event query, Save and GetCount.
                    Map.EditEmplistSQL3.Recalculate(ref m_data,sql, guid);

                    return;
                }

                map.Buildsql(cfg, ref sql, FrmToDay, Datetime);

                ArrayList md = mediator.GetMapObjCardEvent(sql);


                foreach (Hashtable mdt in md)
                {
                    OnEmpList(new RAcsEvent(mdt), true, guid);
                    }

                Map.EditEmplistSQL3.Save(guid);

                // Empty in this class, so here the count is whatever the replay left in Value.
                GetCount();
            }
          catch (Exception ex)
          {
                WebServerLog.SetLog(ex.Message);

                this.mediator.SaveSystemLog("GetMapObjCardEvent", ex.Message, true);
            }        
        }

        public virtual void GetBeginValue()
        {
                
              Hashtable cfg = APExternal.ToHashtable(m_data.MapString);

              // A missing BeginValue falls back to 0.
              int BeginValue = APExternal.ToInt(cfg["BeginValue"], 0);




            this.m_data.Value = BeginValue;

        }

        public virtual void GetCount()
        {

            

        }

        public override void CheckResultValue()
        {
        }


        /// <summary>
        /// With Field "all", any event passes to the time check, even one with no employee or
        /// direction. Otherwise the event needs a non-empty EmpID and must be an in or out type.
        /// rot is set only through GetEmpListType, and any exception logs and returns false.
        /// </summary>
        protected virtual bool OnSaveEmpList(RAcsEvent Data, Hashtable cfg, bool CancelSame, bool DvReCard, string key, string name,ref bool rot,string guid=null)
        {          
            try
            {

                bool isIn = mediator.EventIsIn(Data.EventType.ToString());
                bool isOut = mediator.EventIsOut(Data.EventType.ToString());

                string Field = APExternal.ToString(cfg["Field"], "");


                if (Field != "all")
                {

                   

                    if (Data.Emp.EmpID == "")
                    {
                        return false;
                    }

                    if (isIn == false && isOut == false)
                    {
                        return false;
                    }

                }

                if (CheckStartTime(cfg, Data) == false)
                {
                    return false;
                }



                int type = GetEmpListType(Field, isOut, isIn, DvReCard,ref rot);

                return SaveEmpList(isIn, isOut, CancelSame, type, Data, key, name, guid);
                

            }
             catch(Exception ex)
            {
                WebServerLog.SetLog("OnSaveEmpList:" + ex.ToString());
                return false;
            }
        }

        protected virtual bool CheckRePass(RAcsEvent Data, string field, string guid = null)
        {

            // This base version never reports a repeat pass, so the cancel-same check in
            // SaveEmpList never blocks an event here.
            return false;
        }

		protected virtual bool SaveEmpList(bool isIn,bool isOut,  bool isCancelSame,int type,RAcsEvent Data, string key, string name, string guid = null)
		{
			try
			{

				string field = "all";
				if (isIn) field = "in";
				// Out is checked last, so an event that counts as both in and out is labelled
				// "out".
				if (isOut) field = "out";
				if (isCancelSame)
				{
  
                  // The repeat-pass check runs only for type 1 or 2. Type 0 skips both branches
                  // below and still returns true without changing anything.
                  if (type >0)
                   {
                        if (CheckRePass(Data, field, guid))
                           return false;
                    }

				}

				if (type == 1)
				{
					AddEmplist(ref m_data,Data, field, key, name, guid);

				}
				else if (type == 2)
				{

					// Removal flips the direction so that it targets the entry left by the
					// opposite event. For example, an out event on an "in" list removes the
					// employee's "in" entry.
					if (isIn)
						field = "out";
					if (isOut)
						field = "in";

                    RemoveEmpList(ref m_data,Data, field,guid,false,isCancelSame);
				}

				return true;


			}
			catch (Exception ex)
			{
				WebServerLog.SetLog("SaveEmpList:" + ex.ToString());
				return false;

			}

		}

		protected virtual bool CheckStartTime(Hashtable cfg, RAcsEvent Data)
		{

			try
			{

				// BeginTime falls back to today's date when it is not configured.
				DateTime BeginTime = APExternal.ToDate(cfg["BeginTime"], DateTime.Today);

                bool FrmToDay = APExternal.ToBoolean(cfg["FrmToDay"]);

                // FrmToDay requires events from today onward and ignores BeginTime. Otherwise
                // events earlier than BeginTime are rejected.
                if (FrmToDay)
                {

                    if (Data.Datetime < DateTime.Today)
                    {
                        return false;
                    }

                }
                else
                {

                    if (Data.Datetime < BeginTime)
                    {
                        return false;
                    }

                }

                return true;
			}
			catch(Exception ex)
			{
				WebServerLog.SetLog("CheckStartTime:" + ex.ToString());
				return false;

			}
		}

		/// <summary>
		/// Returns 0 (ignore), 1 (add) or 2 (remove). For example, with Field "in": an in event
		/// gives 1, an out event gives 2, or 0 with rot set when DvReCard is on, and an event with
		/// neither direction gives 0. Field "all" always gives 1.
		/// </summary>
		protected virtual int GetEmpListType(string Field, bool isOut,bool isIn, bool DvReCard,ref bool rot)
		{

			int type = 0;
			try
			{
              
				if (Field != "all")
				{
					if (isOut == true && Field == "in" ||
							isIn == true && Field == "out")
					{
                        if(!DvReCard)
						{

							type = 2; 
						}

						
                        rot = true;
					}
					else if (isIn || isOut)
						type = 1;
				}
				else
				{ type = 1; }

			}
			catch (Exception ex)
			{
				WebServerLog.SetLog("GetEmpListType:" + ex.ToString());
			}
			return type;
		}


		public virtual void AddEmplist(ref RMapObject m_data, RAcsEvent Data, string Field, string ByGroup, string Name, string guid = null)
		{
			try
			{
                // The row is inserted before the in-memory entry is created, and the entry is
                // added only when Execute succeeds.
                string CSql = "insert TMapCountTemp(MapObjID,isAlarm, EmpID, EventType, EventStamp, EventTime,ControlID,DoorID,Reader,Field,ByGroup,Name,SysTime)values(@MapObjID,@isAlarm, @EmpID, @EventType, @EventStamp, @EventTime,@ControlID,@DoorID,@Reader,@Field,@ByGroup,@Name,@SysTime)";

                Hashtable hParam = new Hashtable();
				hParam["MapObjID"] = m_data.id;
				hParam["isAlarm"] = false;
				hParam["EmpID"] = Data.Emp.EmpID;
				hParam["EventType"] = Data.EventType;
				hParam["EventStamp"] = Data.SaveTimeStamp;
				hParam["EventTime"] = Data.Datetime;
				hParam["SysTime"] = DateTime.Now;
				hParam["ControlID"] = Data.ControlID;
				hParam["DoorID"] = Data.DoorID;
				hParam["Reader"] = Data.Reader;
				hParam["Field"] = Field;
				hParam["ByGroup"] = ByGroup;
				hParam["Name"] = Name;
				// This is the same lock RemoveEmpList takes, so adds and removes on one item run
				// one at a time.
				lock (m_data.Items)
				{
					string sql = CSql;
					if (m_data.Items != null && DBSys.Execute(sql, hParam))
					{

						RMapTempObj t = new RMapTempObj();
						t.MapObjID = m_data.id;
						t.isAlarm = false;
						t.EmpID = Data.Emp.EmpID;
						t.EventType = Data.EventType;
						t.CustomColor = Data.FrontColor;
						t.CustomBackground = Data.Background;
						t.EventStamp = Data.SaveTimeStamp;
						t.EventTime = Data.Datetime;
						t.SysTime = DateTime.Now;
						t.ControlID = Convert.ToInt32(Data.ControlID);
						t.DoorID = Convert.ToInt32(Data.DoorID);
						t.Reader = Data.Reader;
						t.Field = Field;
						t.ByGroup = ByGroup;
						t.Name = Name;


						// The key format matches the one RemoveEmpList uses to remove the entry.
						m_data.Items.Add(t.MapObjID + "_" + t.EventStamp, t);

						// Value rises by one for each stored entry on top of the BeginValue it was
						// reset to.
						m_data.Value++;
					}
					else
					{
                        WebServerLog.SetLog("AddEmplist:插入sql失败");
					}
				}
			}
			catch (MyException ex)
			{
                WebServerLog.SetLog("AddEmplist:" + ex.ToString());
			}
		}
        
		/// <summary>
		/// Finds the employee's first entry with the given Field, removes it from Items and
		/// decrements Value, then deletes its row by EventStamp and MapObjID. The in-memory change
		/// comes first, and a failed delete is only logged.
		/// </summary>
		public virtual void RemoveEmpList(ref RMapObject m_data, RAcsEvent Data, string Field, string guid = null, bool isBoundaryRemove = false, bool isCancelSame = true)
		{           
            try
			{
                string sql = "delete TMapCountTemp where EventStamp=@EventStamp and MapObjID=@MapObjID ";
				if(m_data == null || m_data.Items == null)
                {
                    WebServerLog.SetLog("RemoveEmpList:m_data isNull");
                }
				lock (m_data.Items)
				{


                    if (Data == null)
                    {
                        WebServerLog.SetLog("RemoveEmpList:3");
                    }

                    if (Data.Emp.EmpID == null)
                    {
                        WebServerLog.SetLog("RemoveEmpList:4");
                    }
                    if (Field == null)
                    {
                        WebServerLog.SetLog("RemoveEmpList:6");
                    }

                    if (m_data.id == null)
                    {
                        WebServerLog.SetLog("RemoveEmpList:8");
                    }






                    // The match uses EmpID and Field only, not the incoming event's stamp, and
                    // only the first match is removed, so one opposite event cancels one entry.
                    var q = m_data.Items.Values.Where(t => t.EmpID == Data.Emp.EmpID && t.Field == Field);

					if (q.Count() > 0)
					{						
                        RMapTempObj t = q.First();
                        if (t != null)
                        {

                            if (t.EmpID == null)
                            {
                                WebServerLog.SetLog("RemoveEmpList:2");
                            }
                            if (t.Field == null)
                            {
                                WebServerLog.SetLog("RemoveEmpList:5");
                            }
                            if (t.EventStamp == null)
                            {
                                WebServerLog.SetLog("RemoveEmpList:7");
                            }
                            Hashtable deletehp = new Hashtable();
                            deletehp["EventStamp"] = t.EventStamp;
                            deletehp["MapObjID"] = m_data.id;
                            m_data.Items.Remove(t.MapObjID + "_" + t.EventStamp);

                            m_data.Value--;     

                            if ( !DBSys.Execute(sql, deletehp))
                            {
                                WebServerLog.SetLog("RemoveEmpList:MapObjID="+m_data.id+ " EventStamp="+ t.EventStamp+"删除失败" );
                            }
						}
                        else
                        {
                            WebServerLog.SetLog("RemoveEmpList:RMapTempObj row为null");
                        }
					}

				}

			}
			catch(Exception ex)
			{
                WebServerLog.SetLog("RemoveEmpList:"+ ex.ToString());
			}
		 
		}

        #region

        private bool refresh = false;  //刷新
        private Thread RefreshThread = null;
        private bool Exit = false;
        #endregion

    }
}

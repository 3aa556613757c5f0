/*
 * Abstract base for every upload strategy. Each subclass turns a table of pending rows into one or
 * more HTTP requests, using the shared data-access object to mark rows uploaded and the message
 * object to return responses in test mode. GetFormatType converts one column value according to
 * the parameter's Value and Type. It tries a fixed order of special cases before returning Type
 * itself as a constant.
 */
using AcsSystem;
using System;
using System.Collections;
using System.Data;

namespace UploadEvent
{
    public abstract class UploadData
    {
        protected DAUploadBase dAUploadBase;
        protected UploadMessage uploadMessage;
        

        /// <summary>
        /// Read by the retry path in BatchModel8 and set through UploadBase.SetIsRun; clearing it
        /// stops further retries.
        /// </summary>
        public bool IsRum = true;

        public abstract void Upload(DataTable dt, XmlModel xmlModel);

        /// <summary>
        /// Must be called before Upload, since the shown subclasses dereference dAUploadBase.
        /// </summary>
        public void SetDAUploadBase(DAUploadBase daUploadBase, UploadMessage uPloadMessage)
        {
            dAUploadBase = daUploadBase;
            uploadMessage = uPloadMessage;
        }
         

        /// <summary>
        /// Checks run in this order and the first match wins, so an EventTime column is always
        /// date-formatted even if Type holds a placeholder. Any failure is logged and gives an
        /// empty string instead of an exception.
        /// </summary>
        protected string  GetFormatType(string Value,string Type,string dtValue, DataRow dr=null)
        {
            try
            {
                if (Value == "EventType")
                {
                    return dtValue;
                }

                if (Value == "EventTime" || Value == "Birthday")
                {
                    // Type is a .NET date format: for example, yyyy-MM-dd keeps only the date part
                    // of the stored time.
                    return DateTime.Parse(dtValue).ToString(Type);
                }

                if (Value == "DoorName")
                {
                    var doorName = dr["DoorName"].ToString();
                    // A door name containing "In" is parsed as JSON with In and Out names. Reader
                    // "0" selects In and any other value selects Out, while other names pass
                    // through unchanged.
                    if(doorName.Contains("In"))
                    {
                        var hashtable = JSON.JsonToModel<Hashtable>(doorName);
                        var reader = dr["Reader"].ToString();
                        if (reader=="0")
                        {
                            doorName = hashtable["In"].ToString();
                        }
                        else
                        {
                            doorName = hashtable["Out"].ToString();
                        }
                    }
                  

                    return doorName;
                }

                // Template substitution: Type "ID-{@DATA}" with the value 42 gives ID-42.
                if (Type.Contains("{@DATA}"))
                {
                    return Type.Replace("{@DATA}", dtValue);
                }

                if (Type.Contains("{NULL}"))
                {
                    return "";
                }

                if (Type.Contains("{GUID}"))
                {
                    return Guid.NewGuid().ToString();
                }

                if (Type.Contains("{NowTime}"))
                {
                    return DateTime.Now.ToString(AcsTime.TimeLongFormat);
                }

                if (Value == ("Sex"))
                {
                    // Type holds two labels separated by a comma. Value "0" gets the first and
                    // anything else the second, so "M,F" maps 0 to M and 1 to F. Without exactly
                    // two labels, the raw value is returned.
                    var strArr = Type.Split(',');
                    if (strArr.Length == 2)
                    {
                        if (dtValue=="0")
                        {
                            return strArr[0].ToString();
                        }
                        return strArr[1].ToString();                        
                    }
                    return dtValue;
                }
                
                if (Value.Equals("PhotoName"))
                {
                    // Reads the photo through the web server's global empPhoto object, keyed by
                    // EmpID, so the row must have an EmpID column.
                    return WebServer.GlobalData.empPhoto.GetEmpPhotoBase64(dr["EmpID"].ToString());
                }

                if (Value.Equals("PhotoFileName"))
                {
                    byte[] image = null;
                    // The snapshot folder comes from the row's EventTime, so the row needs that
                    // column; an empty file name gives an empty string.
                    if (dtValue != "")
                    {
                        image = DataHelper.GetEventPhoto(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, DateTime.Parse(dr["EventTime"].ToString()), dtValue);
                        return Convert.ToBase64String(image);
                    }
                    return "";
                }
                // No rule matched, so Type is sent as a fixed value for every row.
                return Type;
            }
            catch (Exception ex)
            {
                UploadLog.SetLog(ex.Message);
                UploadLog.SetLog("uploadBase处");
                return "";
            }
        }
    }
}

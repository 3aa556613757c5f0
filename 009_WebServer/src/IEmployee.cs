using System;
using System.Collections;

namespace WebServer
{
    /// <summary>
    /// 人员业务（APEmp 实现，Mediator 持有）：查询、保存、发卡
    /// </summary>
    public interface IEmployee
    {
        Hashtable GetEmp(string id);
        Hashtable GetEmpCard(string card);
        Hashtable GetEmpCode(string code);
        bool InsertEmp(Hashtable Emp);
        /// <summary>
        /// The two updates differ only in whether the photo is written. asNew is passed through.
        /// </summary>
        bool UpdateEmpNoPhoto(Hashtable Emp, bool asNew);
        bool UpdateEmpWithPhoto(Hashtable Emp, bool asNew);
        string SaveEmpAcs(string json);
        string SendEmpCards(object Emplist, object Controllist);
        void ResetEmpID();
        /// <summary>
        /// isVisitor and isBase64 default to false.
        /// </summary>
        Hashtable AddChinaCard(DateTime Datetime, byte Reader, string Name, string Sex, string Nation, DateTime Birthday, string Address, string Pensoncode, string Dept, DateTime DateFrm, DateTime DateTo, byte[] photo, bool isVisitor = false, bool isBase64 = false);
    }
}

/*
 * Holds a person's id, name, idcardNum, iccardNum, sex and type strings plus a Msg text, all null
 * until set.
 */
namespace AP_FaceDemo.Model
{
    public class KFMAddPerson
    {
        public string id { get; set; }
        public string name { get; set; }
        public string idcardNum { get; set; }
        public string iccardNum { get; set; }
        public string sex { get; set; }
        public string type { get; set; }
        public string Msg { get; set; }

    }
}

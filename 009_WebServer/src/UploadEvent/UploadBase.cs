/*
 * Chooses and holds the upload strategy for one configuration and forwards calls to it.
 * SetUploadConfig must run before Upload or SetIsRun, because both use the strategy it creates.
 * The choice comes from UserName: text in braces selects the class BatchModel plus that text, by
 * reflection. Otherwise non-batch configs use OneUpload, and batch configs use BatchModel2 when
 * MainColumn is set, else BatchModel1.
 */
using System;
using System.Data;

namespace UploadEvent
{
    public class UploadBase
    {
        private UploadData uploadData;

        public void SetIsRun(bool isrun)
        {
            uploadData.IsRum = isrun;
        }
         

        public void SetUploadConfig(XmlModel xmlModel,DAUploadBase dAUploadBase, UploadMessage uploadMessage)
        {
            uploadData = GetUploadData(xmlModel);
            uploadData.SetDAUploadBase(dAUploadBase, uploadMessage);
        }
         

        public void Upload(DataTable dt, XmlModel xmlModel)
        {
            uploadData.Upload(dt, xmlModel);
        }
         

        private UploadData GetUploadData(XmlModel xmlModel)
        {
            // Example: "user{9}" splits into "user" and "9}", which gives BatchModel9. Only the
            // text after the first '{' is used.
            var userNameStrings = xmlModel.UserName.Split('{');
            if (userNameStrings.Length>=2)
            {
                var temp = userNameStrings[1].ToString().Replace("}", "");
                var modelName = "BatchModel" + temp;
                // An unknown class name makes GetObjByReflect return null, and the SetDAUploadBase
                // call that follows then throws.
                return GetObjByReflect<UploadData>(modelName);
            }
            if (xmlModel.IsBatch == false)
            {
               return new OneUpload();
            }
            else
            {
                if (!string.IsNullOrEmpty(xmlModel.MainColumn))
                {
                   return  new  BatchModel2();
                }
                else
                {
                   return new BatchModel1();
                }
            }
        }
         

        public T GetObjByReflect<T>(string Name)
        {
            try
            {
                // Resolves names in this class's namespace, so a strategy must live in UploadEvent
                // and have a public parameterless constructor. A type that is not a T fails the
                // cast, which is not caught here.
                string nameSpace = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Namespace;
                Type type = null;
                type = Type.GetType(nameSpace + "." + Name, true);
                object o = Activator.CreateInstance(type);
                return (T)o;
            }
            catch (TypeLoadException)
            {
                return default(T);
            }
        }    
    }
}

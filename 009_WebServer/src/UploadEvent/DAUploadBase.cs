/*
 * Contract for one source table: fetch pending rows, then mark them uploaded by table, by ID list
 * or by single ID.
 */
using System.Collections;
using System.Data;

namespace UploadEvent
{
    public abstract class DAUploadBase
    {
        public abstract DataTable GetUpload(string Case, string maxCount, bool isTest);

        public abstract bool Update(DataTable dt);

        public abstract bool Update(ArrayList ID);

        public abstract bool Update(string ID);
    }
}

/*
 * MSendPagingPerson names a requested page by Index and PagingSize, both defaulting to 0.
 */
using System;

namespace AP_FaceDemo.Model
{
    public class MSendPagingPerson
    {
        public int Index { get; set; }
        public int PagingSize { get; set; }
    }
}

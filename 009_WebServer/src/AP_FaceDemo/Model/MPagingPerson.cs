/*
 * One page of a person list: Index, PagingSize, Count and Total as ints, with PersonList null
 * until set.
 */
using System;
using System.Collections.Generic;

namespace AP_FaceDemo.Model
{
    public class MPagingPerson
    {
        public int Index { get; set; }
        public int PagingSize { get; set; }
        public int Count { get; set; }
        public int Total { get; set; }

        public List<MPerson> PersonList { get; set; }
    }
}

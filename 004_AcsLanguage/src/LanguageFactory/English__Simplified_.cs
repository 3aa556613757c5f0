/*
 * Reuses every Chinese__Simplified_ getter; after the base constructor has built the zh-CN reader,
 * this constructor points ResourceManager at en-US/en-US.ini instead.
 */
using System;

namespace AcsLanguage
{
    public class English__Simplified_ : Chinese__Simplified_
    {
        public English__Simplified_()
        {
            string fileName = AppDomain.CurrentDomain.BaseDirectory + "en-US/en-US.ini";
            ResourceManager = new LIniFile(fileName);
        }
    }
}

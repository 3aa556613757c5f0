/*
 * Indexes DataTable rows, each turned into a Hashtable, in dictionaries keyed by the string
 * column_value, and finds them again by rebuilding that same string. The Add overloads fill a
 * dictionary; Update, Delete and the GetData variants must be given the same column names and
 * value text. A row indexed by several columns is one shared Hashtable object under each of its
 * keys, and Update and Delete depend on that.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using System.Data;
using AcsSystem;

namespace WebServer.MemoryTable
{
    public class DictionariesCache
    {
        /// <summary>
        /// Indexes each row under column_value for every column in Name, skipping values that
        /// convert to an empty string. On a clash the shared counter i rises and the row goes under
        /// column_value_i: with i = 0 and three rows with ID 5, the keys are ID_5, ID_5_1 and
        /// ID_5_2. Returning i lets a later call keep numbering. An exception ends the loop and
        /// leaves the dictionary partly filled.
        /// </summary>
        public static int Add(ref Dictionary<string, Hashtable> data, List<string> Name, DataTable Source, int i = 0)
        {
            try
            {
                ArrayList vCards = APSystem.DataTableToArrayList(Source);
                foreach (Hashtable dr in vCards)
                {
                    foreach (string key in Name)
                    {
                        string nkey = APExternal.ToString(dr[key]);
                        if (nkey != "")
                        {
                            if (data.ContainsKey(key + "_" + nkey))
                            {
                                i++;
                                data[key + "_" + nkey + "_" + i.ToString()] = dr;
                            }
                            else
                            {
                                data[key + "_" + nkey] = dr;
                            }
                        }
                    }
                }
            }
            catch (Exception Err)
            {
            }
            return i;
        }


        /// <summary>
        /// Groups rows instead of numbering them: three rows with ID 5 all go into the list under
        /// ID_5. Empty values are not skipped, and i is returned unchanged.
        /// </summary>
        public static int Add(ref Dictionary<string, List<Hashtable>> data, List<string> Name, DataTable Source, int i = 0)
        {
            try
            {
                ArrayList vCards = APSystem.DataTableToArrayList(Source);
                foreach (Hashtable dr in vCards)
                {
                    foreach (string key in Name)
                    {
                        string nkey = APExternal.ToString(dr[key]);
                        string KeyName = key + "_" + nkey;
                        if(!data.ContainsKey(KeyName))
                        {
                            data[KeyName] = new List<Hashtable>();
                        }
                        data[KeyName].Add(dr);
                    }
                }
            }
            catch (Exception Err)
            {
            }
            return i;
        }

        /// <summary>
        /// Each entry of Name gives one composite key, built by appending column_value for each
        /// column with no separator, so columns A and B with values 1 and 2 give A_1B_2. Clashes
        /// are numbered as in the first overload, empty values are kept, and errors are logged to
        /// TestLog.
        /// </summary>
        public static int Add(ref Dictionary<string, Hashtable> data, List<string[]> Name, DataTable Source, int i = 0)
        {
            try
            {
                ArrayList vCards = APSystem.DataTableToArrayList(Source);
                foreach (Hashtable dr in vCards)
                {
                    foreach (string[] keys in Name)
                    {
                        StringBuilder nkey = new StringBuilder();
                        foreach (string key in keys)
                        {
                            string nval = APExternal.ToString(dr[key]);
                            nkey.Append(key + "_" + nval);
                        }
                        if (data.ContainsKey(nkey.ToString()))
                        {
                            i++;
                            data[nkey.ToString()+ "_" + i.ToString()] = dr;
                        }
                        else
                        {
                            data[nkey.ToString()] = dr;
                        }
                    }
                }
            }
            catch (Exception Err)
            {
                TestLog.SetLog(Err.ToString());
            }
            return i;
        }

        /// <summary>
        /// Overwrites only the columns the stored row already has and ignores new ones. Because the
        /// row object is shared, the change shows under all of its keys. Earlier clones keep the
        /// old values, and editing an indexed column does not move the row to a new key.
        /// </summary>
        public static void Update(ref Dictionary<string, Hashtable> data,string keyName, string value, Hashtable newData)
        {
            try
            {
                string nkey =keyName + "_" + value;
                if (data.ContainsKey(nkey))
                {
                    Hashtable oldData = data[nkey];
                    foreach (string key in newData.Keys)
                    {
                        if (oldData.ContainsKey(key))
                        {
                            oldData[key] = newData[key];
                        }
                    }
                }
            }
            catch (Exception Err)
            {

            }
        }

        /// <summary>
        /// Removes every key that holds the same row object, compared by reference, so the row
        /// leaves all of its indexes, numbered keys included. The keys are copied to a list first
        /// because removing from a Dictionary while enumerating it throws.
        /// </summary>
        public static void Delete(Dictionary<string, Hashtable> data, List<string> Name, string value) 
        {
            try
            {
                foreach (string key in Name)
                {
                    if (data.ContainsKey(key + "_" + value))
                    {
                        Hashtable hs = data[key + "_" + value];
                        var dataKeys = data.Where(t => t.Value == hs).Select(t => t.Key);
                        List<string> tempKeys = dataKeys.ToList();
                        foreach (string tempKey in tempKeys)
                        {
                            data.Remove(tempKey);
                        }
                    }
                }
            }
            catch (Exception Err)
            { }
        }
        /// <summary>
        /// Returns a shallow copy; a null input gives a new empty Hashtable rather than null.
        /// </summary>
        public static Hashtable CloneHashtable(Hashtable hs)
        {
            if (hs != null)
            {
                return hs.Clone() as Hashtable;
            }
            else return new Hashtable();
        }

        /// <summary>
        /// Returns null on a miss. With isClone true the caller gets a shallow copy whose edits
        /// stay out of the cache; with false it gets the cached object itself. Numbered keys such
        /// as ID_5_1 are never reached.
        /// </summary>
        public static Hashtable GetData(Dictionary<string, Hashtable> data, string keyName, string value, bool isClone = true)
        {
            try
            {
                string nKey = keyName + "_" + value;
                if (data.ContainsKey(nKey))
                {
                    if (isClone)
                    {
                        return data[nKey].Clone() as Hashtable;
                    }
                    else
                    {
                        return data[nKey] as Hashtable;
                    }
                }
            }
            catch (Exception Err)
            {
            }
            return null;
        }

        /// <summary>
        /// Returns null on a miss, otherwise a new list, cloning each row when isClone is true.
        /// </summary>
        public static List<Hashtable> GetData(Dictionary<string, List<Hashtable>> data, string keyName, string value, bool isClone = true)
        {
            try
            {
                string nKey = keyName + "_" + value;
                if (data.ContainsKey(nKey))
                {
                    List<Hashtable> rets = new List<Hashtable>();
                    foreach (Hashtable item in data[nKey])
                    {
                        if (isClone)
                        {
                            rets.Add(item.Clone() as Hashtable);
                        }
                        else
                        {
                            rets.Add(item);
                        }
                    }
                    return rets;
                }
            }
            catch (Exception Err)
            {
            }
            return null;
        }

        public static List<Hashtable> GetDataLike(Dictionary<string, Hashtable> data, string keyName, string likeValue, bool isClone = true)
        {
            try
            {
                string key = keyName + "_" + likeValue;

                // Matches by substring anywhere in the key, so ID_1 also finds ID_10, ID_1_2 and
                // EmpID_1, and a row under two matching keys appears twice. A miss or an error
                // gives an empty list, not null.
                var matchingValues = data.Keys.Where(x => x.Contains(key)).Select(x => data[x]);

                List<Hashtable> rets = new List<Hashtable>();
                foreach (Hashtable item in matchingValues)
                {
                    if (isClone)
                    {
                        rets.Add(item.Clone() as Hashtable);
                    }
                    else
                    {
                        rets.Add(item);
                    }
                }

                return rets;
            }
            catch (Exception Err)
            {
            }

            return new List<Hashtable>() ;
        }


        /// <summary>
        /// Pairs keyName[i] with value[i] in the format of the string[] Add overload, so the column
        /// order must match. A value array shorter than keyName raises an index error, which is
        /// caught and gives null. A hit is always returned as a clone.
        /// </summary>
        public static Hashtable GetData(Dictionary<string, Hashtable> data, string[] keyName, string[] value)
        {
            try
            {
                StringBuilder nKeys = new StringBuilder();
                for (int i = 0; i < keyName.Length; i++)
                {
                    nKeys.Append(keyName[i] + "_" + value[i]);
                }
                string nKey = nKeys.ToString();
                if (data.ContainsKey(nKey))
                {
                    return data[nKey].Clone() as Hashtable;
                }
            }
            catch (Exception Err)
            {
            }
            return null;
        }
    }
}

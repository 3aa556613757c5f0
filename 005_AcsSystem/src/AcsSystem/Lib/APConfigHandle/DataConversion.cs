/*
 * Builds a T from a Hashtable by reflection, setting each public instance property whose name is a
 * key in the table.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;

namespace AcsSystem.APConfigHandle
{
    public class DataConversion
    {
        public DataConversion()
        {
        }

        /// <summary>
        /// Non-array values are converted from their text with the property type's TypeDescriptor
        /// converter, so {"level":"3"} gives an MDebug with level 3. Properties with no matching
        /// key keep their constructor value. Any exception, such as text the converter rejects or a
        /// null entry, returns default(T) instead of a partly filled object.
        /// </summary>
        public static T Hashtable2Object<T>(Hashtable source)
        {
            T t;
            try
            {
                T t1 = Activator.CreateInstance<T>();
                PropertyInfo[] properties = t1.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
                for (int i = 0; i < properties.Length; i++)
                {
                    PropertyInfo propertyInfo = properties[i];
                    if (source.ContainsKey(propertyInfo.Name))
                    {
                        object obj = source[propertyInfo.Name];
                        if (!propertyInfo.PropertyType.IsArray)
                        {
                            if (!string.IsNullOrEmpty(obj.ToString()))
                            {
                                obj = TypeDescriptor.GetConverter(propertyInfo.PropertyType).ConvertFromString(obj.ToString());
                            }
                            else
                            {
                                // Empty text becomes the type default: 0 for an int, null for a
                                // string.
                                obj = (propertyInfo.PropertyType.IsValueType ? Activator.CreateInstance(propertyInfo.PropertyType) : null);
                            }
                            propertyInfo.SetValue(t1, obj, null);
                        }
                        else
                        {
                            // Array properties receive the raw entry without conversion.
                            propertyInfo.SetValue(t1, obj, null);
                        }
                    }
                }
                t = t1;
            }
            catch (Exception)
            {
                t = default(T);
            }
            return t;
        }
    }
}

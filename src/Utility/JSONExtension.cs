/*
 * Extension helpers for MiniJSON-style data: Field reads a typed value and falls back to default
 * on a missing, null or unconvertible entry, and the FindIndex methods locate records whose string
 * field equals a value.
 */
using System;
using System.Collections.Generic;

namespace Utility
{
    public static class JSONExtension
    {
        public static T Field<T>(this Dictionary<string, object> json, string key)
        {
            try
            {
                // Convert.ChangeType turns a long 3 into an int 3; a failed conversion such as
                // "abc" to int logs a warning and returns 0.
                return json != null && json.ContainsKey(key) && json[key] != null ? (T)Convert.ChangeType(json[key], typeof(T)) : default(T);
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogWarningFormat("Failed Casting {0} : {1}", key, ex.ToString());
                return default(T);
            }
        }

        public static int FindIndex(this Dictionary<string, object> dic, string key, string val, int start = 0)
        {
            // Looks up keys "start", "start+1" and so on, Count times: start 2 and Count 3 check
            // keys "2", "3" and "4". A missing key gives null, which matches only a null val.
            for (int i = 0; i < dic.Count; i++)
            {
                Dictionary<string, object> a = dic.Field<Dictionary<string, object>>( (i + start).ToString() );
                if (a.Field<string>(key) == val)
                {
                    return i + start;
                }
            }
            return -1;
        }

        public static int FindIndex(this List<object> list, string key, string val)
        {
            // Returns the first match; entries that are not dictionaries read as null and match
            // only a null val.
            for (int i = 0; i < list.Count; i++)
            {
                Dictionary<string, object> a = list[i] as Dictionary<string, object>;
                if (a.Field<string>(key) == val)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}

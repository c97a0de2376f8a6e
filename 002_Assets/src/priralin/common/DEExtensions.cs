/*
 * Small extension helpers that trim a DateTime to its date, format it as day and month, find the
 * first attribute of a given type on a field or property, and dump an object's public properties
 * and fields as text by reflection. ObjectSummary calls itself for each element of any list-valued
 * member, so nested objects are flattened into the same sorted dump.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

public static class DEExtensions {
    /// <summary>
    /// Drops the time of day; the result has DateTimeKind.Unspecified whatever the input's kind.
    /// </summary>
    public static DateTime MakeYearMonthDay(this DateTime dt) {
        return new DateTime(dt.Year, dt.Month, dt.Day);
    }

    public static string ToDayMonthString(this DateTime dt) {
        // Day first, both parts zero-padded: 5 March gives "05/03".
        return dt.Day.ToString("D2") + "/" + dt.Month.ToString("D2");
    }

    /// <summary>
    /// Returns the first attribute assignable to T, subclasses of T included, or null when none
    /// matches.
    /// </summary>
    public static T GetCustomAttribute<T>(this FieldInfo info, bool inherit) where T : System.Attribute {
        var atts = info.GetCustomAttributes(inherit);

        if(atts != null) {
            for(int i = 0; i < atts.Length; i++) {
                var att = ((Attribute)atts[i]);
                
                if(att is T)
                    return att as T;
            }
        }

        return null;
    }

    public static T GetCustomAttribute<T>(this PropertyInfo info, bool inherit) where T : System.Attribute {
        var atts = info.GetCustomAttributes(inherit);

        if(atts != null) {
            for(int i = 0; i < atts.Length; i++) {
                var att = ((Attribute)atts[i]);
                
                if(att is T)
                    return att as T;
            }
        }

        return null;
    }

    public static string ObjectSummary(object o) {
        PropertyInfo[] properties = o.GetType().GetProperties();
        var strings = new List<string>();

        // Log all properties
        foreach(var info in properties) {
            // Indexers need arguments, so GetValue with null would fail on them.
            if(info.GetIndexParameters().Length > 0)
                continue;
            var val = info.GetValue(o, null);
            
            if(val != null) {
                // Lists add one entry per element, that element's own summary, without the
                // member's name.
                if(typeof(IList).IsAssignableFrom(info.PropertyType)) {
                    var arr = (IList)val;
                    for(int i = 0; arr != null && i < arr.Count; i++) {
                        var val2 = arr[i];
                        string s = val2 == null ? "(null)\n" : ObjectSummary(val2);
                        strings.Add(s);
                    }
                } else {
                    strings.Add((info?.Name ?? string.Empty) + "=" + (val != null ? val.ToString() : "(null)") + "\n");
                }
            } else
                strings.Add(info.Name + "=(null)\n");
        }
        
        FieldInfo[] fields = o.GetType().GetFields();
        
        // Log all fields
        foreach(var info in fields) {
            var val = info.GetValue(o);
            
            if(val != null) {
                if(typeof(IList).IsAssignableFrom(info.FieldType)) {
                    var arr = (IList)val;
                    for(int i = 0; arr != null && i < arr.Count; i++) {
                        var val2 = arr[i];
                        string s = val2 == null ? "(null)\n" : ObjectSummary(val2);
                        strings.Add(s);
                    }
                } else {
                    strings.Add((info?.Name ?? string.Empty) + "=" + (val != null ? val.ToString() : "(null)") + "\n");
                }
            } else
                strings.Add(info.Name + "=(null)\n");
        }
        
        // Entries are sorted as whole strings, so a multi-line nested summary stays together;
        // members B=2 and A=1 give "A=1\nB=2\n".
        strings.Sort( delegate(string a, string b) { return a.CompareTo(b); } );
        
        var sb = new StringBuilder();
        for(int i = 0; i < strings.Count; i++)
            sb.Append(strings[i]);
        return o.GetType().Name + "\n" + sb.ToString();
    }
}

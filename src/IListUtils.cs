using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Com.SellaTo.Utils
{
    /// <summary>
    /// Utilities for IList and IDictionary
    /// </summary>
    class IListUtils
    {
        /// <summary>
        /// No need to instantiate
        /// </summary>
        private IListUtils() { }


        public static bool NotNullOrEmpty(ICollection list) {
            return list != null && list.Count > 0;
        }

        public static bool NotNullOrEmpty<T>(ICollection<T> list)
        {
            return list != null && list.Count > 0;
        }

        /// <summary>
        /// Performs a full end-to-end compare of the contents of the two lists
        /// </summary>
        /// <param name="list1"></param>
        /// <param name="list2"></param>
        /// <returns></returns>
        public static bool DeepCompare<T>(IList<T> list1, IList<T> list2)
        {
            // Easy...of they point to the same reference
            if (ReferenceEquals(list1, list2))
            {
                return true;
            }

            // If either are null, then return false unless they're both null in which case,
            // the above reference check would have caught it
            if ((list1 == null && list2 != null) || (list1 != null && list2 == null))
            {
                return false;
            }

            // If the number of elements are not equal, then they're not equal...
            if (list1.Count != list2.Count)
            {
                return false;
            }

            // Compare each object for equality
            for (int i = 0; i < list1.Count; i++)
            {
                // Two null elements at the same position count as equal.
                if (list1[i] != null || list2[i] != null)
                {
                    if (list1[i] != null)
                    {
                        // Element equality uses Equals, so reference types without an override are
                        // compared by reference.
                        if (list1[i].Equals(list2[i]))
                            continue;
                    }

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Performs a full end-to-end compare of the contents of the two lists
        /// </summary>
        /// <param name="list1"></param>
        /// <param name="list2"></param>
        /// <returns></returns>
        public static bool DeepCompare(IList list1, IList list2)
        {
            if (ReferenceEquals(list1, list2))
            {
                return true;
            }

            // Both-null was already handled by the reference check above.
            if ((list1 == null && list2 != null) || (list1 != null && list2 == null))
            {
                return false;
            }

            if (list1.Count != list2.Count)
            {
                return false;
            }

            for (int i = 0; i < list1.Count; i++)
            {
                if (list1[i] != null || list2[i] != null)
                {
                    if (list1[i] == null || (!list1[i].Equals(list2[i])))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Performs a full end-to-end compare of the contents of the two maps
        /// </summary>
        /// <param name="dict1"></param>
        /// <param name="dict2"></param>
        /// <returns></returns>
        public static bool DeepCompare(IDictionary dict1, IDictionary dict2)
        {
            if (ReferenceEquals(dict1, dict2))
            {
                return true;
            }

            if (dict1 == null || dict2 == null)
            {
                return false;
            }

            if (dict1.Count != dict2.Count)
            {
                return false;
            }

            foreach (object key in dict1.Keys)
            {
                if (!dict2.Contains(key))
                {
                    return false;
                }

                object value1 = dict1[key];
                object value2 = dict2[key];

                // Perform equality check...
                if (!object.Equals(value1, value2))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Performs a full end-to-end compare of the contents of the two maps
        /// </summary>
        /// <param name="dict1"></param>
        /// <param name="dict2"></param>
        /// <returns></returns>
        public static bool DeepCompare<K, V>(IDictionary<K, V> dict1, IDictionary<K, V> dict2)
        {
            if (ReferenceEquals(dict1, dict2))
            {
                return true;
            }

            if (dict1 == null || dict2 == null)
            {
                return false;
            }

            if (dict1.Count != dict2.Count)
            {
                return false;
            }

            foreach (K key in dict1.Keys)
            {
                if (!dict2.ContainsKey(key))
                {
                    return false;
                }

                V value1 = dict1[key];
                V value2 = dict2[key];

                // Perform equality check...
                if (!object.Equals(value1, value2))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Deep-clones a list
        /// </summary>
        /// <param name="l">The list to clone</param>
        /// <returns></returns>
        public static ArrayList DeepClone(IList l)
        {
            if (l == null)
            {
                return null;
            }

            ArrayList toReturn = new ArrayList(l.Count);

            foreach (object o in l)
            {
                // Elements that are not ICloneable are shared, not copied; how deep a copy goes
                // depends on each element's Clone.
                toReturn.Add(o == null ? null : (o is ICloneable ? ((ICloneable)o).Clone() : o));
            }

            return toReturn;
        }

        /// <summary>
        /// Deep-clones a list
        /// </summary>
        /// <param name="l">The list to clone</param>
        /// <returns></returns>
        public static List<T> DeepClone<T>(IList<T> l)
        {
            if (l == null)
            {
                return null;
            }

            List<T> toReturn = new List<T>(l.Count);

            foreach (T o in l)
            {
                // A null reference-type element stays default(T); for value types the ICloneable
                // cast boxes a copy anyway.
                toReturn.Add((o == null ? default(T) : (o is ICloneable ? (T)((ICloneable)o).Clone() : o)));
            }

            return toReturn;
        }

        /// <summary>
        /// Deep-clones a dictionary
        /// </summary>
        /// <typeparam name="K"></typeparam>
        /// <typeparam name="V"></typeparam>
        /// <param name="d"></param>
        /// <returns></returns>
        public static Dictionary<K, V> DeepClone<K, V>(IDictionary<K, V> d)
        {
            // Unlike the list overloads, a null dictionary throws when enumerated instead of
            // returning null.
            Dictionary<K, V> toReturn = new Dictionary<K, V>();

            foreach (KeyValuePair<K, V> kvp in d)
            {
                K k = (kvp.Key is ICloneable) ? (K)((ICloneable)kvp.Key).Clone() : kvp.Key;
                V v = (kvp.Value is ICloneable) ? (V)((ICloneable)kvp.Value).Clone() : kvp.Value;
                // The indexer is used so that cloned keys which compare equal overwrite each other
                // instead of throwing.
                toReturn[k] = v;
            }

            return toReturn;
        }

        /// <summary>
        /// Converts an IEnumerable to a string
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="collection"></param>
        /// <returns></returns>
        public static string ToString<T>(IEnumerable<T> collection)
        {
            return ToString<T>(collection, ", ", true);
        }

        /// <summary>
        /// Converts an IEnumerable to a string
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="collection"></param>
        /// <param name="separator"></param>
        /// <param name="showBrackets"></param>
        /// <returns></returns>
        public static string ToString<T>(IEnumerable<T> collection, string separator, bool showBrackets)
        {
            StringBuilder sb = new StringBuilder();
            if (showBrackets)
            {
                sb.Append("[");
            }
            if (collection != null)
            {
                int i = 0;
                foreach (T t in collection)
                {
                    if (i != 0)
                    {
                        sb.Append(separator);
                    }
                    // A null element throws here.
                    sb.Append(t.ToString());
                    ++i;
                }
            }
            else
            {
                // A null collection prints as empty, as "[]" with brackets.
                sb.Append("");
            }
            if (showBrackets)
            {
                sb.Append("]");
            }
            return sb.ToString();
        }

        /// <summary>
        /// The string is of the form [item1, item2, item3...]
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string[] ToStringArray(string s)
        {
            if (!String.IsNullOrEmpty(s))
            {
                s = s.Trim();
                if (s.Length >= 2 && s[0] == '[' && s[s.Length - 1] == ']')
                {
                    s = s.Substring(1, s.Length - 2);
                    s = s.Trim();
                    if (s.Length == 0) return new string[] { };
                    // Items are split on every comma, so items that contain commas are not
                    // preserved; this is only the inverse of ToString for comma-free items.
                    string[] ss = s.Split(',');
                    for (int i = 0; i < ss.Length; i++)
                    {
                        ss[i] = ss[i].Trim();
                    }
                    return ss;
                }
            }

            // Input without surrounding brackets gives an empty array, not an error.
            return new string[] { };
        }

        /// <summary>
        /// Adds lists together
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="lists"></param>
        /// <returns></returns>
        public static List<T> Add<T>(params IList<T>[] lists)
        {
            if (lists == null || lists.Length == 0)
            {
                return new List<T>(0);
            }

            int capacity = 0;
            foreach (IList<T> l in lists)
            {
                // Any null list inside lists throws here.
                capacity += l.Count;
            }

            List<T> result = new List<T>(capacity);
            foreach (IList<T> l in lists)
            {
                result.AddRange(l);
            }

            return result;
        }
    }
}

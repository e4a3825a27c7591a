/*
 * Gives classes reflection-based equality, hashing and copying, driven by
 * SimpleEqualsAndHashcodeAttribute on their public instance members. Equals compares marked
 * properties whose UseForEquals is set, and GetHashCode folds in marked properties and fields
 * whose UseForHashCode is set. Clone and Copy transfer marked properties whose UseForClone is set.
 * The helpers _myequals and _hc compare or hash a single member value, recursing into list items
 * so collections count by content. All members are static and the constructor is private, so the
 * class is never instantiated from outside.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Com.SellaTo.Utils
{
    public class SimpleEqualsAndHashcode
    {
        static SimpleEqualsAndHashcode() { }
        private SimpleEqualsAndHashcode() { }

        /// <summary>
        /// Compares two member values: both null is equal, one null is not, and differing runtime
        /// types are never equal. Lists and arrays are compared item by item recursively, and
        /// everything else falls back to the value's own Equals.
        /// </summary>
        internal static bool _myequals(object obj1, object obj2)
        {
            if (object.ReferenceEquals(obj1, obj2))
            {
                return true;
            }
            if (obj1 == null && obj2 == null)
            {
                return true;
            }
            if ((obj1 == null) ^ (obj2 == null))
            {
                return false;
            }

			Type type1 = obj1.GetType();
			Type type2 = obj2.GetType();

            if (!type1.Equals(type2))
            {
                return false;
            }

            // if list
            if ((type1.IsGenericType && type1.GetGenericTypeDefinition().Equals(typeof(List<>))) || obj1 is IList)
            {
                if (((IList)obj1).Count == 0 && ((IList)obj2).Count == 0)
                {
                    return true;
                }
                // Counts must match before items are paired, so the lockstep walk below never runs
                // past the end of the second list.
                if (((IList)obj1).Count != ((IList)obj2).Count)
                {
                    return false;
                }
                IEnumerator e1 = ((IList)obj1).GetEnumerator();
                IEnumerator e2 = ((IList)obj2).GetEnumerator();
                try
                {
                    while (e1.MoveNext())
                    {
                        object item1 = e1.Current;
                        e2.MoveNext();
                        object item2 = e2.Current;
                        if (!SimpleEqualsAndHashcode._myequals(item1, item2))
                        {
                            return false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.Out.WriteLine(ex);
                }
                return true;
            }

			// if array
			if (type1.IsArray && type1.HasElementType)
			{
				Array a1 = (Array)obj1;
				Array a2 = (Array)obj2;
				if (a1.Length != a2.Length)
				{
					return false;
				}
				for (int i=0; i<a1.Length; i++)
				{
					if (!_myequals(a1.GetValue(i), a2.GetValue(i)))
					{
						return false;
					}
				}
				return true;
			}

            return obj1.Equals(obj2);
        }

        /// <summary>
        /// Folds one value into the running hash hc, while idx counts positions starting at 2. A
        /// null value hashes to its current idx, so nulls in different positions contribute
        /// differently.
        /// </summary>
        internal static void _hc(object obj, ref int hc, ref int idx)
        {
            int hc1 = obj != null ? obj.GetHashCode() : idx;
            if (obj is IList)
            {
                // lists are equal by their items (see _myequals), so hash the items
                int lhc = 1;
                // The nested fold starts from the same state as GetHashCode, so an empty list
                // hashes to 1.
                int lidx = 2;
                foreach (object item in (IList)obj)
                {
                    _hc(item, ref lhc, ref lidx);
                }
                hc1 = lhc;
            }
            // An hc of 1 means nothing has been folded yet, so the value's hash is taken as is, or
            // idx if the hash is 0; a first marked value with hash 7 sets hc to 7.
            if (hc == 1)
            {
                hc = hc1 != 0 ? hc1 : idx;
            }
            else
            {
                long _hc = hc;
                // Hashes above 1 in magnitude multiply in: after 7, a value hashing to 5 makes hc
                // 35.
                if (Math.Abs(hc1) > 1)
                {
                    _hc *= hc1;
                }
                else
                {
                    // For hashes of 0, 1 or -1, which would zero the product or leave it
                    // unchanged, hc is instead squared idx times: hc 3 at idx 3 becomes 9, then
                    // 81, then 6561.
                    for (int i = 0; i < idx; i++)
                    {
                        _hc *= _hc;
                    }
                }
                // Only the low 32 bits are kept. When they are all zero, the high half is used,
                // and when that is zero too, idx is used, so hc never ends at 0 here.
                hc = (int)(_hc & 0xffffffff);
                if (hc == 0)
                {
                    hc = (int)(_hc >> 32);
                }

                if (hc == 0)
                {
                    hc = idx;
                }
            }
            idx = idx + 1;
        }

        /// <summary>
        /// Objects are equal only when they share a runtime type and every public instance property
        /// marked with UseForEquals compares equal through _myequals. Fields are not compared, and
        /// a type with no marked properties makes any two of its instances equal.
        /// </summary>
        public static bool Equals(object obj1, object obj2)
        {
            if (Object.ReferenceEquals(obj1, obj2))
            {
                return true;
            }
            if (obj1 == null && obj2 == null)
            {
                return true;
            }
            if ((obj1 == null) ^ (obj2 == null))
            {
                return false;
            }

			Type subType1 = obj1.GetType();
			Type subType2 = obj2.GetType();

            if (!subType1.Equals(subType2))
            {
                return false;
            }
            PropertyInfo[] propInfos = subType1.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (PropertyInfo propInfo in propInfos)
            {
                object[] attrs = propInfo.GetCustomAttributes(typeof(SimpleEqualsAndHashcodeAttribute), true);
                if (attrs.Length > 0)
                {
                    SimpleEqualsAndHashcodeAttribute attr = (SimpleEqualsAndHashcodeAttribute)attrs[0];
                    if (attr.UseForEquals)
                    {
                        object obj1_propVal = propInfo.GetValue(obj1, null);
                        object obj2_propVal = propInfo.GetValue(obj2, null);
                        bool propEquals = SimpleEqualsAndHashcode._myequals(obj1_propVal, obj2_propVal);
                        if (!propEquals)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Starts from hc 1 and idx 2 and folds marked properties, then marked public fields, in
        /// the order reflection returns them. A null object gives 0, and an object with no marked
        /// members gives 1.
        /// </summary>
        public static int GetHashCode(object obj)
        {
            if (obj == null)
            {
                return 0;
            }
            int hc = 1;
            int idx = 2;
            Type objType = obj.GetType();
            PropertyInfo[] propInfos = objType.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (PropertyInfo propInfo in propInfos)
            {
                object[] attrs = propInfo.GetCustomAttributes(typeof(SimpleEqualsAndHashcodeAttribute), true);
                if (attrs.Length > 0)
                {
                    SimpleEqualsAndHashcodeAttribute attr = (SimpleEqualsAndHashcodeAttribute)attrs[0];
                    if (attr.UseForHashCode)
                    {
                        object objprop = propInfo.GetValue(obj, null);
                        SimpleEqualsAndHashcode._hc(objprop, ref hc, ref idx);
                    }
                }
            }
            FieldInfo[] fieldInfos = objType.GetFields(BindingFlags.Public | BindingFlags.Instance);
            foreach (FieldInfo fieldInfo in fieldInfos)
            {
                object[] attrs = fieldInfo.GetCustomAttributes(typeof(SimpleEqualsAndHashcodeAttribute), true);
                if (attrs.Length > 0)
                {
                    SimpleEqualsAndHashcodeAttribute attr = (SimpleEqualsAndHashcodeAttribute)attrs[0];
                    if (attr.UseForHashCode)
                    {
                        object objfield = fieldInfo.GetValue(obj);
                        SimpleEqualsAndHashcode._hc(objfield, ref hc, ref idx);
                    }
                }
            }
            return hc;
        }

        /// <summary>
        /// Copies through a public constructor taking exactly one argument of the object's own
        /// runtime type; when none exists, a plain Exception is thrown.
        /// </summary>
        public static object CloneByConstructor(object obj1)
        {
            if (obj1 == null)
            {
                return null;
            }
            Type type1 = obj1.GetType();
            ConstructorInfo ci = type1.GetConstructor(new Type[] { type1 });
            if (ci == null)
            {
                throw new Exception(string.Format("No cloning constructor found for type: \"{0}\"", type1.FullName));
            }
            return ci.Invoke(new object[] { obj1 });
        }

        /// <summary>
        /// Performs a "clone" on obj1 by creating an empty instance of the same type and setting the properties
        /// </summary>
        /// <param name="obj1"></param>
        /// <returns></returns>
        public static object Clone(object obj1)
        {
            if (obj1 == null)
            {
                return null;
            }
			Type type1 = obj1.GetType();
			// Needs a public parameterless constructor; ICloneable property values are copied
			// through their Clone, and all others are assigned by reference.
			ConstructorInfo ci = type1.GetConstructor(new Type[] {});
            if (ci == null)
            {
                throw new Exception(string.Format("Class {0} does not have a default constructor", type1.FullName));
            }
			object obj2 = ci.Invoke(new object[] {});
			PropertyInfo[] props = type1.GetProperties(BindingFlags.Public | BindingFlags.Instance);
			foreach (PropertyInfo prop in props)
			{
				object[] attrs = prop.GetCustomAttributes(typeof(SimpleEqualsAndHashcodeAttribute), true);
				if (attrs.Length > 0)
				{
					SimpleEqualsAndHashcodeAttribute attr = (SimpleEqualsAndHashcodeAttribute)attrs[0];
					if (attr.UseForClone)
					{
						object val = prop.GetValue(obj1, null);
						if (val is ICloneable)
						{
							val = ((ICloneable)val).Clone();
						}
						prop.SetValue(obj2, val, null);
					}
				}
			}
			return obj2;
		}

        /// <summary>
        /// Performs a "clone" on the given target object by setting the target object's properties with the values from the source object accordingly.
        /// </summary>
        /// <param name="target">The target to have its properties copied to</param>
        /// <param name="source">The source to have its properties copied from</param>
        /// <returns>The modified target object</returns>
		public static object Copy(object target, object source)
		{
			// A null source returns null and leaves the target untouched, while a null target
			// throws.
			if (source == null)
			{
				return null;
			}
			if (target == null)
			{
				throw new NullReferenceException();
			}
			Type type_src = source.GetType();
			Type type_tar = target.GetType();
			PropertyInfo[] props_src = type_src.GetProperties(BindingFlags.Public | BindingFlags.Instance);
			foreach (PropertyInfo prop_src in props_src)
			{
				object[] attrs = prop_src.GetCustomAttributes(typeof(SimpleEqualsAndHashcodeAttribute), true);
				if (attrs.Length > 0)
				{
					SimpleEqualsAndHashcodeAttribute attr = (SimpleEqualsAndHashcodeAttribute)attrs[0];
					if (attr.UseForClone)
					{
						// Target properties are matched by name and exact property type, so source
						// and target may be different classes; properties with no match are
						// skipped.
						PropertyInfo prop_tar = type_tar.GetProperty(prop_src.Name, BindingFlags.Public | BindingFlags.Instance);
						if (prop_tar != null && prop_tar.PropertyType.Equals(prop_src.PropertyType))
						{
							object val = prop_src.GetValue(source, null);
							if (val is ICloneable)
							{
								val = ((ICloneable)val).Clone();
							}
							prop_tar.SetValue(target, val, null);
						}
					}
				}
			}
			return target;
		}
    }
}

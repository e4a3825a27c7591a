/*
 * Marks a property or field for SimpleEqualsAndHashcode. Three flags, all true by default, choose
 * whether the member takes part in equality, hashing and cloning. The attribute's own three
 * properties carry the same mark, so its Equals, GetHashCode and Clone compare, hash and copy
 * instances by these flags.
 */
using System;

namespace Com.SellaTo.Utils
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    internal class SimpleEqualsAndHashcodeAttribute : Attribute
    {
        [SimpleEqualsAndHashcode]
        public bool UseForEquals
        {
            get
            {
                return myUseForEquals;
            }
            set
            {
                myUseForEquals = value;
            }
        }

        [SimpleEqualsAndHashcode]
        public bool UseForHashCode
        {
            get
            {
                return myUseForHashCode;
            }
            set
            {
                myUseForHashCode = value;
            }
        }

        [SimpleEqualsAndHashcode]
        public bool UseForClone
        {
            get
            {
                return myUseForClone;
            }
            set
            {
                myUseForClone = value;
            }
        }

        private bool myUseForEquals = true;
        private bool myUseForHashCode = true;
        private bool myUseForClone = true;

        public SimpleEqualsAndHashcodeAttribute()
        {
        }

        /// <summary>
        /// Sets all three flags at once, while the parameterless constructor leaves every flag
        /// true.
        /// </summary>
        public SimpleEqualsAndHashcodeAttribute(bool eq, bool hc, bool clone)
        {
            myUseForEquals = eq;
            myUseForHashCode = hc;
            myUseForClone = clone;
        }

        public override bool Equals(object obj)
        {
            return SimpleEqualsAndHashcode.Equals(this, obj);
        }

        public override int GetHashCode()
        {
            return SimpleEqualsAndHashcode.GetHashCode(this);
        }

        public object Clone()
        {
            return SimpleEqualsAndHashcode.Clone(this);
        }
    }
}

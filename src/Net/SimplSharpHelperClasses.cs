using System;
using System.Collections;

namespace Crestron.SimplSharp.Net
{
    public class Bindings
    {
    }

    public class ServerBindings : Bindings
    {
        internal void Bind(Listener aListener)
        {
        }

        public void Unbind(bool aBlock)
        {
        }
    }

    class StringCollection : ArrayList
    {
        /// <summary>
        /// This string overload hides ArrayList.Add and drops the index that the base call returns.
        /// </summary>
        public void Add(string aString)
        {
            base.Add(aString);
        }

        public String this[int aIndex]
        {
            get
            {
                // The cast throws InvalidCastException if a non-string element was added through
                // the inherited ArrayList members.
                return (String)base[aIndex];
            }
            set
            {
                base[aIndex]  = value;
            }
        }
    }

    /// <summary>
    /// Carries no data; the constructor argument is discarded.
    /// </summary>
    class TypeConverterAttribute : Attribute
    {
        internal TypeConverterAttribute(Type aType)
        {
            
        }
    }

    class BrowsableAttribute : Attribute
    {
        internal BrowsableAttribute(Boolean aBool)
        {
            
        }
    }

    class CategoryAttribute : Attribute
    {
        internal CategoryAttribute(String aString)
        {

        }
    }

    class SerializableAttribute : Attribute
    {
        internal SerializableAttribute() { }
    }

    class IntHelper
    {
        /// <summary>
        /// Any exception from Parse, such as for null, a bad format or overflow, gives false and
        /// value 0. For example, "2147483648" overflows Int32 and returns false.
        /// </summary>
        public static bool TryParse(string text, out int value)
        {
            try
            {
                value = Int32.Parse(text);
                return true;
            }
            catch
            {
                value = default(int);
                return false;
            }
        }
    }

    class LongHelper
    {
        /// <summary>
        /// Same pattern for Int64: "9223372036854775808" overflows and returns false with value 0.
        /// </summary>
        public static bool TryParse(string text, out long value)
        {
            try
            {
                value = Int64.Parse(text);
                return true;
            }
            catch
            {
                value = default(long);
                return false;
            }
        }
    }
}

/*
 * Looks up the string attached to an enum member by EnumStringValueAttribute, reading it by
 * reflection once per value and caching the attribute in a static Hashtable keyed by the boxed
 * enum value.
 */
using System;
using System.Reflection;
using System.Collections;

namespace iMFASTDE
{
    public class EnumStringValueAttribute : Attribute
    {
        private string _value;
        private static Hashtable _enumStringValues = new Hashtable();

        public EnumStringValueAttribute(string value)
        {
            this._value = value;
        }

        public string Value
        {
            get { return this._value; }
        }

        public static string GetEnumStringValue(Enum value)
        {
            string stringValue = null;
            Type type = value.GetType();

            if (_enumStringValues.ContainsKey(value))
                stringValue = ((EnumStringValueAttribute)_enumStringValues[value]).Value;
            else
            {
                FieldInfo fi = type.GetField(value.ToString());

                EnumStringValueAttribute[] attrs =
                    fi.GetCustomAttributes(typeof(EnumStringValueAttribute), false) as EnumStringValueAttribute[];

                // A member without the attribute yields null and is not cached, so it is looked up
                // again on every call.
                if (attrs.Length > 0)
                {
                    _enumStringValues.Add(value, attrs[0]);
                    stringValue = attrs[0].Value;
                }
            }

            return stringValue;
        }

    }
}

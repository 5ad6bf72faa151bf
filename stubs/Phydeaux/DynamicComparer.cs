// Stand-in for Phydeaux.Utilities' DynamicComparer<T>, which no package registry serves: compares
// objects by the properties an SQL-like order clause names, e.g. "ImageName ASC, CreationTime DESC".
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Phydeaux.Utilities
{
    public class DynamicComparer<T>
    {
        private readonly List<KeyValuePair<PropertyInfo, bool>> orderBy = new List<KeyValuePair<PropertyInfo, bool>>();

        /// <summary>Each comma separated part is a property of T, then ASC (the default) or DESC.</summary>
        public DynamicComparer(string orderBy)
        {
            foreach (string part in orderBy.Split(','))
            {
                string[] words = part.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                PropertyInfo property = typeof(T).GetProperty(words[0]);
                if (property == null)
                    throw new ArgumentException("No property " + words[0] + " in " + typeof(T).Name, "orderBy");
                bool descending = words.Length > 1 && words[1].Equals("DESC", StringComparison.OrdinalIgnoreCase);
                this.orderBy.Add(new KeyValuePair<PropertyInfo, bool>(property, descending));
            }
        }

        public int Compare(T x, T y)
        {
            foreach (KeyValuePair<PropertyInfo, bool> key in orderBy)
            {
                int result = Comparer<object>.Default.Compare(key.Key.GetValue(x, null), key.Key.GetValue(y, null));
                if (result != 0)
                    return key.Value ? -result : result;
            }
            return 0;
        }
    }
}

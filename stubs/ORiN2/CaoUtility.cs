// Stand-in for ORiN2.ManagedCAO's CaoUtility (part of the CAO SDK, which cannot be had here).
using System;
using System.Runtime.InteropServices;

namespace ORiN2.ManagedCAO
{
    public static class CaoUtility
    {
        /// <summary>
        /// A decimal becomes a CurrencyWrapper, so it is sent as currency (VT_CY); so does each
        /// decimal inside an array. Anything else is returned unchanged.
        /// </summary>
        public static object ConvertDecimalToCy(object value)
        {
            if (value is decimal)
            {
                return new CurrencyWrapper((decimal)value);
            }
            var array = value as Array;
            if (array == null)
            {
                return value;
            }
            var elementType = array.GetType().GetElementType();
            if (elementType != typeof(decimal) && elementType != typeof(object))
            {
                return value;
            }
            var lengths = new int[array.Rank];
            for (int i = 0; i < lengths.Length; i++)
            {
                lengths[i] = array.GetLength(i);
            }
            var result = Array.CreateInstance(elementType == typeof(decimal) ? typeof(CurrencyWrapper) : typeof(object), lengths);
            var index = new int[array.Rank];
            for (int n = 0; n < array.Length; n++)
            {
                result.SetValue(ConvertDecimalToCy(array.GetValue(index)), index);
                for (int d = index.Length - 1; d >= 0 && ++index[d] == lengths[d]; d--)
                {
                    index[d] = 0;
                }
            }
            return result;
        }
    }
}

using System;
using System.Collections.Generic;

namespace Assets.Dependencies.Utility
{
    public static class ListSpecExtensions
    {
        /// <summary>
        /// Adds an enum value to a list of ints by its number.
        /// </summary>
        public static void Add<TEnum>(List<int> list, TEnum value) where TEnum : struct, Enum
        {
            list.Add(Convert.ToInt32(value));
        }
    }
}

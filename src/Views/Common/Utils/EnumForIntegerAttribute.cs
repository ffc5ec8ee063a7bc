using System;
using UnityEngine;

namespace Assets.Views.Common.Utils
{
    /// <summary>
    /// Marks an int field as holding a value of an enum, given by type or by the name of a nested
    /// enum of the component, so the inspector can show the enum's names.
    /// </summary>
    public class EnumForIntegerAttribute : PropertyAttribute
    {
        public readonly Type EnumType;
        public readonly string EnumName;

        public EnumForIntegerAttribute(Type enumType)
        {
            EnumType = enumType;
        }

        public EnumForIntegerAttribute(string enumName)
        {
            EnumName = enumName;
        }
    }
}

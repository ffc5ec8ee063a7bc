using System;

namespace Assets.Model.Common.Localization
{
    /// <summary>
    /// Marks a context whose texts come from the localization tables.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class LocalizeAttribute : Attribute
    {
    }
}

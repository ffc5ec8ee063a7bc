/*
 * Names four date formatting modes with implicit values 0 to 3.
 */
using Assets.Model.Common.Localization;

namespace Assets.Model.Common.Misc
{
    public enum DateFormatModes
    {
        Short,
        Full,
        WithoutSeconds,
        ThreeValues
    }
}

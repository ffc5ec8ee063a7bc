/*
 * Android input field kinds valued 1 to 4; 0 matches no member.
 */
namespace Assets.Views.Common
{
    public enum AndroidInputType
    {
        SingleLine = 1,
        MultiLine = 2,
        Password = 3,
        Number = 4
    }
}

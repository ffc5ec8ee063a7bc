/*
 * Kinds of guide button, numbered from zero in declaration order.
 */
namespace Assets.Model.Base.Common.Analytics.Data
{
    public enum GuideButtonType
    {
        Facebook,
        Twitter,
        Instagram,
        GameGuide,
        Support,
        Forum,
        ProcessPaymants,
    }
}

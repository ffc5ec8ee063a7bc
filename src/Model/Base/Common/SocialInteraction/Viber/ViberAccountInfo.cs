/*
 * Id and display name of the logged-in Viber user, as the plugin reports them.
 */
namespace Assets.Model.Base.Common.SocialInteraction.Viber
{
    public class ViberAccountInfo
    {
        public string Id;
        public string Name;
    }
}

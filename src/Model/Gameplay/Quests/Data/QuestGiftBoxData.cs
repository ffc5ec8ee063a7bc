/*
 * Serialized picture link, width, height and animation flag for a quest gift box image.
 */
using Assets.Serialization;

namespace Assets.Model.Gameplay.Quests.Data
{
    public class QuestGiftBoxData
    {
        [Json("p")]
        public string PictureUrl;

        [Json("w")]
        public double Width;

        [Json("h")]
        public double Height;

        [Json("a")]
        public bool Animation;
    }
}

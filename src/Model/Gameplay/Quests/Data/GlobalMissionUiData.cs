/*
 * Serialized name, description and picture link for a global mission object.
 */
using Assets.Serialization;

namespace Assets.Model.Gameplay.Quests.Data
{
    public class GlobalMissionUiData
    {
        [Json("n")] public string ObjectName;
        [Json("d")] public string ObjectDescription;
        [Json("u")] public string ObjectPictureUrl;
    }
}

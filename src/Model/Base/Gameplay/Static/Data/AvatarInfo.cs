/*
 * Serialized static record holding one avatar's index under JSON key "i".
 */
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class AvatarInfo
    {
        [JsonAttribute("i")] public int Index;
    }
}

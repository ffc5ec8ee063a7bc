using System;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Gifts
{
    /// <summary>
    /// The user's gift-code state: after too many wrong codes the server blocks entry until
    /// BlockedTo.
    /// </summary>
    public class UserGiftData
    {
        // Key chosen in the style of the sibling keys; no copy shows it.
        [Json("b")] public DateTime? BlockedTo;
    }
}

using System;

namespace Assets.Model.Base.Gameplay.Login
{
    /// <summary>
    /// Containes all kinds of user's authentication.
    /// </summary>
    public enum AuthOption
    {
        /// <summary>
        /// 0 Type of auth-ion is not defined.
        /// </summary>
        Default = 0,

        /// <summary>
        /// The meaning of 1 and 4 is not documented; keep the numeric values stable.
        /// </summary>
        ClearLogin = 1,

        /// <summary>
        /// 2 The client must try to login first, and if an error will happen, then interaction should be request to input data for auth-ion.
        /// </summary>
        InteractionRequired = 2,

        /// <summary>
        /// 3 The client should to ask user to enter auth data first, and if successfull, then login.
        /// </summary>
        ForceLogin = 3,

        /// <summary>
        /// Values are explicit so that numbers exchanged with other code stay fixed.
        /// </summary>
        Support = 4,
    }
}

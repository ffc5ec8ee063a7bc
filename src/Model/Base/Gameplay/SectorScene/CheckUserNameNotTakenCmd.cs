/*
 * Asks the server whether a name is free, getting back flags for an invalid or taken name plus
 * alternative names; the reply is left to the caller.
 */
using Assets.Model.Network.GameServer;
namespace Assets.Model.Base.Gameplay.SectorScene
{
    using Assets.Model.Common.Errors;

    using Assets.Serialization;

    public class CheckUserNameNotTakenCmd : GameCmd<string, CheckUserNameNotTakenCmd.Output>
    {
        public CheckUserNameNotTakenCmd(string newName)
        {
            // A null or empty name throws at construction, before Init runs.
            if (string.IsNullOrEmpty(newName))
            {
                throw new ClientLogicException(ErrorCode.Sector_InvalidName, "Invalid sector name.");
            }
            this.Init("CheckUserNameNotTaken", newName);
        }

        protected override void OnOk(Output result)
        {
            
        }

        /// <summary>
        /// The two flags are separate, so a reply can mark a name invalid without marking it taken.
        /// </summary>
        public class Output
        {
            [JsonAttribute("i")]
            public bool InvalidName;
            [JsonAttribute("t")]
            public bool Taken;
            [JsonAttribute("a")]
            public string[] AlternativeNames;
        }
    }
}

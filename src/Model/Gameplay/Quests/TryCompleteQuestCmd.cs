using System.Reflection;
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Quests
{
    /// <summary>
    /// Asks the server to check a quest completion with a client code and parameter; the server
    /// returns true or false.
    /// </summary>
    public class TryCompleteQuestCmd : UserEditCmd<TryCompleteQuestCmd.Input, bool>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public TryCompleteQuestCmd(QuestCompletionByClientCode code, long param)
        {
            Init("TryCompleteQuest", new Input { Code = code, Param = param });
        }

        /// <summary>
        /// Only logs the server's result; this command makes no local edit.
        /// </summary>
        protected override void Edit(UserEditContext user, Input input, bool output)
        {
            Log.WarnFormat("TryComplete [RESULT = {0}]", output);
        }

        public class Input
        {
            [Json("c")]
            public QuestCompletionByClientCode Code;

            [Json("p")]
            public long Param;
        }
    }
}

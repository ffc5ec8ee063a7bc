using System;
using System.Reflection;
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Network.GameServer;

namespace Assets.Model.Gameplay.Quests
{
    /// <summary>
    /// Wraps TryCompleteQuestCmd with a 5-minute cooldown and at most 5 attempts, both tracked on
    /// the quest state.
    /// </summary>
    public class TryCompleteQuestWithCounterCmd : WrapperCmd<bool>
    {
        private const int MaxAttempts = 5;
        private UserRef<QuestState> _questStateRef;
        private readonly QuestCompletionByClientCode _code;
        private readonly long _param;

        public TryCompleteQuestWithCounterCmd(UserRef<QuestState> questStateRef, 
            QuestCompletionByClientCode code, long param) : base("TryCompleteQuestWithCounterCmd")
        {
            _questStateRef = questStateRef;
            _code = code;
            _param = param;
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly TimeSpan TimeBetweenAttempts = TimeSpan.FromMinutes(5);

        public override void Execute()
        {
            Notifier.OnStarting();

            if (_questStateRef.IsNull)
            {
                Notifier.OnError();
                Notifier.OnFinished();

                return;
            }

            using (UserEditContext user = AppModel.EditUserOrUseCurrent())
            {
                QuestState questState = _questStateRef.Get(user);
                
                // A request sent within 5 minutes of the last attempt is rejected and does not
                // count as an attempt.
                if (questState.LastStartedTime != null && AppModel.ServerTime.UtcNow - questState.LastStartedTime.Value < TimeBetweenAttempts)
                {
                    Notifier.OnError();
                    Notifier.OnFinished();

                    return;
                }

                // Attempts grows even after the limit, so the error is logged only once, on the
                // sixth try. Every later try fails without logging.
                questState.Attempts++;
                if (questState.Attempts > MaxAttempts)
                {
                    if (questState.Attempts == MaxAttempts + 1)
                    {
                        Log.Error("Too many attempts for quest: " + questState.QuestId);
                    }

                    Notifier.OnError();
                    Notifier.OnFinished();

                    return;
                }

                // The attempt time is recorded before the server call, so a failed call still
                // starts the cooldown.
                questState.LastStartedTime = AppModel.ServerTime.UtcNow;
            }

            new TryCompleteQuestCmd(_code, _param)
                .SwitchNotifierToSyncMode()
                .IfOk(cmd =>
                {
                    TryCompleteQuestCmd castedCmd = (TryCompleteQuestCmd)cmd;
                    Dto = castedCmd.Response.Value;
                    Notifier.OnOk();
                    Notifier.OnFinished();
                })
                .IfError(cmd =>
                {
                    FaultDto = cmd.Response.FaultDto;
                    Notifier.OnError();
                    Notifier.OnFinished();
                })
                .Execute();
        }
    }
}

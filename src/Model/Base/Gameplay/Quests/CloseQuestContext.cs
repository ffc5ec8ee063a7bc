/*
 * Batches quest closing into one CloseQuestsCmd, which is flushed once ten seconds pass with no
 * new quest added. The first AddQuest creates and executes the command and starts a one-shot
 * timer; later calls restart that timer. Flush, from the timer or a direct call, hands the batch
 * over and clears both fields so the next AddQuest starts a new batch.
 */
using System.Collections.Generic;
using System.Threading;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay;

namespace Assets.Model.Base.Gameplay.Quests
{
	public class CloseQuestContext
	{
		private const int AutoFlushTimeoutMs = 10 * 1000;
		private CloseQuestsCmd _cmd;
		private Timer _timer;

		public void AddQuest(UserRef<QuestState> stateRef, List<int> selectableBonusIds = null)
		{
			using (var user = AppModel.EditUserOrUseCurrent())
			{
				if (_cmd == null)
				{
					var cmd = new CloseQuestsCmd();
					cmd.Execute();
					_cmd = cmd;
					// Period -1 makes the timer fire once. Change below pushes that single firing
					// back by the full timeout.
					_timer = new Timer(o => Flush(), null, AutoFlushTimeoutMs, -1);
				}
				else
				{
					_timer.Change(AutoFlushTimeoutMs, -1);
				}

				_cmd.AddState(user, stateRef, selectableBonusIds);
			}
		}

		public void Flush()
		{
			if (!AppModel.IsActive) return;

			using (var user = AppModel.EditUserOrUseCurrent())
			{
				if (_cmd == null) return;
				try
				{
					_timer.Dispose();
					_cmd.Flush(user);
				}
				finally
				{
					// Cleared in finally, so a failing flush still lets the next AddQuest start a
					// fresh batch.
					_timer = null;
					_cmd = null;
				}
			}
		}
	}
}

/*
 * Shows the result of one battle, read from a stored user message. Set finds the message by
 * MessageId and derives victory, alive and total troop counts for both sides, and trophies from
 * its BattleResult. ClosePopup closes the popup and then fires the caller's CloseCallback through
 * OnCloseAction.
 */
namespace Assets.ViewModel.Base.Popups {
	using System;
	using System.Linq;

	using Assets.Model.Base;
	using Assets.Model;
	using Assets.Model.Base.Gameplay;
	using Assets.Model.Gameplay;
	using Assets.Model.Gameplay.Messages.Data;
	using Assets.Model.Base.Gameplay.Static;
	using Assets.Model.Gameplay.Static;
	using Assets.ViewModel.Base.Common.Contextes;
	using Assets.ViewModel.Common.Contextes;
	using Assets.ViewModel.Base.Common.Contextes.Core;
	using Assets.ViewModel.Common.Contextes.Core;
	using Assets.ViewModel.Base.Forms.MailForm;
	using Assets.ViewModel.Forms.MailForm;
	using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;
	using Assets.ViewModel.Base.Controls.TrophyItems;

	public class BattlegroundResultPopupContext : PopupContext<BattlegroundResultPopupContext.State> {
		public readonly BoolProperty IsVictory = new BoolProperty();
		
		public readonly StringProperty LeftAliveTroops = new StringProperty();
		public readonly StringProperty LeftTotalTroops = new StringProperty();
		public readonly StringProperty RightAliveTroops = new StringProperty();
		public readonly StringProperty RightTotalTroops = new StringProperty();

		public readonly Collection<Assets.ViewModel.Controls.TrophyItemContext> Trophies = new Collection<Assets.ViewModel.Controls.TrophyItemContext>();

		public event Action OnCloseAction;

		protected override void Set() {
			using (var user = AppModel.ReadUserOrUseCurrent()) {
				this.OnCloseAction += this.CurrentState.CloseCallback;

				// A message id that is no longer in the repository closes the popup at once,
				// before any property is filled.
				Message message = GetMessage(user, this.CurrentState.MessageId);
				if (message == null) {
					this.ClosePopup();
					return;
				}
		
				var result = message.Body.BattleResult;

				bool isMyAttackerId = result.AttackerUserId == user.Id;
				// Victory means the attacker's result matches the user's role. For example, a
				// defending user whose attacker lost gives false == false, which is a victory.
				this.IsVictory.Set(result.AttackerWon == isMyAttackerId);

				// A null troop set counts as 0. Alive is initial capacity minus loss capacity.
				long leftInitial = result.TroopsInitial == null ? 0 : result.TroopsInitial.Capacity();
				long rightInitial = result.OpponentTroopsInitial == null ? 0 : result.OpponentTroopsInitial.Capacity();

				long leftAlive = leftInitial - (result.TroopsLosses == null ? 0 : result.TroopsLosses.Capacity());
				long rightAlive = rightInitial - (result.OpponentTroopsLosses == null ? 0 : result.OpponentTroopsLosses.Capacity());

				this.LeftAliveTroops.Set(leftAlive);
				this.LeftTotalTroops.Set(leftInitial);
				// An opponent whose initial capacity is 0 or less is shown as "??" for both
				// counts.
				this.RightAliveTroops.Set(rightInitial <= 0 ? "??" : rightAlive.ToString());
				this.RightTotalTroops.Set(rightInitial <= 0 ? "??" : rightInitial.ToString());

				this.Trophies.Set(BattleResultContext.GetTrophiesContexts(user, result));
			}
		}

		public static Message GetMessage(UserReadContext user, long messageId) {
			// Returns null when no message header has the given id.
			return user.Messages.Repository.Messages.FirstOrDefault(message => message.Header.Id == messageId);
		}

		public override void ClosePopup() {
			// The popup is closed first, and only then is the caller's callback run.
			this.Close(true);

			if (this.OnCloseAction != null) {
				this.OnCloseAction();
			}
		}

		public class State {
			public long MessageId;
			public System.Action CloseCallback;
		}
	}
}

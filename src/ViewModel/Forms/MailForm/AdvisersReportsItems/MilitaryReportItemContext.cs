/*
 * Fills a military report row from a battle or troop message. Set maps the message type, and for
 * battles the attacker's troop order, to ActionType and Result values stored as ints, then picks
 * an avatar from the message notes. ShowDetails opens the battle result form for the stored
 * MessageId, and SetFake fills random values with fixed text.
 */
namespace Assets.ViewModel.Forms.MailForm.AdvisersReportsItems
{
	using System;
	using Common.Contextes;
	using Common.Contextes.Core;
    using Controls;
	using Model.Common.Localization;
	using Model.Gameplay;
	using Model.Gameplay.Messages.Data;
    using Model.Gameplay.Raids.Data;
    using Model.Gameplay.Troops;
    using UnityEngine;

    public class MilitaryReportItemContext : BaseReportContext, IFakeableContext
	{
		public readonly IntProperty ResultType = new IntProperty();
		public readonly AvatarExtendedContext Avatar = new AvatarExtendedContext();

		public override void Set(Message message)
		{
			base.Set(message);
			// base.Set returns on null only from itself, so the check is repeated here.
			if (message == null) return;
			// Other message types leave ReportType and ResultType at their previous values.
			switch (message.Body.TypeId)
			{
			    case MessageTypeId.ReinforcmentArrived:
			    case MessageTypeId.TroopsSentBack:
			        ReportType.Set((int)ActionType.Reinforcement);
			        ResultType.Set((int)Result.Positive);
			        break;
                case MessageTypeId.BattleResult:
                    // GetWonState true gives Result.Positive (0), false gives Result.Negative (1).
                    ResultType.Set(AdvisersReportHelper.GetWonState(message)?((int) Result.Positive):((int) Result.Negative));
                    SetReportType(message.Body.BattleResult.AttackerTroopsOrder);
			        break;
			}
            var notes = AdvisersReportHelper.GetNotes(message);
		    // A user note wins over a location note, which wins over a raid location; with none of
		    // them, Avatar is left unchanged.
		    if (notes.UserNote != null)
		        Avatar.Set(notes.UserNote);
		    else if (notes.LocationNote != null)
		        Avatar.Set(notes.LocationNote);
            else if (notes.RaidLocation != null)
                Avatar.Set(notes.RaidLocation);
		}

		public void SetFake()
		{
			IsRead.Set(UnityEngine.Random.value > 0.5f);
			IsInEditMode.Set(false);
			DateTime.Set(System.DateTime.Now.ToString(Localizer.Instance.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + Localizer.Instance.CurrentCulture.DateTimeFormat.ShortTimePattern));
			Message.Set("КОРОЛЬ АРТУР, НА НАС НАПАЛИ!");
			// Unity's integer Random.Range excludes its upper bound, so with four names this
			// yields 0 to 3, which covers every ActionType.
			ReportType.Set(UnityEngine.Random.Range(0, Enum.GetNames(typeof(ActionType)).Length));
			ResultType.Set(UnityEngine.Random.Range(0, Enum.GetNames(typeof(Result)).Length));
		}

	    private void SetReportType(TroopsOrderId order)
	    {
	        // Orders without a case leave ReportType unchanged.
	        switch (order)
	        {
                case TroopsOrderId.Reinforcement:
	                ReportType.Set((int) ActionType.Reinforcement);
	                break;
                case TroopsOrderId.Occupation:
	                ReportType.Set((int) ActionType.Occupation);
	                break;
                case TroopsOrderId.Robbery:
	                ReportType.Set((int) ActionType.Robbery);
	                break;
                case TroopsOrderId.Intelligence:
	                ReportType.Set((int) ActionType.Intelligence);
	                break;
	        }
	    }

		public override void ShowDetails()
		{
			// Does not call base.ShowDetails, so this path does not mark the report read.
			AppViewModel.Forms.Open(FormType.BattleResultForm, new BattleResultContext.State{ MessageId = MessageId.Value });
		}

		public enum ActionType
		{
			Robbery,
			Intelligence,
			Reinforcement,
			Occupation
		}

		public enum Result
		{
			Positive,
			Negative
		}
	}
}

/*
 * Builds the text and summary figures shown for adviser report messages in the mail form.
 * GetReportText switches on the message type to choose a localized template. It fills the
 * template's placeholders with name helpers that resolve ids against AppModel's user, location and
 * alliance notes. Battle results go through GetBattleMessage, which works out the reader's role in
 * the fight and picks the matching family of keys. GetMilitaryDetails derives
 * win/lose/reinforcement state and troop-power strings, caching them per message id, while
 * GetNotes, GetAttackerNotes and GetDefenderNotes choose which note object stands for each party.
 * Throughout, a negative party id refers to a location note, looked up by its negated value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Alliances.Notes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Messages.Data;
using Assets.Model.Gameplay.Raids.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.Model.Gameplay.Users.Notes;
using Assets.Model.Common.Localization;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.Model.Common.Misc;

namespace Assets.ViewModel.Base.Forms.MailForm.AdvisersReportsItems
{
	/// <summary>
	/// Static helper with no instance state; the only state it holds is the MilitaryReportDetailses
	/// cache.
	/// </summary>
	public static class AdvisersReportHelper
	{

		#region Private fields

		/// <summary>
		/// Cache of computed military details, keyed by message header id. Entries are added once
		/// and nothing in this class removes them, so a later call for the same message returns the
		/// stored object even if the user's troop data has changed since.
		/// </summary>
		private static readonly Dictionary<long, MilitaryDetails> MilitaryReportDetailses = new Dictionary<long, MilitaryDetails>();

		#endregion

		#region Public methods

		/// <summary>
		/// Returns the cached entry when one exists, ignoring the user argument in that case.
		/// Otherwise it derives the state and the two power strings, stores them and returns them.
		/// A second call with the same header id returns the same MilitaryDetails instance.
		/// </summary>
		public static MilitaryDetails GetMilitaryDetails(UserReadContext user, Message message)
		{
			if (MilitaryReportDetailses.ContainsKey(message.Header.Id))
			{
				return MilitaryReportDetailses[message.Header.Id];
			}

			// Only BattleResult messages are judged won or lost, using GetWonState from the
			// referenced or current user's point of view. Every other message type is treated as a
			// Reinforcement entry.
			var state = message.Body.TypeId == MessageTypeId.BattleResult
				? (GetWonState(message) ? MilitaryReportItemContext.States.Win : MilitaryReportItemContext.States.Lose)
				: MilitaryReportItemContext.States.Reinforcement;

			string rightValue;
			var leftValue = string.Empty;

			// A reinforcement has no loss side, so LeftValue stays empty and only the arriving
			// strength is shown.
			if (state == MilitaryReportItemContext.States.Reinforcement)
			{
				// The troops are valued as defenders through the given user's average defender
				// power, then summed and rounded. For example, a total of 1234.6 rounds to 1235
				// and gives "+1235".
				rightValue = string.Format("+{0}", GetTroopsPower(message.Body.Troops, false, user));
			}
			else
			{
				// The user's own losses go on the left and the opponent's on the right. Each side
				// is valued as attack power when it belonged to the attacker and as defence
				// otherwise. The opponent side passes no user, so GetTroopsPower falls back to
				// level-1 static stats for it.
				var isMyTroops = message.Body.BattleResult.AttackerUserId == user.Id;
				// For an intelligence order, both sides are valued by the spy formula in
				// GetTroopsPower instead of attack or defence power.
				var isSpy = message.Body.BattleResult.AttackerTroopsOrder == TroopsOrderId.Intelligence;

				rightValue = GetLossesTroopsStringValue(message.Body.BattleResult.OpponentTroopsLosses, !isMyTroops, null, isSpy);
				leftValue = GetLossesTroopsStringValue(message.Body.BattleResult.TroopsLosses, isMyTroops, user, isSpy);
			}

			var data = new MilitaryDetails
			{
				State = state,
				RightValue = rightValue,
				LeftValue = leftValue
			};

			// The ContainsKey check at the top keeps this Add from hitting a duplicate key for the
			// same header id.
			MilitaryReportDetailses.Add(message.Header.Id, data);

			return data;
		}

		/// <summary>
		/// Returns the localized report line for any message type handled below. A type with no
		/// case yields an empty string, which still passes through the space-collapsing loop at the
		/// end.
		/// </summary>
		public static string GetReportText(Message message)
		{
			if (message == null)
			{
				throw new NullReferenceException("Message is null");
			}

			string reportText = string.Empty;

			switch (message.Body.TypeId)
			{
				case MessageTypeId.RaidLocationAdded:
					reportText = GetNewRaidLocationMessage(message);
					break;

				case MessageTypeId.TechnologyResearched:
					reportText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo13", GetTechName(message));
					break;

				case MessageTypeId.DrawingPartResearched:
					reportText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo17", GetTechName(message), GetTechPartName(message));
					break;

				case MessageTypeId.DynamicMineResourcesArrived:
					reportText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo-dynamicMine");
					break;

				case MessageTypeId.DynamicMineTargetMineCantBeAttacked:
					reportText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo-dynamicMineExpired");
					break;

				case MessageTypeId.ReinforcmentArrived:
					// When RefUserId is set, the report is about an ally's transfer, and the
					// wording depends on whether the ally sent or received it. If RefUserId
					// matches neither party, reportText stays empty.
					if (message.Header.RefUserId != null)
					{
						if (message.Body.UserIdFrom == message.Header.RefUserId)
						{
							reportText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo3", GetAllyName(message), GetSectorPrefix(message), GetUserName(message));
						}
						else if (message.Body.UserIdTo == message.Header.RefUserId)
						{
							reportText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo4", GetUserName(message), GetAllyName(message));
						}
					}
					else if (message.Body.UserIdFrom == AppModel.UserId)
					{
						reportText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo1", GetSectorPrefix(message), GetUserName(message));
					}
					else if (message.Body.UserIdTo == AppModel.UserId)
					{
						reportText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo2", GetUserName(message));
					}

					break;

                case MessageTypeId.TroopsSentBack:
			        // GetUserName picks the counterpart party, or the receiver when the troops
			        // came back from a location (negative sender id).
			        reportText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo5", GetUserName(message));
			        break;

                case MessageTypeId.BattleResult:
					reportText = GetBattleMessage(message);
			        break;

				case MessageTypeId.AllianceInvited:
			        reportText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo18", GetUserName(message), GetAllianceName(message));
			        break;

				case MessageTypeId.AllianceRequestAccepted:
			        reportText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo19", GetUserName(message), GetAllianceName(message));
			        break;

				case MessageTypeId.AllianceMemberAdded:
			        // Unlike the other cases, this one localizes the bare template and fills its
			        // first placeholder with string.Format, rather than passing the name to
			        // Localize.
			        reportText = string.Format(Localizer.Instance.Localize("tools-adviserReports-MessageInfo25"), GetUserName(message));
			        break;

				case MessageTypeId.AllianceRequestDeclined:
			        reportText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo20", GetUserName(message), GetAllianceName(message));
			        break;

				case MessageTypeId.AllianceAchievementCompleted:
			        reportText = Localizer.Instance.Localize("tools-adviserReports-AllianceAchievementCompleted", GetAllianceAchievementName(message),
				        GetAllianceAchievementLevel(message));
			        break;

				case MessageTypeId.AllianceRemoved:
			        reportText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo21", GetUserName(message), GetAllianceName(message));
			        break;

				case MessageTypeId.AllianceMemberDeleted:
			        reportText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo26", GetUserName(message));
			        break;

				case MessageTypeId.AllianceRankChanged:
			        reportText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo22", GetUserName(message), GetAllianceName(message), GetAllianceRank(message));
			        break;

				case MessageTypeId.AllianceMemberRankChanged:
			        reportText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo27", GetUserName(message), GetAllianceRank(message));
			        break;

				case MessageTypeId.TeleportationFailed:
			        // Map positions are turned into display text by
			        // LocationsHelper.GetMapPosString.
			        reportText = Localizer.Instance.Localize("tools-adviserReports-teleportationFailed", LocationsHelper.GetMapPosString(message.Body.ToMapPos));
			        break;

				case MessageTypeId.TeleportationSucceeded:
			        reportText = Localizer.Instance.Localize("tools-adviserReports-teleportationSucceeded",
				        LocationsHelper.GetMapPosString(message.Body.ToMapPos), LocationsHelper.GetMapPosString(message.Body.FromMapPos));
			        break;

				case MessageTypeId.AllianceCityUnitsMoveBack:
			        reportText = Localizer.Instance.Localize("tools-adviserReports-messageInfo-allianceCityUnitsMoveBack");
			        break;

				case MessageTypeId.AllianceCityDeleted:
			        reportText = Localizer.Instance.Localize("tools-adviserReports-messageInfo-allianceCityDeleted");
			        break;

				case MessageTypeId.TeleportationTargetHasMoved:
			        reportText = Localizer.Instance.Localize("tools-adviserReports-teleportationTargetHasMoved", LocationsHelper.GetMapPosString(message.Body.ToMapPos));
			        break;

				case MessageTypeId.TeleportationTargetIsInactive:
			        reportText = Localizer.Instance.Localize("tools-adviserReports-teleportationTargetIsInactive");
			        break;

				case MessageTypeId.ResourcesArrived:
			        // Only a delivery to the current user with both ends known gets the detailed
			        // wording; anything else uses MessageInfo8 with the counterpart's name.
			        if (message.Body.UserIdTo != null && message.Body.UserIdFrom != null && message.Body.UserIdTo == AppModel.UserId)
			        {
				        // A negative sender is a location. For example, UserIdFrom -42 reads
				        // LocationNotes[42]; a missing note or one without MineInfo selects
				        // MessageInfo23, and a mine selects MessageInfo6.
				        if (message.Body.UserIdFrom < 0)
				        {
					        var userLocation = AppModel.LocationNotes[-message.Body.UserIdFrom.Value];
					        reportText = Localizer.Instance.Localize(userLocation == null || userLocation.MineInfo == null ? "tools-adviserReports-MessageInfo23" : "tools-adviserReports-MessageInfo6");
				        }
				        else
				        {
					        reportText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo7", GetUserName(message));
				        }
			        }
			        else
			        {
				        reportText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo8", GetUserName(message));
			        }
			        break;
			}

			// Placeholders that resolve to an empty string, such as GetSectorPrefix, can leave two
			// spaces side by side. Each pass halves runs of spaces, e.g. "a   b" becomes "a  b"
			// and then "a b". The test is > 0, so a double space found only at index 0 does not
			// start the loop; once the loop runs, Replace acts on the whole string.
			while ((reportText.IndexOf("  ") > 0))
			{
				reportText = reportText.Replace("  ", " ");
			}

			return reportText;
		}

		/// <summary>
		/// True only for a robbery order against a user-type sector with a positive owner id, so an
		/// id of 0 does not count here, unlike IsUserSector.
		/// </summary>
		public static bool IsRobbery(BattleResult br)
		{
			if (br == null)
			{
				return false;
			}

			return br.SectorTypeId == MapObjectTypeId.User
				 && br.SectorUserId > 0 
				 && br.AttackerTroopsOrder == TroopsOrderId.Robbery;
		}

		public static bool IsIntelligence(BattleResult br)
		{
			if (br == null)
			{
				return false;
			}

			// Equivalent to: an intelligence result is present, or the attacker's order was
			// Intelligence.
			return br.IntelligenceResult != null || (br.IntelligenceResult == null && br.AttackerTroopsOrder == TroopsOrderId.Intelligence);
		}

		public static bool IsUserSector(BattleResult br)
		{
			if (br == null)
			{
				return false;
			}

			// A user-type sector with a negative id is a location, not a player, so it is excluded
			// here.
			return br.SectorTypeId == MapObjectTypeId.User && br.SectorUserId >= 0;
		}

		/// <summary>
		/// True when the sector resolves to a location note marked as a mine; GetLocationNote
		/// returns null for player sectors and for missing notes.
		/// </summary>
		public static bool IsMineLocation(BattleResult br)
		{
			var note = GetLocationNote(br);

			return note != null && note.IsMine;
		}

		public static bool IsDynamicMineLocation(BattleResult br)
		{
			var note = GetLocationNote(br);

			return note != null && note.IsDynamicMine;
		}

		public static bool IsRaidLocation(BattleResult br)
		{
			if (br == null)
			{
				return false;
			}

			return br.SectorTypeId == MapObjectTypeId.RaidLocation;
		}

		/// <summary>
		/// Uses the same rule as GetLocationNote: a user-type sector with a negative id, looked up
		/// by its negated value. For example, SectorUserId -7 reads LocationNotes[7].
		/// </summary>
		public static bool IsTowerLocation(BattleResult br)
		{
			if (br == null)
			{
				return false;
			}

			if (br.SectorTypeId != MapObjectTypeId.User || br.SectorUserId >= 0)
			{
				return false;
			}

			var note = AppModel.LocationNotes[-br.SectorUserId];
			return note != null && note.IsTower;
		}

		public static bool IsClanCity(BattleResult br)
		{
			return br != null && br.AllianceCityInfo != null;
		}

		/// <summary>
		/// Answers whether the battle counts as a win for the referenced user, or for the current
		/// user when the header names none. It throws when the message or its battle result is
		/// missing.
		/// </summary>
		public static bool GetWonState(Message message)
		{
			if (message == null)
			{
				throw new NullReferenceException("Message is null");
			}

			var br = message.Body.BattleResult;

			if (br == null)
			{
				throw new NullReferenceException("BattleResul must be not null");
			}

			// Supporters may be null, in which case the perspective user counts as a supporter of
			// nobody.
			var userId = message.Header.RefUserId ?? AppModel.UserId;
			var attacker = userId == br.AttackerUserId;
			var supporter = (br.Supporters != null) && br.Supporters.Any(s => s.UserId == userId);

			// Выиграл, если это нападение, бой закончился победой и юзер - нападающий или поддержка
			// Выиграл, если это нападение, бой проиграл и юзер не нападающий и не поддержка
			var result = (attacker || supporter) && br.AttackerWon || (!attacker && !supporter && !br.AttackerWon);

			return result;
		}

		/// <summary>
		/// Carries the note that stands for one party of a report. The methods in this class set at
		/// most one of the three fields.
		/// </summary>
		public struct Notes
		{
			public UserNote UserNote;
			public RaidLocation RaidLocation;
			public LocationNote LocationNote;

			public bool IsMorgana
			{
				get
				{
					// True when no note was found, whether because none applied or because a
					// lookup returned null.
					return (UserNote == null && RaidLocation == null && LocationNote == null);
				}
			}
		}

		/// <summary>
		/// Result of GetMilitaryDetails. LeftValue holds the user's side (empty for reinforcements)
		/// and RightValue the opponent's losses or the reinforcement gain.
		/// </summary>
		public class MilitaryDetails
		{
			public MilitaryReportItemContext.States State;
			public string LeftValue;
			public string RightValue;
		}

		/// <summary>
		/// Chooses the note for the other party of a message. Non-battle messages resolve a
		/// counterpart id from the from/to fields. Battle messages resolve a referenced user, a
		/// raid camp, an alliance city, or a sector owner or attacker. The result can be an empty
		/// Notes when nothing matches.
		/// </summary>
		public static Notes GetNotes(Message message)
		{
			if (message == null)
			{
				throw new NullReferenceException("Message is null");
			}

			var item = new Notes();

			if (message.Body.TypeId != MessageTypeId.BattleResult)
			{
				long? userId = null;
				// With a referenced user, that user is chosen if they are the sender or the
				// receiver. If they are neither, userId stays null until the UserIdTo fallback
				// below.
				if (message.Header.RefUserId != null)
				{
					if (message.Body.UserIdFrom == message.Header.RefUserId)
					{
						userId = message.Body.UserIdFrom;
					}
					else if (message.Body.UserIdTo == message.Header.RefUserId)
					{
						userId = message.Body.UserIdTo;
					}
				}
				else
				{
					// Troops returned from a location (negative sender) are shown against the
					// receiver, matching GetUserName's choice for the same case.
					if (message.Body.TypeId == MessageTypeId.TroopsSentBack && (message.Body.UserIdFrom != null && message.Body.UserIdFrom < 0))
					{
						userId = message.Body.UserIdTo;
					}
					else if (message.Body.UserIdFrom == AppModel.UserId)
					{
						userId = message.Body.UserIdTo;
					}
					else if (message.Body.UserIdTo == AppModel.UserId || message.Body.TypeId == MessageTypeId.DynamicMineTargetMineCantBeAttacked)
					{
						userId = message.Body.UserIdFrom;
					}

					// ChangedUserId is used only when the from/to rules above found nobody.
					if (!userId.HasValue && message.Body.ChangedUserId != null)
					{
						userId = message.Body.ChangedUserId;
					}
				}

				// Last fallback is the receiver; if that is also null, the empty Notes is
				// returned.
				userId = userId ?? message.Body.UserIdTo;

				if (userId == null)
				{
					return item;
				}

				// Negative ids are locations looked up by negated value, e.g. -17 reads
				// LocationNotes[17]. Zero and positive ids read UserNotes.
				if (userId != null && userId < 0)
				{
					item.LocationNote = AppModel.LocationNotes[-userId.Value];
				}
				else
				{
					item.UserNote = AppModel.UserNotes[userId.Value];
				}

				return item;
			}

			// For a battle seen through a referenced user, that user's note is shown regardless of
			// the battle roles.
			if (message.Header.RefUserId != null)
			{
				item.UserNote = AppModel.UserNotes[message.Header.RefUserId.Value];
				return item;
			}

			var br = message.Body.BattleResult;

			// The header carries no referenced user at this point, so the perspective is the
			// current user.
			var isHeaderAttacker = message.Header.RefUserId ?? AppModel.UserId;
			var attacker = (isHeaderAttacker == br.AttackerUserId);

			// The two flags split "current user attacked" by whether the defender owned the
			// sector. Together they are true exactly when the current user attacked.
			bool myDefense = attacker && br.SectorUserId == br.DefenderUserId,
				 myAttacks = attacker && br.SectorUserId != br.DefenderUserId;

		    if (br.SectorTypeId == MapObjectTypeId.RaidLocation && message.Header.RefUserId == null)
		    {
				// The raid camp is the other party: the defender's id when the current user
				// attacked, else the attacker's. The user context is disposed as soon as the
				// lookup ends.
				using (var user = AppModel.ReadUserOrUseCurrent())
				{
					item.RaidLocation = user.Raids.Locations.FirstOrDefault(location => location.Id == (attacker ? br.DefenderUserId : br.AttackerUserId));
				}
			}
			else if (br.AllianceCityInfo != null)
			{
				// The alliance city id is used as the location key directly, without the negation
				// applied to other location ids.
				item.LocationNote = AppModel.LocationNotes[br.AllianceCityInfo.CityId];
			}
			else
			{
				// An attacker sees the sector owner; anyone else sees the attacker.
				var userId = (myDefense || myAttacks) ? message.Body.BattleResult.SectorUserId : message.Body.BattleResult.AttackerUserId;

				if (userId < 0)
				{
					item.LocationNote = AppModel.LocationNotes[-userId];
				}
				else
				{
					item.UserNote = AppModel.UserNotes[userId];
				}
			}

			return item;
		}

		/// <summary>
		/// Chooses the note that represents the attacking side. The result may be empty when a
		/// location attacker is neither a mine nor a city, or when a raid camp is missing or
		/// defensive.
		/// </summary>
		public static Notes GetAttackerNotes(UserReadContext user, Message message)
		{
			if (message == null)
			{
				throw new NullReferenceException("Message is null");
			}

			var br = message.Body.BattleResult;

			if (br == null)
			{
				throw new NullReferenceException("BattleResul must be not null");
			}

			var notes = new Notes();

			// A negative attacker id is a location, used only when it is a mine or a city.
			if (br.AttackerUserId < 0)
			{
				var note = AppModel.LocationNotes[-br.AttackerUserId];

				if (note != null)
				{
					if (note.MineInfo != null || note.IsCity)
					{
						notes.LocationNote = note;
					}
				}
			}
			else if (br.SectorTypeId == MapObjectTypeId.RaidLocation)
			{
				// In a raid camp fight against a non-defensive camp, the current user is taken as
				// the attacker and their own note is shown.
				var location = user.Raids.Locations.FirstOrDefault(l => l.Id == br.SectorUserId);

				if (location != null && location.Type.KindId != RaidLocationKindId.Defensive)
				{
					notes.UserNote = AppModel.UserNotes[user.Id];
				}
			}
			else
			{
				notes.UserNote = AppModel.UserNotes[br.AttackerUserId];
			}

			return notes;
		}

		/// <summary>
		/// Chooses the note that represents the defending side, from the referenced user's view or,
		/// failing that, the current user's.
		/// </summary>
		public static Notes GetDefenderNotes(UserReadContext user, Message message)
		{
			if (message == null)
			{
				throw new NullReferenceException("Message is null");
			}

			var br = message.Body.BattleResult;

			if (br == null)
			{
				throw new NullReferenceException("BattleResul must be not null");
			}

			var notes = new Notes();
			var userId = (message.Header.RefUserId != null) ? message.Header.RefUserId.Value : AppModel.UserId;
			// True when the user leads an alliance, the order was an attack or intelligence, and
			// the defender is not the alliance's own city. A city without an id counts as "not the
			// defender".
			var isMyCityAttack = user.Alliance.HasAlliance && user.Alliance.IsAllianceLead
				&& message.Body.BattleResult != null
				&& (message.Body.BattleResult.AttackerTroopsOrder == TroopsOrderId.Attack || message.Body.BattleResult.AttackerTroopsOrder == TroopsOrderId.Intelligence)
				&& (user.Alliance.City == null || !user.Alliance.City.Id.HasValue || br.DefenderUserId != user.Alliance.City.Id.Value);

			// Outside raid camps, when the perspective user is none of sector owner, defender or
			// attacker and the isMyCityAttack rule does not apply, that user's own note is shown.
			if (br.SectorTypeId != MapObjectTypeId.RaidLocation && br.SectorUserId != userId && br.DefenderUserId != userId && br.AttackerUserId != userId && !isMyCityAttack)
			{
				notes.UserNote = AppModel.UserNotes[userId];
			}
			else if (br.DefenderUserId < 0)
			{
				// A location defender is used only when it is a mine or a city; this is the only
				// branch that returns early.
				var note = AppModel.LocationNotes[-br.DefenderUserId];

				if (note != null)
				{
					if (note.MineInfo != null || note.IsCity)
					{
						notes.LocationNote = note;
						return notes;
					}
				}

				// Otherwise a location defender held by an alliance is represented by that
				// alliance owner's user note, when the alliance note exists.
				if (br.DefenderAllianceId != null)
				{
					var allianceNote = AppModel.AllianceNotes[br.DefenderAllianceId.Value];

					if (allianceNote != null)
					{
						notes.UserNote = AppModel.UserNotes[allianceNote.OwnerUserId];
					}
				}
			}
			else if (br.SectorTypeId == MapObjectTypeId.RaidLocation)
			{
				var location = user.Raids.Locations.FirstOrDefault(l => l.Id == br.SectorUserId);

				// Only a defensive raid camp puts the current user on the defending side; other
				// camps leave the Notes empty.
				if (location != null && location.Type.KindId == RaidLocationKindId.Defensive)
				{
					notes.UserNote = AppModel.UserNotes[user.Id];
				}
			}
			else
			{
				notes.UserNote = AppModel.UserNotes[br.DefenderUserId];
			}

			return notes;
		}

		#endregion


		#region Private methods

		/// <summary>
		/// Returns the location note for a user-type sector with a negative id, or null for a null
		/// result, a non-user sector type, a non-negative id or a missing note.
		/// </summary>
		private static LocationNote GetLocationNote(BattleResult br)
		{
			if (br == null)
			{
				return null;
			}

			if (br.SectorTypeId != MapObjectTypeId.User || br.SectorUserId >= 0)
			{
				return null;
			}

			return AppModel.LocationNotes[-br.SectorUserId];
		}

		/// <summary>
		/// Formats a loss as " -N " with surrounding spaces, or " 0 " when the rounded power is not
		/// positive. For example, a power of 250 gives " -250 ".
		/// </summary>
		private static string GetLossesTroopsStringValue(Troops troops, bool isAttackerTroops = false, UserReadContext user = null, bool isSpy = false)
		{
			var power = GetTroopsPower(troops, isAttackerTroops, user, isSpy);
			return string.Format(power > 0 ? " -{0} " : " 0 ", power);
		}

		/// <summary>
		/// Sums per-type power times unit count, then rounds. Null troops count as 0. Spy mode
		/// reads the Defense entry at index 3 of the level-1 battle parameters. With a user, their
		/// own attack or average defender power per type is used. Without one, the level-1 static
		/// Attack or average defence is used.
		/// </summary>
		private static double GetTroopsPower(Troops troops, bool isAttackerTroops = false, UserReadContext user = null, bool isSpy = false)
		{
			if (troops == null)
			{
				return 0;
			}

			if (isSpy)
			{
				return troops.CountByType.Keys.Sum(id => StaticData.GetObjectType(id).TroopsInfo.GetLevelInfo(1).BattleParameters.Defense[3].Defense * troops.CountByType[id]);
			}

			// For example, 10 units at 12.5 plus 3 units at 4 give 125 + 12 = 137. Math.Round on a
			// double rounds midpoints to even by default, so a total of 136.5 becomes 136.
			var result = user != null
				? troops.CountByType.Keys.Sum(id => (isAttackerTroops 
					? user.Troops.GetAttackPower(user, StaticData.GetObjectType(id)) : user.Troops.GetAverageDefenderPower(StaticData.GetObjectType(id))) * troops.CountByType[id])
				: troops.CountByType.Keys.Sum(id => (isAttackerTroops
					? StaticData.GetObjectType(id).TroopsInfo.GetLevelInfo(1).BattleParameters.Attack : StaticData.GetObjectType(id).TroopsInfo.GetLevelInfo(1).BattleParameters.GetAverageDefence()) * troops.CountByType[id]);

			return (Math.Round(result));
		}

		/// <summary>
		/// Picks the battle wording from the perspective user's role. Raid camps are handled first.
		/// The role flags are then tested in a fixed order, and the first true flag decides the
		/// template family.
		/// </summary>
		private static string GetBattleMessage(Message message)
		{
			if (message == null)
			{
				throw new NullReferenceException("Message is null");
			}

			var br = message.Body.BattleResult;

			if (br == null)
			{
				throw new NullReferenceException("BattleResul must be not null");
			}

			var attackerUserId = br.AttackerUserId;
			var defenderUserId = br.DefenderUserId;
			var sectorUserId = br.SectorUserId;
			var headerUserId = message.Header.RefUserId;
            
			var attackerWon = br.AttackerWon;
			var order = br.AttackerTroopsOrder;
			var isCityAttack = br.AllianceCityInfo != null;
			var isCampAttack = br.SectorTypeId == MapObjectTypeId.RaidLocation;

			// A referenced user in the header marks the report as seen on that user's behalf. This
			// value is passed on as the isAlly switch to the template methods.
			var isMessageReceived = headerUserId != null;
			var userId = headerUserId ?? AppModel.UserId;

			bool
				isMyUser = userId == attackerUserId,
				isMyDefUser = userId == defenderUserId,
				isMySector = userId == sectorUserId;

			// The attack flags differ only in whether the defender owned the sector: equal means a
			// direct attack, different means an attack on an occupant.
			var isMyAttack = isMyUser && defenderUserId == sectorUserId;
			var isMyOccupantAttack = isMyUser && !(defenderUserId == sectorUserId);
			// A defender who also owns the sector defended their own ground; a defender elsewhere
			// defended someone else's sector.
			var isMyDefensiveSector = isMyDefUser && isMySector;
			var isMyDefensive = isMyDefUser && !isMySector;
			var isMyCityAttack = isCityAttack && isMyUser;
		    var isMyCityDefensive = isCityAttack && !isMyUser;

			// In a raid camp battle read by the current user, a defensive camp gets reinforcement
			// wording and any other camp gets plain attacker wording. A camp missing from the
			// user's raids throws.
			if (isCampAttack && !isMessageReceived)
            {
                using (var user = AppModel.ReadUserOrUseCurrent())
                {
                    var raidLocation = user.Raids[isMyUser ? defenderUserId : attackerUserId];
                    if (raidLocation != null)
                    {
                        return (raidLocation.Type.KindId == RaidLocationKindId.Defensive)
                            ? GetReinforcementMessage(attackerWon, order, message)
                            : GetAttakerMessage(attackerWon, false, order, message);
                    }
                }

				throw new InvalidOperationException("Report message must be not empty");
            }
			if (isMyAttack)
			{
				return GetAttakerMessage(attackerWon, isMessageReceived, order, message);
			}
			if (isMyOccupantAttack)
			{
				return GetAttakerOcupantMessage(attackerWon, isMessageReceived, order, message);
			}
			if (isMyDefensiveSector)
			{
				return GetDefenderSectorMessage(attackerWon, isMessageReceived, order, message);
			}
			if (isMyDefensive)
			{
				return GetDefenderMessage(attackerWon, isMessageReceived, order, message);
			}
			if (isMySector)
			{
				return GetSectorUserMessage(attackerWon, isMessageReceived, order, message);
			}
			if (isMyCityAttack)
			{
				return GetAttackerAllianceCityMessage(attackerWon, order, message);
			}
			if (isMyCityDefensive)
			{
				return GetDeffenderAllianceCityMessage(attackerWon, order, message);
			}

			// When no role flag matched, the perspective user took part only as a supporter.
			// GetReinforcementMessage throws for Attack and Reinforcement orders.
			return GetReinforcementMessage(attackerWon, order, message);
		}


		#region GetName

		/// <summary>
		/// Resolves a display name for a party id, with raid camp battles handled first. Any case
		/// that finds no name there falls through to the general lookup. "[empty]" is returned when
		/// nothing resolves.
		/// </summary>
		private static string GetName(Message message, long id)
		{
			var battleResult = message.Body.BattleResult;

			if (battleResult != null && battleResult.SectorTypeId == MapObjectTypeId.RaidLocation)
			{
				// In a camp battle, the current user's own id gets their sector name only when
				// they are not the battle's RefUserId and not the defender; any other id is looked
				// up as a raid camp.
				if ((AppModel.UserId == id && AppModel.UserId != battleResult.RefUserId && battleResult.DefenderUserId != id))
				{
					var note = AppModel.UserNotes[id];
					if (note != null)
					{
						return note.SectorName;
					}
				}
				else
				{
					RaidLocation location;

					using (var user = AppModel.ReadUserOrUseCurrent())
					{
						location = user.Raids.Locations.FirstOrDefault(loc => loc.Id == id);
					}

					if (location != null && location.Type != null)
					{
						// Camp names come from a localized template that combines the camp type's
						// name and its level.
						return Localizer.Instance.Localize("common-raidLocationNameLevel", location.Type.Name, location.Level);
					}
				}
			}


			if (id < 0)
			{
				var note = AppModel.LocationNotes[-id];
				if (note != null)
				{
					if (!note.IsDynamicMine)
					{
						return note.Name;
					}
					
					// A dynamic mine is named after its mine type taken from MineInfo, not from
					// the note's own Name.
					var mineType = StaticData.Current.MineData.GetMineType(note.MineInfo.TypeId);
					if (mineType != null)
					{
						return mineType.TypeName;
					}
				}
			}
			else
			{
				var note = AppModel.UserNotes[id];
				if (note != null)
				{
					return note.SectorName;
				}
			}
			return "[empty]";
		}

		private static string GetTechName(Message message)
		{
			// TechnologyId wins over DrawingPart; when both are missing, a placeholder is
			// returned.
			return message.Body.TechnologyId != null
				? StaticData.GetObjectType(message.Body.TechnologyId.Value).Name
				: (message.Body.DrawingPart != null
				? StaticData.GetTechnologyForDrawing(message.Body.DrawingPart.TypeId).Name : "[technology]");
		}

		private static string GetTechPartName(Message message)
		{
			// The part index is shown one-based, so Part 0 displays as "1".
			return message.Body.DrawingPart != null
				? Localizer.Instance.Localize("tools-adviserReports-drawingPart_part", message.Body.DrawingPart.Part + 1) : "[technologyPart]";
		}

		private static string GetUserName(Message message)
		{
			var id = message.Body.ChangedUserId;
			// && binds tighter than ||, so the counterpart rules run when ChangedUserId is null or
			// the type is not one of the three member-change types. Only those three types name
			// the changed member.
			if (id == null || message.Body.TypeId != MessageTypeId.AllianceMemberRankChanged
					&& message.Body.TypeId != MessageTypeId.AllianceMemberAdded
					&& message.Body.TypeId != MessageTypeId.AllianceMemberDeleted)
			{
				// A sender of troops that came back from a location is a location id, so the
				// receiver is named instead.
				if ((message.Body.TypeId == MessageTypeId.TroopsSentBack && (message.Body.UserIdFrom != null && message.Body.UserIdFrom < 0)))
				{
					id = message.Body.UserIdTo;
				}
				else if (message.Body.UserIdFrom == AppModel.UserId)
				{
					id = message.Body.UserIdTo;
				}
				else
				{
					id = message.Body.UserIdFrom;
				}
			}
			
			if (id == null)
			{
				// Throws when no party id can be found, rather than returning a placeholder.
				throw new InvalidOperationException("Unknown user id");
			}
			var note = AppModel.UserNotes[id.Value];
			return note != null ? note.SectorName : "[friend]";
		}

		private static string GetAllianceName(Message message)
		{
			if (message.Body.AllianceId != null)
			{
				var note = AppModel.AllianceNotes[message.Body.AllianceId.Value];
				if (note != null)
				{
					return note.Name;
				}
			}
			return "[alliance]";
		}

		private static string GetAllianceRank(Message message)
		{
			// A missing or non-positive rank gives a placeholder instead of a localized rank name.
			if (message.Body.AllianceRankId != null && message.Body.AllianceRankId > 0)
			{
				return Localizer.Instance.Localize(GetRankNameKey(message.Body.AllianceRankId.Value));
			}
			return "[alliance_rank]";
		}

		/// <summary>
		/// Maps a rank to its localization key; a rank without a case gives an empty string.
		/// </summary>
		private static string GetRankNameKey(AllianceMemberRankId rank)
		{
			switch (rank)
			{
				case AllianceMemberRankId.Leader:
					return "tools-allianceMemberRankManager-leader";
				case AllianceMemberRankId.Deputy:
					return "tools-allianceMemberRankManager-deputy";
				case AllianceMemberRankId.Procurator:
					return "tools-allianceMemberRankManager-procurator";
				case AllianceMemberRankId.Elite:
					return "tools-allianceMemberRankManager-elite";
				case AllianceMemberRankId.Diplomat:
					return "tools-allianceMemberRankManager-diplomat";
				case AllianceMemberRankId.Intelligence:
					return "tools-allianceMemberRankManager-intelligence";
				case AllianceMemberRankId.Attacker:
					return "tools-allianceMemberRankManager-attacker";
				case AllianceMemberRankId.Defender:
					return "tools-allianceMemberRankManager-defender";
				case AllianceMemberRankId.Staff:
					return "tools-allianceMemberRankManager-staff";
				case AllianceMemberRankId.Recruit:
					return "tools-allianceMemberRankManager-recruit";
				case AllianceMemberRankId.Trainee:
					return "tools-allianceMemberRankManager-trainee";
			}
			return string.Empty;
		}

		/// <summary>
		/// The ally is the referenced user from the header; "[ally]" is returned when there is none
		/// or their note is missing.
		/// </summary>
		private static string GetAllyName(Message message)
		{
			if (message.Header.RefUserId != null)
			{
				var note = (AppModel.UserNotes[message.Header.RefUserId.Value]);
				if (note != null)
				{
					return note.SectorName;
				}
			}
			return "[ally]";
		}

		private static string GetSectorPrefix(Message message)
		{
			var br = message.Body.BattleResult;
			if (br != null)
			{
				// Only a player-owned sector (positive id) gets a prefix. The user_sector template
				// is filled with an empty name and trimmed, so only its fixed words remain. Every
				// other case gives an empty string, and GetReportText collapses the leftover
				// spaces.
				return (br.SectorTypeId == MapObjectTypeId.User && br.SectorUserId > 0)
						   ? Localizer.Instance.Localize("tools-adviserReports-user_sector", string.Empty).Trim()
						   : string.Empty;
			}
			return string.Empty;
		}

		private static string GetAttackerName(Message message)
		{
			var br = message.Body.BattleResult;
			// A location attacker, or a camp battle attacker other than the current user, is shown
			// with the common-morgana text instead of a player name.
			if (br.AttackerUserId < 0 
				|| (br.SectorTypeId == MapObjectTypeId.RaidLocation && br.AttackerUserId != AppModel.UserId))
			{
				return Localizer.Instance.Localize("common-morgana");
			}
			var note = (AppModel.UserNotes[br.AttackerUserId]);
			return note != null ? note.SectorName : "[attacker]";
		}

		private static string GetDefenderName(Message message)
		{
			var br = message.Body.BattleResult;
			// A location defender, or the current user defending a camp battle when they are not
			// its RefUserId, is shown with the common-morgana text.
			if (br.DefenderUserId < 0 
				|| (br.SectorTypeId == MapObjectTypeId.RaidLocation && AppModel.UserId == br.DefenderUserId && AppModel.UserId != br.RefUserId))
			{
				return Localizer.Instance.Localize("common-morgana");
			}
			var note = (AppModel.UserNotes[br.DefenderUserId]);
			return note != null ? note.SectorName : "[defender]";
		}

		private static string GetSectorOwnerName(Message message)
		{
			return GetName(message, message.Body.BattleResult.SectorUserId);
		}

		private static string GetSectorOccupier(Message message)
		{
			// The occupier is the defender when they are not the sector owner; otherwise there is
			// no occupier and a placeholder is returned.
			if (message.Body.BattleResult.DefenderUserId != message.Body.BattleResult.SectorUserId)
			{
				var note = (AppModel.UserNotes[message.Body.BattleResult.DefenderUserId]);
				if (note != null)
				{
					return note.SectorName;
				}
			}
			return "[sectorOccupier]";
		}

		private static string GetSectorOwnerOrSectorName(Message message)
		{
			var br = message.Body.BattleResult;

			// When a non-negative sector owner is one of the fighters, their name is wrapped in
			// the user_sector template, or a placeholder is returned when the note is missing.
			if (br.SectorUserId == br.AttackerUserId || br.SectorUserId == br.DefenderUserId)
			{
				if (br.SectorUserId >= 0)
				{
					var note = AppModel.UserNotes[message.Body.BattleResult.SectorUserId];
					if (note != null)
					{
						return Localizer.Instance.Localize("tools-adviserReports-user_sector", note.SectorName);
					}

					return "[sectorOwnerOrSectorName]";
				}
			}

			// && binds tighter than ||: a camp sector held by the defender, or any location
			// sector, is named bare. Every other sector is wrapped in the user_sector template.
			if (br.SectorTypeId == MapObjectTypeId.RaidLocation && br.SectorUserId == br.DefenderUserId || br.SectorUserId < 0)
			{
				return GetName(message, br.SectorUserId);
			}

			return Localizer.Instance.Localize("tools-adviserReports-user_sector", GetName(message, br.SectorUserId));
		}

		#endregion

		private static string GetAllianceAchievementName(Message message)
		{
			if (message.Body.AllianceAchievementTypeId != null)
			{
				var note = StaticData.Current.AllianceData.GetAchievementType(message.Body.AllianceAchievementTypeId.Value);

				if (note != null)
				{
					return note.TextName;
				}
			}
			return "[allianceAchievement]";
		}

		private static string GetAllianceAchievementLevel(Message message)
		{
			// Passed unformatted into the achievement template as its level argument.
			return message.Body.AllianceAchievementLevel.ToString();
		}

		/// <summary>
		/// Метод возвращает заголовок.
		/// </summary>
		/// <param name="resultType">Тип результата битвы.</param>
		/// <returns>Заголовок.</returns>
		public static string GetBattleResultTypeTitle(MilitaryReportItemContext.Result resultType)
		{
			// Any result other than Positive gets the defeat title.
			string localizationKeyString = (resultType == MilitaryReportItemContext.Result.Positive) ? "forms-battleResultForm-victoryTitle" : "forms-battleResultForm-defeatTitle";

			return Localizer.Instance.Localize(localizationKeyString);
		}

		#region Localization

		/// <summary>
		/// Only Intelligence and Attack orders have alliance city attacker wording; any other order
		/// leaves the key null and throws.
		/// </summary>
		private static string GetAttackerAllianceCityMessage(bool attackerWon, TroopsOrderId order, Message message)
		{
			string localizationKeyString = null;

			switch (order)
			{
				case TroopsOrderId.Intelligence:
					localizationKeyString = (attackerWon) ? "tools-adviserReports-attackerWonIntelligence" : "tools-adviserReports-attackerLostIntelligence";
					break;
				case TroopsOrderId.Attack:
					localizationKeyString = (attackerWon) ? "tools-adviserReports-attackerWonAttack" : "tools-adviserReports-attackerLostAttack";
					break;
			}

			if (string.IsNullOrEmpty(localizationKeyString))
			{
				throw new NullReferenceException("Empty localization key string");
			}

			// Filled with the sector prefix and the sector owner's name.
			return Localizer.Instance.Localize(localizationKeyString, GetSectorPrefix(message), GetSectorOwnerName(message));
		}

		/// <summary>
		/// Same two orders as the attacker variant, but filled with the attacker's name and the
		/// sector owner's name.
		/// </summary>
		private static string GetDeffenderAllianceCityMessage(bool attackerWon, TroopsOrderId order, Message message)
		{
			string localizationKeyString = null;

			switch (order)
			{
				case TroopsOrderId.Intelligence:
					localizationKeyString = (attackerWon) ? "tools-adviserReports-allianceCity-attackerWonIntelligence" : "tools-adviserReports-allianceCity-attackerLostIntelligence";
					break;
				case TroopsOrderId.Attack:
					localizationKeyString = (attackerWon) ? "tools-adviserReports-allianceCity-attackerWonAttack" : "tools-adviserReports-allianceCity-attackerLostAttack";
					break;
			}

			if (string.IsNullOrEmpty(localizationKeyString))
			{
				throw new NullReferenceException("Empty localization key string");
			}

			return Localizer.Instance.Localize(localizationKeyString, GetAttackerName(message), GetSectorOwnerName(message));
		}

		/// <summary>
		/// Reached when the perspective user attacked a sector held by its owner. Occupation,
		/// robbery and intelligence have ally variants that take the attacker's name as an extra
		/// first argument. Attack uses one key either way, but its arguments still follow isAlly.
		/// Reinforcement orders throw.
		/// </summary>
		private static string GetAttakerMessage(bool attackerWon, bool isAlly, TroopsOrderId order, Message message)
		{
			string localizationKeyString = null;

			switch (order)
			{
				case TroopsOrderId.Occupation:
					if (isAlly)
					{
						localizationKeyString = (attackerWon) ? "tools-adviserReports-allyAttackerWonOccupation" : "tools-adviserReports-allyAttackerLostOccupation";
					}
					else
					{
						localizationKeyString = (attackerWon) ? "tools-adviserReports-attackerWonOccupation" : "tools-adviserReports-attackerLostOccupation";
					}
					break;
				case TroopsOrderId.Robbery:
					if (isAlly)
					{
						localizationKeyString = (attackerWon) ? "tools-adviserReports-allyAttackerWonRobbery" : "tools-adviserReports-allyAttackerLostRobbery";
					}
					else
					{
						localizationKeyString = (attackerWon) ? "tools-adviserReports-attackerWonRobbery" : "tools-adviserReports-attackerLostRobbery";
					}
					break;
				case TroopsOrderId.Intelligence:
					if (isAlly)
					{
						localizationKeyString = (attackerWon) ? "tools-adviserReports-allyAttackerWonIntelligence" : "tools-adviserReports-allyAttackerLostIntelligence";
					}
					else
					{
						localizationKeyString = (attackerWon) ? "tools-adviserReports-attackerWonIntelligence" : "tools-adviserReports-attackerLostIntelligence";
					}
					break;
				case TroopsOrderId.Attack:
					localizationKeyString = (attackerWon) ? "tools-adviserReports-attackerWonAttack" : "tools-adviserReports-attackerLostAttack";
					break;
			}

			if (string.IsNullOrEmpty(localizationKeyString))
			{
				throw new NullReferenceException("Empty localization key string");
			}

			return isAlly
				? Localizer.Instance.Localize(localizationKeyString, GetAttackerName(message), GetSectorPrefix(message), GetSectorOwnerName(message))
				: Localizer.Instance.Localize(localizationKeyString, GetSectorPrefix(message), GetSectorOwnerName(message));
		}

		/// <summary>
		/// Reached when the perspective user attacked a sector whose defender is not its owner, so
		/// every template also names the occupier. Ally variants name the attacker and use
		/// GetSectorOwnerOrSectorName. Attack has no ally variant.
		/// </summary>
		private static string GetAttakerOcupantMessage(bool attackerWon, bool isAlly, TroopsOrderId order, Message message)
		{
			switch (order)
			{
				case TroopsOrderId.Reinforcement:
					return isAlly ? Localizer.Instance.Localize(
						attackerWon ? "tools-adviserReports-allyAttackerOccupiedWonReinforcement" : "tools-adviserReports-allyAttackerOccupiedLostReinforcement",
						GetAttackerName(message), GetSectorOwnerOrSectorName(message), GetSectorOccupier(message))
						: attackerWon
							? Localizer.Instance.Localize("tools-adviserReports-attackerOccupiedWonReinforcement",
								GetSectorPrefix(message), GetSectorOwnerName(message), GetSectorOccupier(message))
							: Localizer.Instance.Localize("tools-adviserReports-attackerOccupiedLostReinforcement",
								GetSectorOwnerName(message), GetSectorOccupier(message));
				case TroopsOrderId.Occupation:
					return isAlly ? Localizer.Instance.Localize(
						attackerWon ? "tools-adviserReports-allyAttackerOccupiedWonOccupation" : "tools-adviserReports-allyAttackerOccupiedLostOccupation",
						GetAttackerName(message), GetSectorOwnerOrSectorName(message), GetSectorOccupier(message))
						: Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-attackerOccupiedWonOccupation" : "tools-adviserReports-attackerOccupiedLostOccupation",
							GetSectorPrefix(message), GetSectorOwnerName(message), GetSectorOccupier(message));
				case TroopsOrderId.Robbery:
					return isAlly ? Localizer.Instance.Localize(
						attackerWon ? "tools-adviserReports-allyAttackerOccupiedWonRobbery" : "tools-adviserReports-allyAttackerOccupiedLostRobbery",
						GetAttackerName(message), GetSectorOwnerOrSectorName(message), GetSectorOccupier(message))
						: Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-attackerOccupiedWonRobbery" : "tools-adviserReports-attackerOccupiedLostRobbery",
							GetSectorPrefix(message), GetSectorOwnerName(message), GetSectorOccupier(message));
				case TroopsOrderId.Attack:
					return Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-attackerOccupiedWonAttack" : "tools-adviserReports-attackerOccupiedLostAttack",
						GetSectorPrefix(message), GetSectorOwnerName(message), GetSectorOccupier(message));
				case TroopsOrderId.Intelligence:
					return isAlly ? Localizer.Instance.Localize(
						attackerWon ? "tools-adviserReports-allyAttackerOccupiedWonIntelligence" : "tools-adviserReports-allyAttackerOccupiedLostIntelligence",
						GetAttackerName(message), GetSectorOwnerOrSectorName(message), GetSectorOccupier(message))
						: Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-attackerOccupiedWonIntelligence" : "tools-adviserReports-attackerOccupiedLostIntelligence",
							GetSectorPrefix(message), GetSectorOwnerName(message), GetSectorOccupier(message));
				default:
					throw new InvalidOperationException("Unknown TroopsOrderId");
			}
		}

		/// <summary>
		/// Reached when the perspective user defended a sector they do not own. Ally variants add
		/// the defender's name as a third argument, while the plain variants name only the attacker
		/// and the sector.
		/// </summary>
		private static string GetDefenderMessage(bool attackerWon, bool isAlly, TroopsOrderId order, Message message)
		{
			switch (order)
			{
				case TroopsOrderId.Reinforcement:
					return isAlly
						   ? Localizer.Instance.Localize(
							   attackerWon ? "tools-adviserReports-allyDefenderWonReinforcement" : "tools-adviserReports-allyDefenderLostReinforcement",
							   GetAttackerName(message), GetSectorOwnerOrSectorName(message), GetDefenderName(message))
						   : Localizer.Instance.Localize(
							   attackerWon ? "tools-adviserReports-defenderWonReinforcement" : "tools-adviserReports-defenderLostReinforcement",
							   GetAttackerName(message), GetSectorOwnerOrSectorName(message));
				case TroopsOrderId.Occupation:
					return isAlly
						   ? Localizer.Instance.Localize(
							   attackerWon ? "tools-adviserReports-allyDefenderWonOccupation" : "tools-adviserReports-allyDefenderLostOccupation",
							   GetAttackerName(message), GetSectorOwnerOrSectorName(message), GetDefenderName(message))
						   : Localizer.Instance.Localize(
							   attackerWon ? "tools-adviserReports-defenderWonOccupation" : "tools-adviserReports-defenderLostOccupation",
							   GetAttackerName(message), GetSectorOwnerOrSectorName(message));
				case TroopsOrderId.Attack:
					return Localizer.Instance.Localize(
						attackerWon ? "tools-adviserReports-defenderWonAttack" : "tools-adviserReports-defenderLostAttack",
						GetAttackerName(message), GetSectorOwnerOrSectorName(message));
				case TroopsOrderId.Robbery:
					return isAlly
						   ? Localizer.Instance.Localize(
							   attackerWon ? "tools-adviserReports-allyDefenderWonRobbery" : "tools-adviserReports-allyDefenderLostRobbery",
							   GetAttackerName(message), GetSectorOwnerOrSectorName(message), GetDefenderName(message))
						   : Localizer.Instance.Localize(
							   attackerWon ? "tools-adviserReports-defenderWonRobbery" : "tools-adviserReports-defenderLostRobbery",
							   GetAttackerName(message), GetSectorOwnerOrSectorName(message));
				case TroopsOrderId.Intelligence:
					return isAlly
						   ? Localizer.Instance.Localize(
							   attackerWon ? "tools-adviserReports-allyDefenderWonIntelligence" : "tools-adviserReports-allyDefenderLostIntelligence",
							   GetAttackerName(message), GetSectorOwnerOrSectorName(message), GetDefenderName(message))
						   : Localizer.Instance.Localize(
							   attackerWon ? "tools-adviserReports-defenderWonIntelligence" : "tools-adviserReports-defenderLostIntelligence",
							   GetAttackerName(message), GetSectorOwnerOrSectorName(message));
				default:
					throw new InvalidOperationException("Unknown TroopsOrderId");
			}
		}

		/// <summary>
		/// Reached when the perspective user defended their own sector. Only occupation, robbery
		/// and intelligence have wording; other orders throw.
		/// </summary>
		private static string GetDefenderSectorMessage(bool attackerWon, bool isAlly, TroopsOrderId order, Message message)
		{
			switch (order)
			{
				case TroopsOrderId.Occupation:
					return isAlly
						   ? Localizer.Instance.Localize(
							   attackerWon ? "tools-adviserReports-allyDefenderSectorWonOccupation" : "tools-adviserReports-allyDefenderSectorLostOccupation",
							   GetAttackerName(message), GetDefenderName(message))
						   : Localizer.Instance.Localize(
							   attackerWon ? "tools-adviserReports-defenderSectorWonOccupation" : "tools-adviserReports-defenderSectorLostOccupation",
							   GetAttackerName(message));
				case TroopsOrderId.Robbery:
					return isAlly
						   ? Localizer.Instance.Localize(
							   attackerWon ? "tools-adviserReports-allyDefenderSectorWonRobbery" : "tools-adviserReports-allyDefenderSectorLostRobbery",
							   GetAttackerName(message), GetDefenderName(message))
						   : Localizer.Instance.Localize(
							   attackerWon ? "tools-adviserReports-defenderSectorWonRobbery" : "tools-adviserReports-defenderSectorLostRobbery",
							   GetAttackerName(message));
				case TroopsOrderId.Intelligence:
					return isAlly
						   ? Localizer.Instance.Localize(
							   attackerWon
								   ? "tools-adviserReports-allyDefenderSectorWonIntelligence"
								   : "tools-adviserReports-allyDefenderSectorLostIntelligence", GetAttackerName(message), GetDefenderName(message))
						   : Localizer.Instance.Localize(
							   attackerWon ? "tools-adviserReports-defenderSectorWonIntelligence" : "tools-adviserReports-defenderSectorLostIntelligence",
							   GetAttackerName(message));
				default:
					throw new InvalidOperationException("Unknown TroopsOrderId");
			}
		}

		/// <summary>
		/// Reached when the perspective user owns the sector but someone else defended it, so every
		/// variant names both the attacker and the defender.
		/// </summary>
		private static string GetSectorUserMessage(bool attackerWon, bool isAlly, TroopsOrderId order, Message message)
		{
			switch (order)
			{
				case TroopsOrderId.Reinforcement:
					return isAlly
						   ? Localizer.Instance.Localize(
							   attackerWon ? "tools-adviserReports-allySectorWonReinforcement" : "tools-adviserReports-allySectorLostReinforcement",
							   GetAttackerName(message), GetSectorOwnerName(message), GetDefenderName(message))
						   : Localizer.Instance.Localize(
							   attackerWon ? "tools-adviserReports-sectorWonReinforcement" : "tools-adviserReports-sectorLostReinforcement",
							   GetAttackerName(message), GetDefenderName(message));

				case TroopsOrderId.Occupation:
					return isAlly
						   ? Localizer.Instance.Localize(
							   attackerWon ? "tools-adviserReports-allySectorWonOccupation" : "tools-adviserReports-allySectorLostOccupation",
							   GetAttackerName(message), GetSectorOwnerName(message), GetDefenderName(message))
						   : Localizer.Instance.Localize(
							   attackerWon ? "tools-adviserReports-sectorWonOccupation" : "tools-adviserReports-sectorLostOccupation",
							   GetAttackerName(message), GetDefenderName(message));
				case TroopsOrderId.Robbery:
					return isAlly
						   ? Localizer.Instance.Localize(
							   attackerWon ? "tools-adviserReports-allySectorWonRobbery" : "tools-adviserReports-allySectorLostRobbery",
							   GetAttackerName(message), GetSectorOwnerName(message), GetDefenderName(message))
						   : Localizer.Instance.Localize(
							   attackerWon ? "tools-adviserReports-sectorWonRobbery" : "tools-adviserReports-sectorLostRobbery",
							   GetAttackerName(message), GetDefenderName(message));
				case TroopsOrderId.Intelligence:
					return isAlly
						   ? Localizer.Instance.Localize(
							   attackerWon ? "tools-adviserReports-allySectorWonIntelligence" : "tools-adviserReports-allySectorLostIntelligence",
							   GetAttackerName(message), GetSectorOwnerName(message), GetDefenderName(message))
						   : Localizer.Instance.Localize(
							   attackerWon ? "tools-adviserReports-sectorWonIntelligence" : "tools-adviserReports-sectorLostIntelligence",
							   GetAttackerName(message), GetDefenderName(message));
				default:
					throw new InvalidOperationException("Unknown TroopsOrderId");
			}
		}

		/// <summary>
		/// Used for supporters and defensive raid camps; each variant names the attacker, the
		/// sector prefix and the sector owner. Only occupation, robbery and intelligence are
		/// handled.
		/// </summary>
		private static string GetReinforcementMessage(bool attackerWon, TroopsOrderId order, Message message)
		{
			switch (order)
			{
				case TroopsOrderId.Occupation:
					return Localizer.Instance.Localize(
						attackerWon ? "tools-adviserReports-reinforcementWonOccupation" : "tools-adviserReports-reinforcementLostOccupation",
						GetAttackerName(message), GetSectorPrefix(message), GetSectorOwnerName(message));

				case TroopsOrderId.Robbery:
					return Localizer.Instance.Localize(
						attackerWon ? "tools-adviserReports-reinforcementWonRobbery" : "tools-adviserReports-reinforcementLostRobbery",
						GetAttackerName(message), GetSectorPrefix(message), GetSectorOwnerName(message));
				case TroopsOrderId.Intelligence:
					return Localizer.Instance.Localize(
						attackerWon ? "tools-adviserReports-reinforcementWonIntelligence" : "tools-adviserReports-reinforcementLostIntelligence",
						GetAttackerName(message), GetSectorPrefix(message), GetSectorOwnerName(message));
				default:
					throw new InvalidOperationException("Unknown TroopsOrderId");
			}
		}

		/// <summary>
		/// A new raid camp marked as a story location gets its own wording. A missing id or an
		/// unknown camp falls back to the general message.
		/// </summary>
		private static string GetNewRaidLocationMessage(Message message)
		{
			if (message.Body.RaidLocationId != null)
			{
				RaidLocation location;

				using (var user = AppModel.ReadUserOrUseCurrent())
				{
					location = user.Raids.Locations.FirstOrDefault(loc => loc.Id == message.Body.RaidLocationId);
				}

				if (location != null && location.IsStoryLocation)
				{
					return Localizer.Instance.Localize("tools-adviserReports-MessageInfo-newStoryLocation");
				}
			}

			return Localizer.Instance.Localize("tools-adviserReports-MessageInfo24");
		}

		#endregion

		#endregion
	}
}

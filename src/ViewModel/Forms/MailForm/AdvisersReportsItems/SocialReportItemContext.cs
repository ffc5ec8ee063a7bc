/*
 * Fills a social report row for arrived resources and alliance events. Set collapses several
 * alliance message types into one Type value each and keeps the alliance id and a map position for
 * later clicks. ShowDetails marks the report read and, for alliance reports, opens the embassy's
 * alliance tab when the user is in that alliance, or else that alliance's description.
 * OnLocationImageClick jumps to the map only for resource reports that came with a location note.
 */
using Assets.ViewModel.Base.Forms.MailForm.AdvisersReportsItems;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Gameplay.Map;
namespace Assets.ViewModel.Forms.MailForm.AdvisersReportsItems
{
	using System;
	using System.Linq;
	using Common.Contextes;
	using Common.Contextes.Core;
	using Controls;
	using Model;
	using Model.Common.Localization;
	using Model.Gameplay;
	using Model.Gameplay.Common.SceneObjects;
	using Model.Gameplay.Map;
	using Model.Gameplay.Messages.Data;
	using Embassy;
	using Embassy.EmbassyItems;
	using UnityEngine;

	public class SocialReportItemContext : BaseReportContext, IFakeableContext
	{
		public readonly AchieveItemContext AllianceAchievement = new AchieveItemContext();
		public readonly AvatarExtendedContext AvatarContext = new AvatarExtendedContext();

		public readonly ResourcesContext Resources = new ResourcesContext();

		/// <summary>
		/// Only assigned when the avatar comes from a location note; null until then, which
		/// OnLocationImageClick checks.
		/// </summary>
		private MapPos _locationMapPos;

		/// <summary>
		/// Copied from every message and null when the message has no alliance; ShowDetails needs
		/// it to be non-null.
		/// </summary>
		private long? _allianceId;

		public override void Set(Message message)
		{
			base.Set(message);
			if (message == null) return;
			_allianceId = message.Body.AllianceId;
			switch (message.Body.TypeId)
			{
				case MessageTypeId.ResourcesArrived:
					ReportType.Set((int)Type.ResourcesArrived);
					Resources.Set(message.Body.Resources, string.Empty);
					break;
				case MessageTypeId.AllianceInvited:
				// Invites, accepted requests and added members all show as AllianceAccepted, so
				// the row does not tell them apart.
				case MessageTypeId.AllianceRequestAccepted:
				case MessageTypeId.AllianceMemberAdded:
					ReportType.Set((int)Type.AllianceAccepted);
					break;
				case MessageTypeId.AllianceRequestDeclined:
					ReportType.Set((int)Type.AllianceDeclined);
					break;
				case MessageTypeId.AllianceAchievementCompleted:
					ReportType.Set((int)Type.AllianceAchievementCompleted);
					if (message.Body.AllianceAchievementTypeId != null)
						AllianceAchievement.Set(message.Body.AllianceAchievementTypeId.Value, message.Body.AllianceAchievementLevel);
					break;
				case MessageTypeId.AllianceRemoved:
				case MessageTypeId.AllianceMemberDeleted:
					ReportType.Set((int)Type.AllianceRemoved);
					break;
				case MessageTypeId.AllianceRankChanged:
				case MessageTypeId.AllianceMemberRankChanged:
					ReportType.Set((int) Type.AllianceRankChanged);
					break;
			}
			var notes = AdvisersReportHelper.GetNotes(message);
			// Same priority as the military row: user note, then location note, then raid
			// location.
			if (notes.UserNote != null)
			{
				AvatarContext.Set(notes.UserNote);
			}
			else if (notes.LocationNote != null)
			{
				_locationMapPos = notes.LocationNote.MapPos;
				AvatarContext.Set(notes.LocationNote);
			}
            else if (notes.RaidLocation != null)
            {
                AvatarContext.Set(notes.RaidLocation);
            }
		}

		public void SetFake()
		{
			IsRead.Set(UnityEngine.Random.value > 0.5f);
			IsInEditMode.Set(false);
			DateTime.Set(System.DateTime.Now.ToString(Localizer.Instance.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + Localizer.Instance.CurrentCulture.DateTimeFormat.ShortTimePattern));
			Message.Set("Меня взяли в клан НОНО");
			ReportType.Set(UnityEngine.Random.Range(0, Enum.GetNames(typeof(Type)).Length));
			Resources.Set(new Model.Gameplay.Common.Resources(0, 200, 300, 400, 0, 0), string.Empty);
		}

		public override void ShowDetails()
		{
			base.ShowDetails();
			// Resource reports and messages without an alliance id stop after marking the report
			// read.
			if (ReportType.Value != (int)Type.ResourcesArrived && _allianceId != null)
			{
				using (var user = AppModel.ReadUser())
				{
					// Membership only counts for the alliance named in the message; a user in a
					// different alliance gets that alliance's description form.
					var userInAlliance = user.Alliance.UserInAlliance && user.Alliance.Id == _allianceId.Value;
					if (userInAlliance)
					{
						// First throws InvalidOperationException when the sector has no building
						// with TypeId 101, so that building is required here.
						var uRef = new UserRef<SceneObject>(user, user.Sector.Buildings.First(o => o.TypeId == 101));
						user.Dispose();
						AppViewModel.Forms.Open(FormType.EmbassyForm, new EmbassyContext.State(uRef) { TabToOpen = EmbassyContext.Tab.AllianceInfo });
					}
					else
					{
						AppViewModel.Forms.Open(FormType.AllianceDescriptionForm, new AllianceDescription.AllianceDescriptionContex.State { AllianceId = _allianceId.Value });
					}
				}
			}
		}

		public void OnLocationImageClick()
		{
			// Does nothing for alliance reports or when no location note has set a position.
			if (ReportType.Value == (int) Type.ResourcesArrived && _locationMapPos != null)
			{
				AppViewModel.MainScene.OpenMap(_locationMapPos, Controls.MainScene.Map.GlobalMapContext.GlobalMapStates.Normal);
				AppViewModel.Forms.Close();
			}
		}

		public enum Type
		{
			ResourcesArrived,
			AllianceAccepted,
			AllianceDeclined,
			AllianceAchievementCompleted,
			AllianceRemoved,
			AllianceRankChanged
		}
	}
}

/*
 * Fills a scientific report row for researched technologies, drawing parts and new raid locations,
 * keeping a technology id or a raid location id for ShowDetails. ShowDetails marks the report
 * read. It then either opens the technology info form or, for a raid location, looks the location
 * up again and opens the map at it if it is still open. IsSimple is false only for raid location
 * reports.
 */
using Assets.ViewModel.Base.Forms.MailForm.AdvisersReportsItems;
namespace Assets.ViewModel.Forms.MailForm.AdvisersReportsItems
{
	using System;
	using System.Linq;
	using Common.Contextes;
	using Common.Contextes.Core;
	using Model.Common.Localization;
	using Controls;
	using Model;
	using Model.Gameplay;
	using Model.Gameplay.Messages.Data;
	using Model.Gameplay.Quests.Completions;
	using Model.Gameplay.Raids.Data;
	using Model.Gameplay.Static;
	using Popups;
	using TechInfo;

    using UnityEngine;

	public class ScientificReportItemContext : BaseReportContext, IFakeableContext
	{
		public readonly BoolProperty IsSimple = new BoolProperty();
		public readonly IntProperty TechId = new IntProperty();
		public readonly LocationAvatarContext RaidLocationAvatarContext = new LocationAvatarContext();
		
		private long _locationId;

		public override void Set(Message message)
		{
			base.Set(message);
			if (message == null) return;

			IsSimple.Set(!(message.Body.TypeId == MessageTypeId.RaidLocationAdded));
			
			switch (message.Body.TypeId)
			{
			    case MessageTypeId.TechnologyResearched:
					ReportType.Set((int)Type.TechnologyResearched);
                    // A missing TechnologyId leaves TechId at its previous value.
                    if (message.Body.TechnologyId != null) TechId.Set(message.Body.TechnologyId.Value);
			        break;
                case MessageTypeId.DrawingPartResearched:
					ReportType.Set((int)Type.DrawingPartResearched);
			        // Drawing parts show the technology that StaticData links to the drawing's
			        // type.
			        TechId.Set(StaticData.GetTechnologyForDrawing(message.Body.DrawingPart.TypeId).Id);
			        break;
				case MessageTypeId.RaidLocationAdded:
					ReportType.Set((int)Type.RaidLocationAdded);
					if (message.Body.RaidLocationId != null)
					{
						// Stored so ShowDetails can fetch the location again and see its current
						// Closed state.
						_locationId = message.Body.RaidLocationId.Value;
						RaidLocation location;
						using(var userContext = AppModel.ReadUserOrUseCurrent())
							location = userContext.Raids.Locations.FirstOrDefault(location1 => location1.Id == _locationId);
						RaidLocationAvatarContext.Set(location);
					}
				    break;
			}
		}

		public override void ShowDetails()
		{
			base.ShowDetails();
			if (ReportType.Value == (int) Type.TechnologyResearched
				|| ReportType.Value == (int) Type.DrawingPartResearched)
			{
				using(var u = AppModel.ReadUser())
					QuestCompletionByClient.TryComplete(u, QuestCompletionByClientCode.OpenAdviser, 4);

				AppViewModel.Forms.Open(FormType.TechInfoForm, new TechInfoContext.State(TechId.Value));
			}
			else if (!IsSimple && ReportType.Get() == (int) Type.RaidLocationAdded)
			{
				RaidLocation raidLocation;
				using (var u = AppModel.ReadUserOrUseCurrent())
					raidLocation = u.Raids.Locations.FirstOrDefault(location => location.Id == _locationId);
				// A location that is gone or Closed gets a localized alert instead of a map jump.
				if (raidLocation != null && !raidLocation.Closed)
				{
					AppViewModel.MainScene.OpenMap(raidLocation.MapPos, Controls.MainScene.Map.GlobalMapContext.GlobalMapStates.Normal);
					AppViewModel.Forms.Close();
				}
				else
					AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-reportItem-raidLocationIsClosedAlert"), DialogResult.Ok);
			}
		}

		public void SetFake()
		{
            IsSimple.Set(UnityEngine.Random.value > 0.5f);
			IsRead.Set(UnityEngine.Random.value > 0.5f);
			IsInEditMode.Set(false);
			DateTime.Set(System.DateTime.Now.ToString(Localizer.Instance.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + Localizer.Instance.CurrentCulture.DateTimeFormat.ShortTimePattern));
			Message.Set("Получен чертеж Кавалерия НОНО");
			// Random.Range excludes its upper bound, giving 0 to 2 for the three Type values.
			ReportType.Set(UnityEngine.Random.Range(0, Enum.GetNames(typeof(Type)).Length));
		}

		public enum Type
		{
			TechnologyResearched,
			DrawingPartResearched,
			RaidLocationAdded
		}
	}
}

/*
 * Shows the info form for one alliance, chosen by the AllianceId in the form state. Refresh sends
 * a visit command for that id. On success it fills the header from the returned data and shows the
 * extended description only when it is not empty. Errors are swallowed by an empty handler.
 * Subscribe makes the form react to changes of the user's own alliance.
 */
namespace Assets.ViewModel.Forms.Alliances
{
	using Assets.Model;
	using Assets.Model.Common.Localization;
	using Assets.Model.Gameplay;
	using Assets.Model.Gameplay.Alliances.Notes;
	using Assets.Model.Gameplay.Common.SceneObjects;
	using Assets.Model.Gameplay.Static;
	using Assets.Model.Gameplay.Users.Data;
	using Assets.Model.Gameplay.Users.Notes;
	using Assets.Model.Network.GameServer;
	using Assets.ViewModel.Common.Contextes;
	using Assets.ViewModel.Common.Contextes.Core;
	using Assets.ViewModel.Forms.Embassy;
	using Assets.ViewModel.Forms.Embassy.EmbassyItems;

	public class AllianceInfoContext : FormContext<AllianceInfoContext.State>
	{
		public class State
		{
			/// <summary>
			/// -1 is the default id until the form is opened with a real alliance.
			/// </summary>
			public long AllianceId = -1;
			public UserRef<SceneObject> ObjectRef = null;
		}

		protected override void Initialize(UserReadContext user)
		{
			this.TitleText.Set(Localizer.Instance.Localize("forms-allianceInfoForm-formTitle"));
		}

		protected override void Subscribe(UserReadContext user)
		{
			this.Subscriber.Enable(user.Alliance.OnChanged);
		}

		protected override void Refresh(UserReadContext user)
		{
			new Model.Gameplay.Alliances.Commands.AllianceVisitCmd(this.CurrentState.AllianceId).IfOk(cmd =>
				{
					var command = (Model.Gameplay.Alliances.Commands.AllianceVisitCmd)cmd;

					// The callback opens its own read context instead of using the Refresh
					// argument. The using block disposes it once the header is filled.
					using (var u = AppModel.ReadUser())
					{
						this.AllianceInfoHeader.Set(u,
							command.Dto.GameData,
							command.Dto.Name,
							command.Dto.RatingLevelPos,
							command.Dto.RatingValue,
							this.CurrentState.AllianceId);
					}

					this.Description.Set(command.Dto.GameData.AppearanceData.ExtendedDescription);
					this.ShowDescriptionText.Set(!string.IsNullOrEmpty(this.Description.Value));
				}).IfError(e => { }).Execute();
		}

		//PUBLIC FIELDS

		public readonly AllianceInfoHeaderContext AllianceInfoHeader = new AllianceInfoHeaderContext();
		public readonly StringProperty Description = new StringProperty();
		public readonly BoolProperty ShowDescriptionText = new BoolProperty();
	}
}

using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Quests
{
	/// <summary>
	/// Records wizards as completed so they start only once; the local list is updated before the reply.
	/// </summary>
	public class AddCompletedWizardCmd : UserEditCmd<AddCompletedWizardCmd.Input, Void>
	{
		public AddCompletedWizardCmd(WizardKindId[] wizards)
		{
			Init("AddCompletedWizard", new Input { Wizards = wizards });
		}

		protected override void PreEdit(UserEditContext user, Input input)
		{
			foreach (WizardKindId wizard in input.Wizards)
				user.Quests.AddCompletedWizard(wizard);
		}

		public class Input
		{
			[Json("l")]
			public WizardKindId[] Wizards;
		}
	}
}

/*
 * Binding that, while the send-resources wizard is active, adds wizard markers to one list item.
 * Only the item whose bound index equals the wizard's current ItemIndex gets them. The menu button
 * gets one for AllianceMember and the send button one for AllianceMemberSend. Unbind destroys both
 * added components and leaves the buttons in place.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.Wizard;
using Assets.ViewModel.Controls.Wizard;
using Assets.Views.Common.Binding.Commands;
using Assets.Views.Common.Binding.Core;
using Assets.Views.Base.Forms;
using Assets.ViewModel.Common.Contextes.Core;


namespace Assets.Views.Base.Controls.Wizard
{
	public class WizardListItemHelper: NguiBinding
	{
		public UIWidget MenuButton;
		public UIWidget SendResourcesButton;
		
		public NguiOnClickBinding CommadMenuBinding;
		public NguiOnClickBinding CommadSendBinding;

		private WizardActiveElement _menuWizardActiveelement;
		private WizardActiveElement _sendWizardActiveelement;

		private Property<int> _index;
		
		protected override void Bind()
		{
			if(WizardManager.Wizards.SendResourcesUnitActive)
			{
				_index = FindProperty<int>(Path);

				// Non-matching items return here and get no markers.
				if(_index == null || _index != WizardManager.Wizards.Current.ItemIndex) return;
				
				_menuWizardActiveelement = MenuButton.gameObject.AddComponent<WizardActiveElement>();
				_menuWizardActiveelement.Widget = MenuButton;
				_menuWizardActiveelement.Step = WizardStep.AllianceMember;
				_menuWizardActiveelement.SetCallback(CommadMenuBinding);

				_sendWizardActiveelement = SendResourcesButton.gameObject.AddComponent<WizardActiveElement>();
				_sendWizardActiveelement.Widget = SendResourcesButton;
				// Only the menu marker opens its popup at once.
				_sendWizardActiveelement.Step = WizardStep.AllianceMemberSend;
				_sendWizardActiveelement.SetCallback(CommadSendBinding);
				
				// Called directly, so the menu popup skips the one-frame delay of the event-driven
				// path.
				_menuWizardActiveelement.SetWizardPopupState();
			}
		}
		
		protected override void Unbind()
		{
			Destroy(_menuWizardActiveelement);
			Destroy(_sendWizardActiveelement);
		}
	}
}

/*
 * Ties PopupType.ContactsNotePopup to a popup bound to ContactsNoteContext, adding nothing else.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Popups
{
	public class ContactsNotePopup : Popup<Assets.ViewModel.Popups.ContactsNoteContext>
	{
		public override Assets.ViewModel.Base.PopupType Type
		{
			get
			{
				return Assets.ViewModel.Base.PopupType.ContactsNotePopup;
			}
		}
	}
}

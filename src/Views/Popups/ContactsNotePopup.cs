/*
 * Popup view for ContactsNoteContext, identified as PopupType.ContactsNotePopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Popups
{
    public class ContactsNotePopup : Base.Common.Popup<ContactsNoteContext>
    {
        public override PopupType Type
        {
            get { return PopupType.ContactsNotePopup; }
        }
    }
}

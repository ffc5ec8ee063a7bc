/*
 * Holds the bindable parts of one alliance row in a simple list: its note, emblem, place text and
 * required-level text.
 */
using Assets.Model;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms.Embassy.Emblem;

namespace Assets.ViewModel.Forms.Embassy.EmbassyItems
{
    public class AllianceSimpleListItem : SimpleContext
    {
        public readonly AllianceNoteContext AllianceNote = new AllianceNoteContext();

        public readonly AllianceEmblemContext EmblemContext = new AllianceEmblemContext();

        public readonly StringProperty Place = new StringProperty();

        public readonly StringProperty RequiredLevel = new StringProperty();

        public AllianceSimpleListItem()
        {
        }

        /// <summary>
        /// The body is empty, so the row keeps whatever values are assigned directly to its public
        /// properties.
        /// </summary>
        public void Set()
        {

        }
    }
}

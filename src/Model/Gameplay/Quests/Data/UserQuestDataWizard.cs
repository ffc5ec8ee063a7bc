/*
 * Lists the wizard kinds the user has completed; a new instance starts with an empty list rather
 * than null.
 */
using System.Collections.Generic;
using Assets.Serialization;
namespace Assets.Model.Gameplay.Quests.Data
{
    public class UserQuestDataWizard
    {
        [Json("l")]
        public List<WizardKindId> CompletedWizards = new List<WizardKindId>();
    }
}

using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Quests.Data;

namespace Assets.ViewModel.Base.Forms.Tournaments
{
    /// <summary>
    /// A tab of the tournament form; the form hands each tab the tournament's quest state.
    /// </summary>
    public interface ITournamentTabContext
    {
        void Set(UserReadContext user, UserRef<QuestState> questStateRef);
    }
}

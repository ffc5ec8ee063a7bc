/*
 * Context set from a user read context and a typed value.
 */
using Assets.Model.Gameplay;

namespace Assets.ViewModel.Common.Contextes
{
    public interface ISettableContext2<in T>
    {
        void Set(UserReadContext user, T value);
    }
}

/*
 * Contravariant in T: an IUpdatable<Base> also serves as an IUpdatable<Derived>.
 */
namespace Assets.Model.Gameplay
{
    public interface IUpdatable<in T>
    {
        void Update(UserEditContext user, T other);
        int CalcHash();
    }
}

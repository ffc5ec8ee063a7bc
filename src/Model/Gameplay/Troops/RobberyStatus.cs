/*
 * Robbery result codes; only Success, value 0, is defined.
 */
namespace Assets.Model.Gameplay.Troops
{
    public enum RobberyStatus
    {
        Success = 0
    }
}

namespace Assets.Model.Base.Common.Misc
{
    /// <summary>
    /// Bonus a gem gives: attack, or defence against one kind of troops.
    /// </summary>
    public enum GemBonusType
    {
        Attack = 0,
        DefenceInfantry = 1,
        DefenceArmoured = 2,
        DefenceArtillery = 3,
        DefenceAerospace = 4
    }
}

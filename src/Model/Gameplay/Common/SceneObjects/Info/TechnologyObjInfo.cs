namespace Assets.Model.Gameplay.Common.SceneObjects.Info
{
    /// <summary>
    /// Carries no data. Its presence alone makes SceneObject.IsTechnology true.
    /// </summary>
    public class TechnologyObjInfo
    {
    }
}

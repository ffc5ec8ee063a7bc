namespace Assets.ViewModel.Base.Forms.Dragon
{
    /// <summary>
    /// Static object types the dragon screens look up by id, e.g. for the form title.
    /// </summary>
    public enum DynamicResourceType
    {
        // The number is this build's choice (no copy holds it).
        Dragon = 9001
    }
}

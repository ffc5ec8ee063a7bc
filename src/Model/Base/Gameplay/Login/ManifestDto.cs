using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Login
{
    /// <summary>
    /// The bundles manifest as the auth server sends it: the manifest's JSON text, read with
    /// FromJsonStr. The "m" key is this build's choice (no copy holds it).
    /// </summary>
    public class ManifestDto
    {
        [Json("m")]
        public string ManifestSerialized;
    }
}

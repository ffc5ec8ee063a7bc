using UnityEngine;

namespace Assets.Views.Base.Common.Animations
{
    /// <summary>
    /// One text shown by several text meshes (the text and its outline copies) under this object.
    /// </summary>
    public class TextMeshMultiText : MonoBehaviour
    {
        public void SetText(string text)
        {
            foreach (var mesh in GetComponentsInChildren<TextMesh>(true))
            {
                mesh.text = text;
            }
        }
    }
}

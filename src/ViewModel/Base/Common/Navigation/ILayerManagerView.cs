/*
 * Unity view side of screen layers: setup, a main root object, adding objects or prefabs under a
 * parent at a depth, creating a layer's camera, and reading a layer root's size.
 */
#region using

using UnityEngine;

#endregion

namespace Assets.ViewModel.Base.Common.Navigation {
  public interface ILayerManagerView {
    void Init();
    GameObject MainRoot { get; }
    GameObject Add(GameObject parent, GameObject target, bool isPrefab, int depth);
    Camera InitLayer(GameObject layer, string layerName, int depth);
    Vector2 GetRootSize(GameObject layerRoot);
  }
}

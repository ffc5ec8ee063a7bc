/*
 * Contract for obtaining form GameObjects by path, either as instances or as prefabs, and for
 * activating and destroying instances.
 */
using UnityEngine;

namespace Assets.ViewModel.Base.Common.Navigation
{
    public interface IFormPrefabManager 
    {
        GameObject GetInstance(string path);

        GameObject GetPrefab(string usualPath);
        void ActivateInstance(GameObject formObj);
        bool DerstoyInstance(GameObject fgo);
    }
}

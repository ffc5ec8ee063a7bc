/*
 * Declares a binding type that adds nothing of its own to NguiBinding.
 */
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Static;
using Assets.Views.Common.Binding.Core;
using UnityEngine;
using Assets.ViewModel.Forms.TechInfo;
using Assets.Model;

namespace Assets.ViewModel.Forms.ScientificCenter
{
    public class TreeBinding : NguiBinding
    {
    }
}

/*
 * Declares the virality view as a page bound to ViralityContext; its only member reports
 * FormType.ViralityForm.
 */
using UnityEngine;
using Assets.Model.Gameplay.Users;
using Assets.ViewModel;
using Assets.Views.Common;
using Assets.ViewModel.Forms.Virality;
using Assets.Views.Base.Common;
using Assets.ViewModel.Base;

namespace Assets.Views.Forms
{
    public class ViralityForm : Page<ViralityContext>
    {
        public override FormType Type { get { return FormType.ViralityForm; } }
    }
}

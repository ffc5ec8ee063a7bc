using System;
using Assets.ViewModel.Base;
using Assets.ViewModel.Forms.Bioreactor;

namespace Assets.Views.Forms
{
    using Assets.Views.Base.Common;


    /// <summary>
    /// The bioreactor form, bound to BioreactorContext.
    /// </summary>
    public class BioreactorForm : Form<BioreactorContext>
    {
        public override FormType Type { get { return FormType.BioreactorForm; } }
    }
}

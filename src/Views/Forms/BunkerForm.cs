using System;
using Assets.ViewModel.Base;
using Assets.ViewModel.Forms.Bunker;

namespace Assets.Views.Forms
{
    using Assets.Views.Base.Common;


    /// <summary>
    /// The bunker form, bound to BunkerContext.
    /// </summary>
    public class BunkerForm : Form<BunkerContext>
    {
        public override FormType Type { get { return FormType.BunkerForm; } }
    }
}

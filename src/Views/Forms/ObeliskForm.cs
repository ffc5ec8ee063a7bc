using Assets.ViewModel.Base;

namespace Assets.Views.Forms
{
    using Assets.Views.Base.Common;
    using Assets.ViewModel.Forms.Obelisk;

    /// <summary>
    /// The obelisk form. It is internal, unlike the other forms.
    /// </summary>
    class ObeliskForm : Form<ObeliskContext>
    {
        public override FormType Type
        {
            get { return FormType.ObeliskForm; }
        }
    }
}

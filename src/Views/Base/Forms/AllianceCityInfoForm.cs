using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	/// <summary>
	/// The alliance city info screen, bound to AllianceCityInfoContext.
	/// </summary>
	public class AllianceCityInfoForm : Form<Assets.ViewModel.Base.Forms.AllianceCity.AllianceCityInfoContext>
	{
		public override Assets.ViewModel.Base.FormType Type
		{
			get
			{
				return Assets.ViewModel.Base.FormType.AllianceCityInfoForm;
			}
		}
	}
}

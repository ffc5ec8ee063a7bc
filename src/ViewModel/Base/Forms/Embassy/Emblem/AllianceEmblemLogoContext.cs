/*
 * One selectable alliance emblem logo option. It keeps the logo id, shows the image name generated
 * from it, and enqueues the id on click.
 */
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.Embassy.Emblem
{
	public class AllianceEmblemLogoContext : SimpleContext
	{
		#region Fields
		public int Id;

		public readonly StringProperty LogoImageName = new StringProperty();
		public EventNoExcept<int> OnClick = new EventNoExcept<int>(null);
		public readonly BoolProperty IsSelected = new BoolProperty();
		#endregion

		public AllianceEmblemLogoContext()  {}
		#region Public

		/// <summary>
		/// Does the same as the LogoId setter, but returns this so it can be chained.
		/// </summary>
		public AllianceEmblemLogoContext Set(int logoId)
		{
			LogoImageName.Set(AllianceEmblemData.GenerateLogoImageName(logoId));
			Id = logoId;

			return this;
		}
		/// <summary>
		/// Sets the image and Id together, so a click reports the new id.
		/// </summary>
		public int LogoId
		{
			set
			{ 
				LogoImageName.Set(AllianceEmblemData.GenerateLogoImageName(value));
				Id = value;
			}
		}

		public void OnClickSelect()
		{
			// OnClick is a public field, so it may have been set to null from outside.
			if (OnClick != null)
				OnClick.Enqueue(Id);
		}

	}
	#endregion
}

/*
 * One selectable alliance emblem background option. It holds an id, image and mask names generated
 * from that id, and a click event that enqueues the id.
 */
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.Embassy.Emblem
{
	public class AllianceEmblemBackgroundContext : SimpleContext
	{
		#region Fields
		public int Id;

		public readonly StringProperty BackgroundImageName = new StringProperty();
		public readonly StringProperty BackgroundImageMaskName = new StringProperty();
		public EventNoExcept<int> OnClick = new EventNoExcept<int>(null);
		public readonly BoolProperty IsSelected = new BoolProperty();
		#endregion

		public AllianceEmblemBackgroundContext() { }
		#region Public
		/// <summary>
		/// Goes through the BackgroundId setter and returns this so it can be chained.
		/// </summary>
		public AllianceEmblemBackgroundContext Set(int backgroundId)
		{
			BackgroundId = backgroundId;

			return this;
		}

		/// <summary>
		/// Write-only. Every assignment updates Id and both image names together, so a click always
		/// reports the background being shown.
		/// </summary>
		public int BackgroundId
		{
			set
			{
				this.Id = value;
				BackgroundImageName.Set(AllianceEmblemData.GenerateBackgroundImageName(value));
				BackgroundImageMaskName.Set(AllianceEmblemData.GenerateBackgroundImageMaskName(value));
			}
		}

		public void OnClickSelect()
		{
			// The event is a public field, so the null check guards against it being cleared from
			// outside.
			if (OnClick != null)
				OnClick.Enqueue(Id);
		}
	}
	#endregion
}

/*
 * Carries lost resources, a message and a building name; IsEmpty is true when no resources are set
 * or when GetAny() is zero by MathHelper.IsZero.
 */
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Views.Base.Common.Misc;
using Assets.Views.Common.Misc;
using JetBrains.Annotations;

namespace Assets.ViewModel.Base.Common.Misc {
	public class LostResourcesParams {
		public Resources Res;
		public string Message;
		public string BuildingName;

        public bool IsEmpty {
            get { return Res == null || MathHelper.IsZero(Res.GetAny()); }
        }

		[UsedImplicitly]
		public LostResourcesParams() {
		}
	}
}

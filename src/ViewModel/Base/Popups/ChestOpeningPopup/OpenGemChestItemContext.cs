/*
 * Builds one gem entry for a chest-opening popup, filling a gem control and its bonus text from a
 * scene object's type id and level.
 */
using Assets.Dependencies.Utility;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Base.Forms.Gems;
using Assets.ViewModel.Base.Popups.ActivategemPopup;

namespace Assets.ViewModel.Base.Popups.ChestOpeningPopup
{
	public class OpenGemChestItemContext : SimpleContext, ISettableContext<SceneObject>
	{
		public GemContext GemControl = new GemContext();
        public readonly GemBonusContext Bonus = new GemBonusContext();		

		public void Set(SceneObject gem)
		{
			if (gem == null)
				return;
			
            // Gems whose type has no gem info or no affected types leave both controls untouched.
            if (gem.Type == null || gem.Type.GemInfo == null || gem.Type.GemInfo.AffectedTypes == null || gem.Type.GemInfo.AffectedTypes.Count == 0)
                return;
            GemControl.Set(new GemContext.Params { TypeId = gem.TypeId, Level = gem.Level, Enabled = true });
            // The active-state text is hidden here.
            Bonus.Set(gem.TypeId, gem.Level, showActiveText: false);
		}
	}
}

/*
 * Shows a troop icon. The troop's scene object type comes from SceneObjectType, or from static
 * data by id, and it chooses the atlas (mutant or regular). When TransparentStrategy is on and the
 * type has support parameters, the type also chooses the "_p" sprite variant.
 */
using System;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Static;
using UnityEngine;
using Assets.Views.Base.Common.Misc;
using Assets.Model.Gameplay.Common.SceneObjectTypes;

namespace Assets.Views.NGUI.Controls.Bindings
{
	[AddComponentMenu("Braredex/Bindings/Game/Troop Icon Binding")]
	public class TroopIconBinding : BaseContentIconBinding
	{
		public bool TransparentStrategy;
		public Atlases AtlasesParams;

		private UIAtlas _atlas;

		protected override void OnAwake()
		{
			base.OnAwake();

			Template = "u_{0}";
			GetSceneObjectTypeById = TransparentStrategy;
		}

		protected override void SetContentFrame(long contentId)
		{
			if (SpriteReceiver == null)
			{
				return;
			}

			var template = Template;
			// A set SceneObjectType wins; otherwise the id is looked up, and a null result leaves
			// the sprite unchanged.
			var type = SceneObjectType == null ? StaticData.GetObjectType((int)contentId) : SceneObjectType.Value;

			if (type == null)
			{
				return;
			}

			if (TransparentStrategy && type.TroopsInfo.SupportParameters != null)
			{
				template = "u_{0}_p";
			}

			// Example: contentId 12 of a mutant type, with TransparentStrategy on and support
			// parameters present, gives sprite "u_12_p" from MutantTroopsAtlas.
			_atlas = CheckIfIsMutant(type) ? AtlasesParams.MutantTroopsAtlas : AtlasesParams.RegularTroopsAtlas;
			SpriteReceiver.atlas = _atlas;
			SpriteReceiver.spriteName = string.Format(template, contentId);
			SpriteReceiver.GetAtlasSprite();
		}

		private bool CheckIfIsMutant(SceneObjectType type)
		{
			if (type == null)
			{
				return false;
			}

			var typeId = (TroopsTypeId)type.Id;
			return typeId.IsMutant();
		}

		[Serializable]
		public class Atlases
		{
			public UIAtlas RegularTroopsAtlas;
			public UIAtlas MutantTroopsAtlas;
		}
	}
}

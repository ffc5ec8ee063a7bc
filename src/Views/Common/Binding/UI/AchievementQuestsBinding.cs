/*
 * Shows a quest icon on the same object's UISprite from an int id in a bound property, building
 * the sprite name as text instead of reading it from a list. Bind subscribes to the property found
 * at Path, and each change sends the id through GetSpriteName to the sprite. Known ids map to
 * fixed name fragments and unknown ids use their own digits. The result is prefixed with "q_",
 * except for one group that returns a full name directly.
 */
using System;
using System.Globalization;
using Assets.Views.Common.Binding.Core;
using Assets.ViewModel.Common.Contextes.Core;
using UnityEngine;

namespace Assets.Views.Common.Binding.UI
{
    [AddComponentMenu("Braredex/Bindings/Achievement Quest Icon Binding")]
	public class AchievementQuestsBinding : NguiBinding
	{
		private UISprite _uiSprite;
		protected Property<int> SpriteNameIndex;
		
		protected override void OnAwake()
		{
			_uiSprite = gameObject.GetComponent<UISprite>();

			if (_uiSprite == null)
			{
				throw new NullReferenceException("UISprite == null");
			}
		}
		
		protected override void Bind()
		{
			// The property is looked up already typed as int; if none is found, nothing is
			// subscribed.
			SpriteNameIndex = FindProperty<int>(Path);

		    if (SpriteNameIndex != null)
		    {
		        SpriteNameIndex.OnChange += OnChange;
		    }
	    }
		
		protected override void Unbind()
		{
			Unsubscribe(ref SpriteNameIndex);
		}
		
		protected override void OnChange()
		{
			if (SpriteNameIndex == null) return;

		    int id = SpriteNameIndex.Value;
			_uiSprite.spriteName = GetSpriteName(id);
			
			base.OnChange();
		}
				
		/// <summary>
		/// Later checks overwrite earlier ones, and ids above 200000 are reduced by 200000 before
		/// the checks after that step. For example, 24 gives "q_10_24". 200012 matches nothing,
		/// because 12 is tested only before the shift, against the unshifted id; after the shift
		/// none of the later checks lists 12, so the result is "q_12".
		/// </summary>
		protected virtual string GetSpriteName(int id)
		{
			string spriteName = string.Empty;

            if (id == 0 || id == 1)
			{
				spriteName = "0_1";
			}

			if (id == 10 || id == 24)
			{
				spriteName = "10_24";
			}

			if (id == 3 || id == 2)
			{
				spriteName = "2_3";
			}

			if (id == 11 || id == 25)
			{
                spriteName = "11_25";
			}

			if (id == 12 || id == 13 || id == 23)
			{
                spriteName = "12_13";
			}

			if (id == 9 || id == 26)
			{
                spriteName = "9_26";
			}

			if (id == 28)
			{
                spriteName = "caravan";
			}

			if (id == 30)
			{
                spriteName = "14051_14060";
			}

			if (id == 29)
			{
                spriteName = "14041_14050";
			}

			if (id == 32)
			{
                spriteName = "110_157";
			}

			int index = id - 200000;
			if (index > 0)
			{
				id = index;
			}

			if (id == 110 || id == 157 || id == 160001 || id == 160000)
			{
                spriteName = "110_157";
			}

			if (id >= 14000 && id <= 14004)
			{
                spriteName = "12_13";
			}

			if (id >= 16030 && id <= 16034 || id == 179)
			{
                spriteName = "caravan";
			}

			if (id >= 13080 && id <= 13084)
			{
                spriteName = "2_3";
			}

			if (id >= 16041 && id <= 16050)
			{
                spriteName = "14041_14050";
			}

			if (id >= 16051 && id <= 16060)
			{
                spriteName = "14051_14060";
			}

			if (id == 180 || (id >= 1636 && id <= 1641))
			{
                spriteName = "180_1636_1641";
			}

            if (id >= 14035 && id <= 14039)
			{
				spriteName = "0_1";
			}

			if (id == 160003)
			{
				spriteName = "8";
			}

			if (id == 70751 || id == 70753 || id == 70754)
			{
				// Returns at once without the "q_" prefix and skips every later check, so these
				// ids are never overwritten.
				return "engineers_icon";
			}

			if (id == 70001 || id == 70002)
			{
				spriteName = "129";
			}

			if (id == 70004 || id == 70003)
			{
				spriteName = "120";
			}

			if (id == 70005 || id == 70006)
			{
				spriteName = "139";
			}

			if (id == 70007 || id == 70008)
			{
				spriteName = "150";
			}

            if (id == 120 || id == 129 || id == 139 || id == 150 || id == 110 || id == 160000 || id == 160002 || id == -1)
            {
                spriteName = "raid";
            }

            if (id == 128 || id == 183)
			{
                spriteName = "128_183";
			}

            if (id == 170 || id == 171 || id == 172)
            {
                spriteName = "170_171_172";
            }

			// With no match, the id itself becomes the fragment, so 500 gives "q_500".
			if (spriteName.Equals(string.Empty))
			{
				spriteName = id.ToString(CultureInfo.InvariantCulture);
			}

            return spriteName.Equals(string.Empty) ? "q_12_13" : string.Format("{0}{1}", "q_", spriteName);
		}
    }
}

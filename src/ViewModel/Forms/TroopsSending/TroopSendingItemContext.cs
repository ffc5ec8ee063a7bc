/*
 * Fills one row of the troop sending list: the troop's type, count and owner type go to the nested
 * TroopItemContext, and the flags and empty text go to the row's own properties.
 */
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms.TroopsInfo.TroopItem;
using UnityEngine;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopItem;

namespace Assets.ViewModel.Forms.TroopsSending
{
	public class TroopSendingItemContext : SimpleContext
	{
		public readonly TroopItemContext Troop = new TroopItemContext();

		public readonly BoolProperty HeaderVisibility = new BoolProperty();
		public readonly BoolProperty GroupTitleVisibility = new BoolProperty();
		public readonly BoolProperty EmptyTextVisibility = new BoolProperty();
		public readonly BoolProperty StrikeVisibility = new BoolProperty();
		public readonly StringProperty EmptyText = new StringProperty();

		public struct Params
		{
			public SceneObjectType Sot;
			public TroopsCount Count;
			public bool IsSupportGroupMember;
		    public bool IsStrategy;

		    public TroopsOwnerType TroopsOwnerType;

			public bool? NeedMutation;
			public double MaxAntigen;

            public bool HeaderVisibility;

			public bool GroupTitleVisibility;

			public bool EmptyTextVisibility;

			public bool StrikeVisibility;

			public string EmptyText;
		}

		/// <summary>
		/// Only Sot, Count and TroopsOwnerType reach the nested item, and every visibility flag is
		/// overwritten on each call.
		/// </summary>
		public void Set(UserReadContext user, Params data)
		{
			Troop.Set(user, new TroopItemContext.Params
			{
				Sot = data.Sot,
				Count = data.Count,
				TroopsOwnerType = data.TroopsOwnerType
			});

			HeaderVisibility.Set(data.HeaderVisibility);
			GroupTitleVisibility.Set(data.GroupTitleVisibility);

			EmptyTextVisibility.Set(data.EmptyTextVisibility);
			StrikeVisibility.Set(data.StrikeVisibility);

			// EmptyText is localized only when it is shown, so a row with hidden text keeps
			// whatever text it had before.
			if (data.EmptyTextVisibility)
			{
				EmptyText.SetLocalizedValue(data.EmptyText);
			}
		}
	}
}

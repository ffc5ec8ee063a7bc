/*
 * Holds one step of a PvP progress list: its range value as text and an id telling the view
 * whether this is the last entry.
 */
using System;
using Assets.Model;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Users;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Forms.PVPQuest
{
	public class PvpProgressItemContext : SimpleContext, ISettableContext<PvpProgressItemContext.Params>
	{
		public struct Params
		{
			public Int64 RangeValue;
			public bool IsLastInList;
		}
		
		public readonly StringProperty RangeValue = new StringProperty();
		public readonly IntProperty ProgressItemTypeId = new IntProperty();
		
		private enum ProgressItemType
		{
			Regular,
			Last
		}

		public PvpProgressItemContext()
		{}

		public void Set(Params data)
		{
			RangeValue.Set(data.RangeValue);
			// The enum is passed as an int, Regular as 0 and Last as 1, for the view to choose the
			// step's look.
			ProgressItemTypeId.Set((int)GetProgressItemType(data.IsLastInList));
		}

		private static ProgressItemType GetProgressItemType(bool isLast)
		{
			return isLast ? ProgressItemType.Last : ProgressItemType.Regular;
		}
	}
}

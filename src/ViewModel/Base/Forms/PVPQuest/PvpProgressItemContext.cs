/*
 * Describes one mark on a PVP progress scale: the range value as text, and a type id that tells
 * the last mark apart from the others.
 */
namespace Assets.ViewModel.Base.Forms.PVPQuest
{
	using Assets.ViewModel.Base.Common.Contextes;
	using Assets.ViewModel.Common.Contextes;
	using Assets.ViewModel.Base.Common.Contextes.Core;
	using Assets.ViewModel.Common.Contextes.Core;

	public class PvpProgressItemContext : SimpleContext, ISettableContext<PvpProgressItemContext.Params>
	{
		public struct Params
		{
			public long RangeValue;
			public bool IsLastInList;
		}

		private enum ProgressItemType
		{
			Regular,
			Last
		}

		public readonly StringProperty RangeValue = new StringProperty();
		public readonly IntProperty ProgressItemTypeId = new IntProperty();

		public void Set(Params data)
		{
			RangeValue.Set(data.RangeValue);
			// By enum order, Regular gives 0 and Last gives 1.
			ProgressItemTypeId.Set((int)GetProgressItemType(data.IsLastInList));
		}

		private static ProgressItemType GetProgressItemType(bool isLast)
		{
			return isLast ? ProgressItemType.Last : ProgressItemType.Regular;
		}
	}
}

/*
 * Holds the slot layout from JSON. Each SlotInfo has a position, id, kind, and mirror and hidden
 * flags, and SlotSizes gives a width and height per kind. Cache must run after loading and before
 * GetSlot, which reads only the id index that Cache builds.
 */
using System.Collections.Generic;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
	public class StaticSlotData
	{
		[Json("s")]
		public List<SlotInfo> Slots;

		[Json("z")]
		public Dictionary<SlotKindId, SlotSize> SlotSizes;

		[JsonSkip]
		private Dictionary<int, SlotInfo> _slotById;

		/// <summary>
		/// Replaces any earlier index. Dictionary.Add throws if two slots share an id, and a null
		/// Slots list throws in the loop.
		/// </summary>
		public void Cache()
		{
			_slotById = new Dictionary<int, SlotInfo>();
			foreach (var slot in Slots)
			{
				_slotById.Add(slot.Id, slot);
			}
		}

		/// <summary>
		/// Throws KeyNotFoundException for an unknown id, and throws NullReferenceException if
		/// Cache has not run.
		/// </summary>
		public SlotInfo GetSlot(int slotId)
		{
			return _slotById[slotId];
		}
	}

	public class SlotSize
	{
		[Json("w")]
		public int Width;

		[Json("h")]
		public int Height;

		public SlotSize(int width, int height)
		{
			Width = width;
			Height = height;
		}
	}

	public class SlotInfo
	{
		[Json("x")]
		public int X;

		[Json("y")]
		public int Y;

		[Json("i")]
		public int Id;

		[Json("k")]
		public SlotKindId KindId;

		[Json("m")]
		public bool IsMirrored;

		[Json("h")]
		public bool IsHidden;
	}

	public class SlotExtensionPrice
	{
		[Json("f")]
		public int Friends;

		[Json("g")]
		public Model.Gameplay.Common.Resources Resources;
	}
}

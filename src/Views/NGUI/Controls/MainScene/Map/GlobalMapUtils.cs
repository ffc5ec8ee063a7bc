
/*
 * Static helpers for the global map. They turn map cell coordinates into local view positions,
 * pick sprite names from the global icon lists, and give each item a fixed, seeded offset inside
 * its cell. The cell sizes are serialized fields on the singleton instance, so every static size
 * getter needs that instance to exist. The virtual conversions measure from the block origin of
 * CurrentController, which GlobalMapView assigns when the map mode changes; the real conversions
 * measure from zero. Offsets pass each coordinate through GetSimplePseudoRandom, so one cell
 * always yields the same offset, while GetRandomTileIndex follows a shared counter that advances
 * on every call.
 */
using Assets.ViewModel.Base.Controls.MainScene.Map;

using Assets.Views.Base.Common.Misc;

using UnityEngine;
using Assets.Views.Base.Common;
using Assets.Views.Controls.MainScene.Map;
using Assets.Model.Gameplay.Locations.Mines;
using Assets.Views.Controls.Helpers;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.Views.Base.Controls.MainScene.Map.Raids;
using Assets.Model.Gameplay.Raids.Data;



namespace Assets.Views.NGUI.Controls.MainScene.Map
{
  public class GlobalMapUtils : SingletonBehavior<GlobalMapUtils>
  {
    public static readonly MapPosStruct[] EmptinessPositions = new MapPosStruct[]
    {
      new MapPosStruct(5, 19),
      new MapPosStruct(8, 4),
      new MapPosStruct(12, 12),
      new MapPosStruct(17, 25),
      new MapPosStruct(21, 15),
      new MapPosStruct(23, 7)
    };

    [SerializeField]
    private int _cellSize = 300;

    [SerializeField]
    private int _emptySpaceSize = 3;

    [SerializeField]
    private int _mapBlockSize = 30;

    [SerializeField]
    private int _mapTowerCellSize = 300;

    /// <summary>
    /// With the default cell size of 300 this is (int)(300 * 0.8f) = 240.
    /// </summary>
    public static int DefaultSectorSize
    {
      get { return (int)(CellSize * 0.8f); }
    }

    public static Vector2 DefaultSectorSizeVec2
    {
      get { return new Vector2(CellSize * 0.8f, CellSize * 0.8f); }
    }

    public static int CellSize
    {
      get { return Instance._cellSize; }
    }

    public static int EmptySpaceSize
    {
      get { return Instance._emptySpaceSize; }
    }

    public static int MapBlockSize
    {
      get { return Instance._mapBlockSize; }
    }

    /// <summary>
    /// Integer division, so the default 300 gives 10, and any stored value below 30 gives 0.
    /// </summary>
    public static int MapTowerCellSize
    {
      get { return Instance._mapTowerCellSize / 30; }
    }

    public GlobalMapScrollViewController CurrentController;

    public bool InvertMapAxisY;

    private static int _cnt;

    protected override bool DestroyOnLoad
    {
      get { return false; }
    }

    /// <summary>
    /// Возвращает индекс "пустоты", к которой принадлежит указанный блок карты. Всего три вида пустоты, которые чередуются.
    /// </summary>
    public static int GetEmptinessId(int index)
    {
      // A negative index gives 0, -1 or -2, because the C# remainder keeps the sign of the
      // dividend.
      return index % 3;
    }

    public static uint GetSimplePseudoRandom(uint seed, int max)
    {
      // One linear congruential step; the uint arithmetic wraps modulo 2^32 in the default
      // unchecked context, and the upper 16 bits are then reduced modulo max. For example, seed 0
      // gives 12345, 12345 / 65536 = 0, so the result is 0. max must not be zero, or the modulo
      // throws.
      var nextSeed = seed * 1103515245 + 12345;
      return (uint)((long)(nextSeed / 65536) % max);
    }

    public Vector3 ConvertToRealPositionVirtual(MapPosStruct pos, float size, Vector2 offset)
    {
      // The active controller's virtual block origin is subtracted first. For example, pos.X 12,
      // VirtualCoordBlockX 10, size 300 and offset.x 150 give x = 2 * 300 + 150 = 750.
      // CurrentController must already be set.
      var vector = new Vector3((pos.X - CurrentController.VirtualCoordBlockX) * size + offset.x, (pos.Y - CurrentController.VirtualCoordBlockY) * size + offset.y);
      if (InvertMapAxisY)
      {
        vector.y = -(vector.y);
      }
      return vector;
    }

    public Vector3 ConvertToRealPositionReal(MapPosStruct pos, float size, Vector2 offset)
    {
      // Same as the virtual form, but measured from map cell zero, so CurrentController is not
      // read.
      var vector = new Vector3(pos.X * size + offset.x, pos.Y * size + offset.y);
      if (InvertMapAxisY)
      {
        vector.y = -(vector.y);
      }
      return vector;
    }

    public Vector3 ConvertToRealPositionVirtual(MapPosStruct pos, Vector2 size)
    {
      var vector = new Vector3((pos.X - CurrentController.VirtualCoordBlockX) * size.x, (pos.Y - CurrentController.VirtualCoordBlockY) * size.y);
      if (InvertMapAxisY)
      {
        vector.y = -(vector.y);
      }
      return vector;
    }

    public Vector3 ConvertToRealPositionReal(MapPosStruct pos, Vector2 size)
    {
      var vector = new Vector3(pos.X * size.x, pos.Y * size.y);
      if (InvertMapAxisY)
      {
        vector.y = -(vector.y);
      }
      return vector;
    }

    public static int GetRandomTileIndex(MapPosStruct pos, int tileCount)
    {
      // The counter runs 1..101, then resets to 0, a cycle of 102 values. The checks are tried in
      // order: a multiple of 3 gives 2 (0 included); otherwise a multiple of 5 gives 3; otherwise
      // a multiple of 13 gives 4 when even and 5 when odd (26 gives 4, 13 gives 5); anything else
      // gives 0 or 1 by parity. The result follows how many calls came before.
      if (_cnt > 100)
      {
        _cnt = -1;
      }
      _cnt++;
      if (_cnt % 3 == 0)
      {
        return 2;
      }

      if (_cnt % 5 == 0)
      {
        return 3;
      }

      if (_cnt % 13 == 0)
      {
        return _cnt % 2 == 0 ? 4 : 5;
      }

      return _cnt % 2 == 0 ? 0 : 1;
    }

    public static Vector2 GetSpriteSize(string spriteName)
    {
      // Gives a zero vector when the GlobalMap atlas holder is absent or has no data for the name.
      var data = GetSpriteDataForSprite(spriteName);
      if (data == null)
      {
        return Vector2.zero;
      }

      var spriteSize = new Vector2(data.width, data.height);

      return spriteSize;
    }

    public static string GetMineLocationSpriteName(MineKindId kindId, int level, bool isDynamicMine)
    {
      // The default list type is used unless the mine is dynamic. Biochips add level - 1 to the
      // kind index, so Biochips at level 3 read entry (int)kindId + 2.
      var list = default(GlobalSpriteNamesList.IconsListType);
      if (isDynamicMine) list = GlobalSpriteNamesList.IconsListType.DynamicMine;

      return GlobalSpriteNamesList.GetIconsNames(list)[(int)kindId +
                                                       (kindId != MineKindId.Biochips ? 0 : level - 1)];
    }

    /// <summary>
    /// The raid icon list entry at the type's sprite id; a destroyed site or a type without its
    /// own sprite (id 0) gets entry 0. Null when the list has no such entry.
    /// </summary>
    public static string GetRaidLocationSpriteName(bool isDestroyed, int typeId, bool isStory = false, bool isAttacking = false)
    {
      var names = GlobalSpriteNamesList.GetIconsNames(GlobalSpriteNamesList.IconsListType.RaidLocations);
      // A negative typeId also maps to entry 0, and it is never cast to RaidLocationTypeId.
      var index = isDestroyed || typeId < 0 ? 0 : NordsGlobalMapUtils.GetSpriteId((RaidLocationTypeId)typeId);
      return index < names.Count ? names[index] : null;
    }

    public static void SetRaidLocationSprite(UISprite image, bool isDestroyed, int typeId, bool isStory, bool isAttacking)
    {
      // When no name is found, the sprite is left unchanged. When the holder has no atlas for the
      // name, the current atlas is kept.
      var spriteName = GetRaidLocationSpriteName(isDestroyed, typeId, isStory, isAttacking);
      if (spriteName == null)
      {
        return;
      }

      var atlas = GetMapAtlasForSprite(spriteName);
      if (atlas != null)
      {
        image.atlas = atlas;
      }
      image.spriteName = spriteName;
    }

    public static UIAtlas GetMapAtlasForSprite(string spriteName)
    {
      var atlasHolder = AtlasHolderBehavior.GetHolderByType(AtlasHolderBehavior.AtlasTypes.GlobalMap);
      return atlasHolder == null ? null : atlasHolder.GetAtlas(spriteName);
    }

    public static UISpriteData GetSpriteDataForSprite(string spriteName)
    {
      var atlasHolder = AtlasHolderBehavior.GetHolderByType(AtlasHolderBehavior.AtlasTypes.GlobalMap);
      return atlasHolder == null ? null : atlasHolder.GetSpriteData(spriteName);
    }

    /// <summary>
    /// The offset stays within a cell. With CellSize 300 and dim 240, maxOffset is 60, the seeded
    /// value lies in 0..59, and the result runs from 30 down to -29; pos 0 gives 30. dim must be
    /// below CellSize, or the modulo gets a zero or negative bound.
    /// </summary>
    public static int GetOffset(int pos, int dim)
    {
      var maxOffset = CellSize - dim;
      var offset = (int)GetSimplePseudoRandom((uint)pos, maxOffset);
      var realOffset = maxOffset / 2 - offset;
      return realOffset;
    }

    public static Vector2 GetOffset(MapPosStruct mapPos, Vector2 size)
    {
      var offset = new Vector2(GetOffset(mapPos.X, (int)size.x), GetOffset(mapPos.Y, (int)size.y));
      return offset;
    }

    public static Vector2 GetSectorOffset(MapPosStruct mapPos)
    {
      var offset = new Vector2(GetOffset(mapPos.X, DefaultSectorSize), GetOffset(mapPos.Y, DefaultSectorSize));
      return offset;
    }

    public static Vector2 GetRaidLocationOffset(MapPosStruct mapPos, bool isDestroyed, int typeId, bool isStory = false, bool isAttacking = false)
    {
      // The item size is taken as the default sector size, the same as in GetSectorOffset.
      var offset = new Vector2(GetOffset(mapPos.X, DefaultSectorSize), GetOffset(mapPos.Y, DefaultSectorSize));
      return offset;
    }

    public static Vector2 GetLocationOffset(
      MapPosStruct mapPos,
      MineKindId kindId,
      int level,
      bool isDynamicMIne = false)
    {
      var spriteName = GetMineLocationSpriteName(kindId, level, isDynamicMIne);
      if (spriteName == null)
      {
        return default(Vector2);
      }

      // A sprite with no data has size zero, so the jitter spans the whole cell.
      var spriteSize = GetSpriteSize(spriteName);
      return new Vector2(GetOffset(mapPos.X, (int)spriteSize.x), GetOffset(mapPos.Y, (int)spriteSize.y));
    }

    public static Vector2 GetTowerOffset(MapPosStruct mapPost, int level)
    {
      // Towers get no offset.
      return Vector2.zero;
    }
  }
}

/*
 * Tracks which square blocks of the map already have data on the client, so that requests can be
 * limited to the blocks still missing. There are two caches, chosen by MapCacheTypeId: Map uses
 * 20-cell blocks and TowersMap uses 2000-cell blocks. Each entry is a block coordinate stamped
 * with server time when it is added. GetUnknownBlocks first drops entries older than the refresh
 * timeout, then turns a cell rectangle into block coordinates and returns the blocks not cached.
 * RemoveAppropriateMapBlock evicts a block so it will be requested again. Each cache list is
 * locked on itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Gameplay.Map;

namespace Assets.Model.Base.Gameplay.Map
{
    public class MapManager
    {
        private const int BlockSize = 20;
        private const int TowerBlockSize = 2000;
        private readonly List<CacheItem> _knownBlocksWithTime = new List<CacheItem>();
        private readonly List<CacheItem> _knownTowersBlocksWithTime = new List<CacheItem>();

        public void AddKnownBlocks(IEnumerable<MapPos> blocks, MapCacheTypeId typeId)
        {
            List<CacheItem> knownNotesWithTime = GetCacheById(typeId);

            AddKnownBlocks(blocks, knownNotesWithTime);
        }

        public List<MapPos> GetUnknownBlocks(MapRect rect, MapCacheTypeId typeId)
        {
            List<CacheItem> blocksWithTime = GetCacheById(typeId);
            int blockSize = GetBlockSize(typeId);

            return GetUnknownBlocks(rect, blocksWithTime, blockSize);
        }

        public void Clear(MapCacheTypeId typeId)
        {
            List<CacheItem> cache = GetCacheById(typeId);
            lock (cache)
            {
                cache.Clear();
            }
        }

        public void Clear()
        {
            Clear(MapCacheTypeId.Map);
            Clear(MapCacheTypeId.TowersMap);
        }

        public void RemoveAppropriateMapBlock(MapPos notePosition, MapCacheTypeId typeId)
        {
            List<CacheItem> cache = GetCacheById(typeId);
            int blockSize = GetBlockSize(typeId);

            lock (cache)
            {
                // Removes at most one entry, the first cached block whose cell range contains the
                // position; AddKnownBlocks does not skip duplicates, so other entries for the same
                // block can remain.
                for (var i = 0; i < cache.Count; i++)
                {
                    CacheItem cacheItem = cache[i];
                    MapRect rect = ConvertBlockToMapRect(cacheItem.Position, blockSize);

                    if (IsInRect(notePosition, rect))
                    {
                        cache.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        public List<MapPos> GetAllianceCityMap(MapRect rect)
        {
            var resultList = new List<MapPos>();

            int x1 = rect.X1;
            int y1 = rect.Y1;
            int x2 = rect.X2;
            int y2 = rect.Y2;

            // Both ends are inclusive, so a rect from (0,0) to (2,2) tests 9 cells.
            for (int x = x1; x <= x2; x++)
            {
                for (int y = y1; y <= y2; y++)
                {
                    if (ValidateCityPos(x, y))
                    {
                        resultList.Add(new MapPos(x, y));
                    }
                }
            }

            return resultList;
        }

        public bool ValidateCityPos(MapPos pos)
        {
            if (pos == null)
            {
                return false;
            }

            return ValidateCityPos(pos.X, pos.Y);
        }

        public bool ValidateCityPos(int x, int y)
        {
            // A city cell must be a global location cell in the block pattern and must also pass
            // the LocationNotes check; the pattern test runs first and short-circuits.
            return MapBlockLocationUtils.IsGlobalLocationPos(x, y) && AppModel.LocationNotes.ValidateCityPos(x, y);
        }

        private static void AddKnownBlocks(IEnumerable<MapPos> blocks, List<CacheItem> items)
        {
            // All blocks added in one call share one timestamp, so they expire together.
            DateTime utcNow = AppModel.ServerTime.UtcNow;

            lock (items)
            {
                foreach (MapPos block in blocks)
                {
                    items.Add(new CacheItem { Position = block, AddedTime = utcNow });
                }
            }
        }

        private static List<MapPos> GetUnknownBlocks(MapRect rect, List<CacheItem> items, int blockSize)
        {
            // Pruning runs under its own lock before the lookup takes the lock again, so another
            // thread can change the cache between the two steps.
            RemoveExpiredKnownBlocks(items);

            var resultList = new List<MapPos>();

            lock (items)
            {
                foreach (MapPos block in GetBlocks(rect, blockSize))
                {
                    MapPos block1 = block;

                    // A linear scan of the cache using MapPos value equality; block1 gives the
                    // lambda its own copy of the loop variable.
                    bool isInList = items.Select(item => item.Position).Any(knownBlock => knownBlock.Equals(block1));

                    if (isInList == false)
                    {
                        resultList.Add(block);
                    }
                }
            }

            return resultList;
        }

        private static void RemoveExpiredKnownBlocks(List<CacheItem> items)
        {
            DateTime utcNow = AppModel.ServerTime.UtcNow;

            lock (items)
            {
                // The index advances only when nothing was removed, because RemoveAt shifts the
                // next item into slot i.
                for (int i = 0; i < items.Count; )
                {
                    CacheItem item = items[i];
                    // Only entries strictly older than the timeout expire; an entry exactly at the
                    // timeout is kept.
                    if (utcNow - item.AddedTime > TimeSpan.FromMilliseconds(AppModel.ServerRequestResponse.KnownUserNotesRefreshTimeoutMs))
                    {
                        items.RemoveAt(i);
                    }
                    else
                    {
                        ++i;
                    }
                }
            }
        }

        private static IEnumerable<MapPos> GetBlocks(MapRect rect, int blockSize)
        {
            var result = new List<MapPos>();

            // Both corners become block coordinates and every block between them, inclusive, is
            // listed: cells 0–45 with 20-cell blocks give blocks 0, 1 and 2.
            rect = ConvertRectToBlockRect(rect, blockSize);

            for (int i = rect.X1; i <= rect.X2; ++i)
            {
                for (int j = rect.Y1; j <= rect.Y2; ++j)
                {
                    result.Add(new MapPos(i, j));
                }
            }

            return result;
        }

        private static MapRect ConvertRectToBlockRect(MapRect rect, int blockSize)
        {
            var result = new MapRect();

            result.X1 = ConvertPosToBlockPos(rect.X1, blockSize);
            result.X2 = ConvertPosToBlockPos(rect.X2, blockSize);
            result.Y1 = ConvertPosToBlockPos(rect.Y1, blockSize);
            result.Y2 = ConvertPosToBlockPos(rect.Y2, blockSize);

            return result;
        }

        private List<CacheItem> GetCacheById(MapCacheTypeId typeId)
        {
            switch (typeId)
            {
                case MapCacheTypeId.Map:
                    return _knownBlocksWithTime;
                case MapCacheTypeId.TowersMap:
                    return _knownTowersBlocksWithTime;
                default:
                    throw new ArgumentException("typeId");
            }
        }

        private static int ConvertPosToBlockPos(int i, int blockSize)
        {
            // Floor division, so negative cells map to the block below them: with size 20, -1 and
            // -20 give -1 and -21 gives -2, where plain C# division would send -1 to 0.
            return (i < 0) ? ((i - blockSize + 1) / blockSize) : (i / blockSize);
        }

        private static MapRect ConvertBlockToMapRect(MapPos block, int blockSize)
        {
            var mapRect = new MapRect();

            // Inverse of ConvertPosToBlockPos: block (1, -1) with size 20 covers x 20–39 and y -20
            // to -1.
            mapRect.X1 = block.X * blockSize;
            mapRect.Y1 = block.Y * blockSize;

            mapRect.X2 = (block.X * blockSize) + blockSize - 1;
            mapRect.Y2 = (block.Y * blockSize) + blockSize - 1;

            return mapRect;
        }

        public bool IsInRect(MapPos pos, MapRect rect)
        {
            if (pos == null)
            {
                return false;
            }

            // Inclusive on all four edges, the same as MapRect.IsInside.
            return (rect.X1 <= pos.X) && (pos.X <= rect.X2) && (rect.Y1 <= pos.Y) && (pos.Y <= rect.Y2);
        }

        private static int GetBlockSize(MapCacheTypeId typeId)
        {
            switch (typeId)
            {
                case MapCacheTypeId.Map:
                    return BlockSize;
                case MapCacheTypeId.TowersMap:
                    return TowerBlockSize;
                default:
                    throw new ArgumentException("typeId");
            }
        }

        private class CacheItem
        {
            public MapPos Position { get; set; }
            public DateTime AddedTime { get; set; }
        }
    }
}

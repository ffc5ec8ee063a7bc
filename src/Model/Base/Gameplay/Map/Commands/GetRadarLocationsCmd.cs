using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Network.GameServer;

using Assets.Model.Gameplay.Locations;
namespace Assets.Model.Base.Gameplay.Map.Commands
{
    public class GetRadarLocationsCmd : UserCmd<MapOutput>
    {
        int _radarLevel;

        public bool ResponseFromCache { get; private set; }

        public GetRadarLocationsCmd()
        {
            Init("GetRadarLocations");
        }

        /// <summary>
        /// Returning true serves the cached radar result. The cache is used only when the radar
        /// level is unchanged and the last update is within UpdateTimeOut.
        /// </summary>
        protected override bool OnStarting()
        {
            using (var read = AppModel.ReadUserOrUseCurrent())
            {
                _radarLevel = read.Sector.GetRadarLevel();

                if (_radarLevel != read.Locations.CachedRadarLevel)
                    return false;

                // Время последнего запроса
                var locationsUpdateTime = AppModel.ServerTime.UtcNow - read.Locations.RadarLocationsLastUpdate;
                if (locationsUpdateTime > LocationWrapperReadOnly.UpdateTimeOut)
                    return false;

                // Загрузка из кэша
                ResponseFromCache = true;
                Response.InitFromCache(new MapOutput
                {
                    LocationNotes = AppModel.LocationNotes.GetByIds(read.Locations.CachedRadarLocationsIds),
                });

                return true;
            }
        }

        protected override void OnOkFull(MapOutput output)
        {
            OnOkPartial(output);
        }

        /// <summary>
        /// Both full and partial replies store the radar result together with the level it was
        /// fetched at. The cache flag lets the store tell a cached reply from a fresh one.
        /// </summary>
        protected override void OnOkPartial(MapOutput output)
        {
            using (var edit = AppModel.EditUser())
            {
                edit.Locations.UpdateRadarLocations(_radarLevel, output, ResponseFromCache);
            }
        }
    }
}

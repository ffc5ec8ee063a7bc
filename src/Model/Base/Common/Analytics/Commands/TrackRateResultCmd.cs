using Assets.Model.Base.Common.Analytics.Data;
using Assets.Model.Network.GameServer;
using Json = Assets.Serialization;

namespace Assets.Model.Base.Common.Analytics.Commands
{
    public class TrackRateResultCmd : GameCmdNoResult<TrackRateResultCmd.Input>
    {
        public TrackRateResultCmd(RateType type, int mark, bool isGood)
        {
            // команда на сервере, в которую мы передаем структуру с данными
            string commandName = "TrackApplicationRate";
            var input = new Input
            {
                // тип события
                Action = type,

                Mark = mark,

                // user id the same as in game
                UserId = AppModel.UserId,

                IsGood = isGood
            };
            Init(commandName, input);
        }

        protected override void OnOk()
        { }

        public class Input
        {
            [Json.Json("i")]
            public long UserId;

            [Json.Json("g")]
            public bool IsGood;

            [Json.Json("a")]
            public RateType Action;

            [Json.Json("m")]
            public int Mark;
        }
    }
}

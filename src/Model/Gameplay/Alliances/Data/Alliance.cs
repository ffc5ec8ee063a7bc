/*
 * Holds an alliance's identity, segment, rating and game data, and refreshes them in place from a
 * newer copy.
 */
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Data {
    public class Alliance : IUpdatable<Alliance> {

        [Json("i")] public long Id;
        [Json("n")] public string Name;
        [Json("s")] public int SegmentId;
        [Json("p")] public int RatingLevelPos;
        [Json("v")] public double RatingValue;
        [Json("d")] public AllianceGameData GameData;


        public void Update(UserEditContext user, Alliance other) {
            Id = other.Id;
            Name = other.Name;
            RatingValue = other.RatingValue;
            RatingLevelPos = other.RatingLevelPos;
            SegmentId = other.SegmentId;
            // GameData is passed by ref, so UpdatableUtils.Update can assign the field itself. The
            // other fields are plain copies.
            UpdatableUtils.Update(user, ref GameData, other.GameData);
        }


        public int CalcHash() {
            // Returns 0 whatever the field values are.
            return 0;
        }
    }
}

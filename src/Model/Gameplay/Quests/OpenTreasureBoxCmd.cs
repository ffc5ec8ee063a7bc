/*
 * Builds the user edit command that opens a treasure box. The constructor tags it with the Quests
 * analytics category and passes the box and prototype ids to Init under the name OpenTreasureBox,
 * serialized with keys b and p.
 */
using Assets.Model.Common.Analytics;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Network.GameServer;
using Assets.Serialization;
using Assets.Model.Gameplay.Static;

namespace Assets.Model.Gameplay.Quests
{
    public class OpenTreasureBoxCmd : UserEditCmd<OpenTreasureBoxCmd.Input, bool>
    {
        public OpenTreasureBoxCmd(int boxId, int prototypeId)
        {
            EventCategory = EventCategory.Quests;
            Init("OpenTreasureBox", new Input() { BoxId = boxId, PrototypeId = prototypeId });
        }

        public class Input
        {
            [Json("b")]
            public int BoxId;

            [Json("p")]
            public int PrototypeId;
        }
    }
}

using System;
using Assets.Model.Common.ProfanityFilter;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Invitation;
using Assets.Model.Gameplay.Raids.Data;
using Assets.Model.Gameplay.Troops;
using Assets.Serialization.Json2;
using Xunit;

namespace Assets.Tests
{
    public class ModelTests
    {
        /// <summary>
        /// Sending a unit takes its troops from the user's: more than are held is refused and
        /// nothing is taken; the safe form (prize take-back) stops at zero; a change is seen by
        /// content, whatever the order or empty entries.
        /// </summary>
        [Fact]
        public void TroopsAreTakenOnlyWhileHeld()
        {
            var held = new Troops(1, 10);
            held.AddTroops(2, 5);

            Assert.Throws<InvalidOperationException>(() => held.RemoveTroops(new Troops(2, 6)));
            Assert.Equal(10, held.Get(TroopsTypeId.InfantryUnit1));
            Assert.Equal(5, held.Get(TroopsTypeId.InfantryUnit2));

            held.RemoveTroops(new Troops(1, 10));
            Assert.False(held.CountByType.ContainsKey(1));
            Assert.Equal(5, held.Capacity());

            held.RemoveTroopsSafe(new Troops(2, 8));
            Assert.True(held.IsEmpty);

            var a = new Troops(1, 3);
            a.AddTroops(2, 4);
            var b = new Troops(2, 4);
            b.AddTroops(1, 3);
            b.CountByType[7] = 0;
            Assert.Equal(a, b);
            Assert.NotEqual(a, new Troops(1, 3));
        }

        /// <summary>
        /// The Russian word for team passes as a name; the whole word it contains is still caught.
        /// </summary>
        [Fact]
        public void TeamPassesTheProfanityCheck()
        {
            Assert.True(ProfanityManager.CheckAllianceName("Наша команда"));
            Assert.False(ProfanityManager.Check("манда"));
        }

        /// <summary>
        /// Ordinary words that hold a profane fragment inside them pass in chat; the profane word
        /// starting with it is still caught.
        /// </summary>
        [Fact]
        public void OrdinaryWordsPassTheProfanityCheck()
        {
            Assert.True(ProfanityManager.Check("Нет страха"));
            Assert.False(ProfanityManager.Check("трахать"));
            Assert.True(ProfanityManager.Check("Нет корабля и рубля"));
            Assert.False(ProfanityManager.Check("бля"));
            Assert.True(ProfanityManager.Check("Entering, watering and catering"));
            Assert.False(ProfanityManager.Check("teringlijer"));
            Assert.True(ProfanityManager.Check("Greet them in the street"));
            Assert.False(ProfanityManager.Check("reetkever"));
        }

        /// <summary>
        /// The same data read twice from the wire gives the same content hash.
        /// </summary>
        [Fact]
        public void SameDataReadTwiceHashesTheSame()
        {
            const string invitations = "{\"s\":[{\"i\":\"fb1\",\"n\":\"Ann\"}],\"a\":[],\"r\":[],\"i\":1}";
            Assert.Equal(Hash<UserInvitationData>(invitations), Hash<UserInvitationData>(invitations));
            const string raids = "{\"l\":[{\"i\":1,\"t\":13,\"l\":1,\"r\":{\"i\":1,\"s\":1}}],\"s\":{\"s\":{\"1\":{\"s\":2}}}}";
            Assert.Equal(Hash<UserRaidData>(raids), Hash<UserRaidData>(raids));
            const string sceneObject = "{\"i\":1,\"t\":1,\"gi\":{\"x\":3,\"y\":4,\"s\":2},\"tci\":{},\"ge\":{\"s\":1}}";
            Assert.Equal(Hash<SceneObject>(sceneObject), Hash<SceneObject>(sceneObject));
        }

        private static int Hash<T>(string json) where T : IUpdatable<T>
        {
            return Json2.DeserializeStr<T>(json).CalcHash();
        }
    }
}

#if WEB_IN_BUILD
namespace Assets.Tests
{
    using System.Threading.Tasks;
    using Assets.Model;
    using Assets.Model.Common.Errors;
    using Assets.Model.Gameplay.SectorScene;
    using Assets.Model.Gameplay.Shop.BlackMarket.Data;
    using Assets.Model.Gameplay.Static;
    using Assets.Model.Network.GameServer.Dto;
    using Assets.ViewModel;

    [Collection("Start")]
    public class UserEditTests
    {
        private readonly StartFixture _start;

        public UserEditTests(StartFixture start)
        {
            _start = start;
        }

        /// <summary>
        /// A user edit shows at once and is undone when the server refuses it: the avatar item was
        /// spent elsewhere, so the server no longer holds it while the client still does; after the
        /// fault the client has its avatar and its item back and the command's error path ran.
        /// </summary>
        [Fact]
        public void EditRefusedByTheServerIsRolledBack()
        {
            const int item = (int)BlackMarketItemId.ItemSetAvatar;
            string avatar = null, shown = null, after = null;
            int items = 0, itemsAfter = 0;
            var failed = new TaskCompletionSource<FaultDto>();
            var served = _start.Served.BlackMarketData.BlackMarketItems;
            var spentElsewhere = served.FindAll(i => (int)i.Id == item);
            served.RemoveAll(i => (int)i.Id == item);

            _start.OnMainThread(() =>
            {
                using (var user = AppModel.ReadUser())
                {
                    avatar = user.Sector.Avatar;
                    items = user.BlackMarket.GetItemsCount(item);
                }
                new SetAvatarCmd(avatar == "7" ? "8" : "7")
                    .IfOk(c => failed.TrySetException(new Exception("ok reply")))
                    .IfError(c => failed.TrySetResult(c.Response.FaultDto))
                    .Execute();
                using (var user = AppModel.ReadUser())
                    shown = user.Sector.Avatar;
            });
            Assert.True(failed.Task.Wait(TimeSpan.FromSeconds(10)));
            _start.OnMainThread(() =>
            {
                using (var user = AppModel.ReadUser())
                {
                    after = user.Sector.Avatar;
                    itemsAfter = user.BlackMarket.GetItemsCount(item);
                }
                // The fault's alert is closed, as a user would, before other tests use the scene.
                AppViewModel.CloseAllPopups();
            });

            // The stand-in gets its items back, so the client and it agree again for other tests.
            served.AddRange(spentElsewhere);
            Assert.True(items > 0);
            Assert.NotEqual(avatar, shown);
            Assert.Equal(ErrorCode.Sector_NoItemToRenameSector, failed.Task.Result.ErrorCode);
            Assert.Equal(avatar, after);
            Assert.Equal(items, itemsAfter);
        }

        /// <summary>
        /// Construction points that would pass the friend hut's total are not added, and undoing
        /// that activation, as a refused command does, takes none away.
        /// </summary>
        [Fact]
        public void ConstructionPointsNotAddedAreNotTakenBack()
        {
            int held = 0, after = 0;
            _start.OnMainThread(() =>
            {
                using (var user = AppModel.EditUser())
                {
                    held = user.Invitation.ConstructionBlocks;
                    var points = new ConstructionPointsData { ConstructionPoints = StaticData.Current.MaxConstructionBlocks - held + 1 };
                    user.BlackMarket.UndoActivate(user.BlackMarket.ActivateItem(new BlackMarketItem { ConstructionPointsData = points }));
                    after = user.Invitation.ConstructionBlocks;
                    user.Invitation.ConstructionBlocks = held;
                }
            });
            Assert.Equal(held, after);
        }
    }
}
#endif

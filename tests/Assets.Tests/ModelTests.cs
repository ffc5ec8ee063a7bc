using System;
using Assets.Model.Gameplay.Troops;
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
    }
}

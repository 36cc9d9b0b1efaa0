/*
 * Checks where a ride ends when the player names a home or asks for their grave, driving
 * everything through the HostTest helpers: Type feeds chat lines and slash commands, Host.Finish
 * runs the world until the ride is over, and assertions read the player's position, Uter's lines
 * and what Home.TryGet returns. Home is stored per world in the player's custom data and falls
 * back to the bed.
 */
using System.Linq;
using UnityEngine;
using UterPorter;
using Xunit;

namespace Tests
{
    public class DestinationTests : HostTest
    {
        [Fact]
        public void ANominatedHomeIsWhereTheRideEndsUntilForgotten()
        {
            Start();
            Type("/bed 300 0", "/at 0 -150", "Uter, this is home", "/at 0 0", "Uter, take me home");
            Host.Finish();
            AssertStandsNear(0f, -150f);

            // Forgetting the named home makes Home.TryGet return the bed spot again, not fail.
            Type("Uter, forget home");
            Assert.True(Home.TryGet(Me, out Vector3 home));
            Assert.Equal(World.Ground(300f, 0f), home);
        }

        [Fact]
        public void AStoredHomeCountsInItsOwnWorldAndOnlyAsThreeNumbers()
        {
            Start();
            Type("/bed 300 0", "/at 0 -150", "Uter, this is home");
            Assert.True(Home.TryGet(Me, out Vector3 home));
            Assert.Equal(World.Ground(0f, -150f), home);

            // Under another world's id, the home saved in world 1 is ignored and the bed is used.
            ZNet.instance.m_worldUID = 2L;
            Home.TryGet(Me, out home);
            Assert.Equal(World.Ground(300f, 0f), home);

            ZNet.instance.m_worldUID = 1L;
            // Rewriting every custom data value as two numbers makes the saved home unreadable, so
            // the bed wins again.
            foreach (var key in Me.m_customData.Keys.ToList()) Me.m_customData[key] = "0|-150";
            Home.TryGet(Me, out home);
            Assert.Equal(World.Ground(300f, 0f), home);
        }

        [Fact]
        public void GraveRideGoesToTheNearestOfThePlayersOwnGravestones()
        {
            Start();
            // Another player's stone at (60, 0) is closer than either of the player's own, yet
            // must be passed over.
            World.Tombstone(World.Ground(60f, 0f), 99L);
            Type("/grave -300 0", "/grave 0 200", "Uter, take me to my grave");
            Host.Finish();

            // From the origin, (0, 200) is 200 away and (-300, 0) is 300 away, so the ride ends at
            // (0, 200).
            AssertStandsNear(0f, 200f);
            Assert.True(Said(Lines.Grave));
        }

        [Fact]
        public void GraveRideIsRefusedWithNoOwnGravestoneOrOneUnderground()
        {
            Start();
            World.Tombstone(World.Ground(60f, 0f), 99L);
            Type("Uter, take me to my grave", "/wait 1");
            Assert.Contains("Uter: You've no gravestone out there. Lucky you.", Shown);

            // A height of 5000 counts as underground, which gives the dungeon refusal.
            World.Tombstone(new Vector3(0f, 5000f, 200f), Me.GetPlayerID());
            Type("Uter, take me to my grave", "/wait 1");
            Assert.Contains("Uter: Your gravestone's down in a dungeon. I'm not running you down there.", Shown);
        }
    }
}

/*
 * Covers whole rides and refusals from chat. Rides run through the HostTest helpers and are
 * checked by where the player ends up, what Uter said and what is left afterwards. One test calls
 * RoutePlanner.Plan directly and checks each waypoint against the world's water depth and lava.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UterPorter;
using Xunit;

namespace Tests
{
    public class RideTests : HostTest
    {
        [Fact]
        public void RideHomeByChatCarriesThePlayerRoundTheLakeToTheBed()
        {
            Start();
            // The leading @ must not stop the line from reaching him.
            Type("/bed 300 0", "@Uter, take me home");
            var porter = Porter.GetComponent<Character>();
            float runSpeed = porter.m_runSpeed;

            Host.Finish();

            AssertStandsNear(300f, 0f);
            Assert.True(Said(Lines.Home));
            // The speed boost is taken off again by the end of the ride.
            Assert.Equal(runSpeed, porter.m_runSpeed);
            // After the ride the porter object is destroyed, which Unity-style bool conversion
            // reads as false.
            Assert.False(porter);
            Assert.Empty(Uter.All);
        }

        [Theory]
        [InlineData("", "Uter, take me home", "Uter: Home? You haven't got a bed. Sleep in one, or tell me \"this is home\" somewhere.")]
        [InlineData("/bed 5 0", "Uter, take me home", "Uter: We're already home.")]
        [InlineData("/bed 300 0", "Uter, fetch my axe", "Uter only does rides: \"Uter, take me home\" or \"Uter, take me to my grave\".")]
        [InlineData("/bed 300 0", "Uterly, take me home", null)]
        public void ChatHeCannotServeIsAnsweredOrLeftAlone(string setup, string line, string answer)
        {
            Start();
            Type(setup);
            // Whatever the answer, the player's own line still goes through to chat.
            Assert.Contains("[chat] Viking: " + line, Printed(() => Type(line, "/wait 1")));
            if (answer == null) Assert.Empty(Shown);
            else Assert.Contains(answer, Shown);
            Assert.False(Me.IsAttached());
        }

        [Fact]
        public void HeWontStartFromUndergroundOrFromASeat()
        {
            Start();
            Type("/bed 300 0");
            // A height of 5000 counts as underground here.
            Me.transform.position = new Vector3(0f, 5000f, 0f);
            Type("Uter, take me home", "/wait 1");
            Assert.Contains("Uter: Not down here. Get us outside first.", Shown);

            Type("/at 0 0");
            // Attaching the player to a bare chair object is enough to count as seated.
            Me.AttachStart(new GameObject("chair").transform, null, false, false, false, "", Vector3.zero, null);
            Type("Uter, take me home", "/wait 1");
            Assert.Contains("Uter: You're already sat on something.", Shown);
        }

        [Fact]
        public void PlannerGoesRoundDeepWaterAndLava()
        {
            Start();
            // The straight line crosses the lake near x 120 and the edge of the lava field.
            var from = World.Ground(150f, -100f);
            var to = World.Ground(0f, 400f);
            var route = new RoutePlanner.Result();
            // The planner is a coroutine and is drained here in one go, with no engine ticks
            // between steps; its answer lands in route.
            for (IEnumerator plan = RoutePlanner.Plan(from, to, route); plan.MoveNext();) { }

            Assert.True(route.Found);
            // The path must end exactly on the target rather than only near it.
            Assert.Equal(to, route.Path.Last());
            Assert.All(route.Path, p =>
            {
                Heightmap.GetHeight(p, out float ground);
                Assert.True(ground >= 29.4f, "waypoint in deep water at " + p);
                Assert.False(Heightmap.FindHeightmap(p).IsLava(p, 0.6f), "waypoint in lava at " + p);
            });
        }

        [Fact]
        public void WithNoLandRouteHeSaysSoAndSetsThePlayerDown()
        {
            Start();
            Type("/at 900 0", "/bed 1300 0", "Uter, take me home");
            Host.Finish();

            Assert.Contains("Uter: I can't find a way to home over land from here. You'll have to swim or sail for it.", Shown);
            Assert.False(Me.IsAttached());
            // The player is set down within 4 units of where they called from.
            AssertStandsNear(900f, 0f, 4f);
        }
    }
}

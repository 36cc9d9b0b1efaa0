/*
 * Exercises the porter itself: hotkeys, the name setting, ride settings, damage, redirection and
 * leaving when he has nothing to do. Each test calls Start with an optional config text in ini
 * form, types chat lines and slash commands, then either runs the world with Engine.Run or
 * Host.Finish or inspects the porter. Porter and Uter.All expose the spawned porters, while Said,
 * Shown and Printed capture what he says and what is logged.
 */
using Jotunn.Managers;
using UnityEngine;
using UterPorter;
using Xunit;

namespace Tests
{
    public class PorterTests : HostTest
    {
        [Theory]
        [InlineData("TakeMeHome = H", false, "Route to home")]
        [InlineData("TakeMeToMyGrave = H", false, "Route to your gravestone")]
        [InlineData("TakeMeHome = H", true, null)]
        [InlineData("", false, null)]
        public void AHotkeyCallsHimButNotWhileTyping(string hotkey, bool typing, string route)
        {
            // The hotkey comes only from the config text; the empty case leaves the key unbound.
            Start("[Hotkeys]\n" + hotkey);
            Type("/bed 300 0", "/grave 0 200");
            // While chat has focus, the key press must be ignored.
            Chat.instance.m_hasFocus = typing;
            string printed = Printed(() => Type("/key H", "/wait 3"));

            // No route means no porter may have been spawned at all.
            if (route == null) Assert.Empty(Uter.All);
            else Assert.Contains(route, printed);
        }

        [Fact]
        public void JumpingOffSetsTheRiderDownAndHeLeaves()
        {
            Start();
            Type("/bed 300 0", "Uter, take me home", "/wait 5");
            Assert.True(Me.IsAttached());

            Type("/jump", "/wait 1");
            Assert.False(Me.IsAttached());
            Assert.True(Said(Lines.OffEarly));
            Host.Finish();
            Assert.Empty(Uter.All);
        }

        [Fact]
        public void HeTakesNoDamageWhileThePlayerDoes()
        {
            Start();
            Type("/bed 300 0", "Uter, take me home", "/hit 50");
            // The hit lands on the porter yet his health stays at 100, while the player's own
            // Damage call still lowers theirs.
            Assert.Equal(100f, Porter.GetComponent<Character>().m_health);

            Me.Damage(new HitData { m_damage = 50f });
            Assert.Equal(50f, Me.m_health);
        }

        [Fact]
        public void HeAnswersToAndSpeaksAsTheNameSetting()
        {
            Start("[General]\nName = Hrodi");
            Type("/bed 300 0", "Uter, take me home", "/wait 1");
            // Once the name is Hrodi, lines addressed to Uter are ignored and nobody is spawned.
            Assert.Empty(Uter.All);

            Type("Hrodi, take me home", "/wait 1");
            Assert.Equal("Hrodi", Porter.GetComponent<Character>().m_name);
            Assert.True(Said(Lines.Hello, "Hrodi"));
        }

        [Fact]
        public void RideSettingsSetSpeedSeatAndSilence()
        {
            Start("[Ride]\nGrumbling = false\nSpeedBoost = 2\nSeatHeight = 1.5\nSeatBehind = 0.5");
            Type("/bed 300 0", "Uter, take me home", "/wait 5");
            var porter = Porter.transform;
            // With SpeedBoost 2 the porter's run speed must read 14 during the ride.
            Assert.Equal(14f, Porter.GetComponent<Character>().m_runSpeed);
            // Undoing the porter's rotation gives the rider's offset in his own frame, where
            // SeatBehind 0.5 shows as z = -0.5 and SeatHeight as y = 1.5.
            var seat = Quaternion.Inverse(porter.rotation) * (Me.transform.position - porter.position);
            Assert.Equal(0f, seat.x, 3);
            Assert.Equal(1.5f, seat.y, 3);
            Assert.Equal(-0.5f, seat.z, 3);

            Host.Finish();
            // With Grumbling off, the pickup, riding and jump lines must never be said over the
            // whole ride.
            Assert.False(Said(Lines.PickUp) || Said(Lines.Riding) || Said(Lines.Jump));
        }

        [Fact]
        public void CallingAgainRedirectsThePorterAlreadyOut()
        {
            Start();
            Type("Uter, take me home", "/wait 2");
            var porter = Porter;

            Type("/bed 300 0", "Uter, take me home", "/wait 1");
            // A second call must reuse the porter already out rather than spawn another.
            Assert.Same(porter, Porter);
            Host.Finish();
            AssertStandsNear(300f, 0f);
        }

        [Fact]
        public void APorterWithNothingToDoLeavesAndOneWithNoRiderVanishes()
        {
            Start();
            var prefab = PrefabManager.Instance.GetPrefab(Plugin.PrefabName);
            // Spawned straight from the prefab: idle gets a rider but no trip, while stray never
            // gets a rider.
            var idle = Object.Instantiate(prefab, World.Ground(5f, 5f), Quaternion.identity).GetComponent<Uter>();
            idle.SetRider(Me);
            var stray = Object.Instantiate(prefab, World.Ground(-5f, 5f), Quaternion.identity).GetComponent<Uter>();

            // After 29 seconds the riderless one is gone without a word; about 2 seconds later the
            // idle one says farewell, and within a further 60 seconds he has left too.
            Engine.Run(29f);
            Assert.False(stray);
            Assert.Empty(Shown);
            Engine.Run(2f);
            Assert.True(Said(Lines.Farewell));
            Engine.Run(60f);
            Assert.False(idle);
        }

        [Fact]
        public void AWalkThatStallsPutsHimOnAFreeSpotNearItsTarget()
        {
            Start();
            var prefab = PrefabManager.Instance.GetPrefab(Plugin.PrefabName).GetComponent<Character>();
            // The shared prefab is edited, so any porter spawned afterwards in this test cannot
            // move and his walk stalls.
            prefab.m_walkSpeed = prefab.m_runSpeed = 0f;
            Type("/bed 0 -100", "Uter, take me home");
            Host.Finish();

            AssertStandsNear(0f, -100f);
            Assert.True(Said(Lines.Home));
        }
    }
}

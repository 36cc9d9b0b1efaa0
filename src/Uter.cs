/*
 * Runs one porter that carries the local player to their bed or nearest gravestone. On the owning
 * client, Start takes the static Pending destination and calls Begin, which checks the request
 * with Problem and runs RideJob: walk to the player, seat them on a child transform, plan a route
 * and follow it, then drop them off. Every multi-step action runs as a job through StartJob and
 * RunJob, which run nested iterators inside one coroutine and use a generation counter so a newer
 * job cancels the old one. GoTo only sets the move-target fields and waits; DriveMovement does the
 * steering and sets _arrived. The rider's player ID is kept in the ZDO, so the rider's client
 * claims ownership and drives the porter.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace UterPorter
{
    /// <summary>
    /// Picks which lookup Problem uses: Home.TryGet for Home, or the nearest tombstone this player
    /// owns for Grave.
    /// </summary>
    public enum Destination { Home, Grave }

    /// <summary>
    /// A porter for one rider. Walks to the player, seats them with
    /// AttachStart, carries them along a planned route to the destination,
    /// then walks off and vanishes.
    /// </summary>
    public class Uter : MonoBehaviour
    {
        /// <summary>
        /// ZDO key for the rider's player ID, so every client's copy of the porter can answer
        /// IsFor.
        /// </summary>
        const string ZdoRider = "uter_rider";

        /// <summary>
        /// Each porter adds itself in Awake and removes itself in OnDestroy.
        /// </summary>
        public static readonly List<Uter> All = new List<Uter>();
        /// <summary>Set just before the porter is spawned; picked up in Start.</summary>
        public static Destination? Pending;

        /// <summary>
        /// Found by reflection with the exact (float, Vector3, float, bool) signature. If the
        /// lookup fails, DriveMovement never reports arrival and does no steering, so each GoTo
        /// ends by teleporting.
        /// </summary>
        static readonly MethodInfo MoveTo = AccessTools.Method(typeof(BaseAI), "MoveTo",
            new[] { typeof(float), typeof(Vector3), typeof(float), typeof(bool) });

        ZNetView _nview;
        Character _character;
        BaseAI _ai;
        Transform _seat;
        /// <summary>
        /// Set in Start to 30 seconds after spawn. Update calls Leave once this has passed and no
        /// job is running.
        /// </summary>
        float _leaveAt;
        bool _carrying;
        bool _leaving;
        /// <summary>
        /// A value of -1 means no saved speed, and ReleaseRider restores the speed only when this
        /// is positive.
        /// </summary>
        float _normalRunSpeed = -1f;

        Coroutine _job;
        /// <summary>
        /// Raised by each StartJob. A RunJob holding an older number stops the next time it
        /// resumes.
        /// </summary>
        int _jobGen;
        /// <summary>
        /// A null target means stand still. _arrived is set by DriveMovement and polled by GoTo.
        /// _moveDist is the arrival radius.
        /// </summary>
        Vector3? _moveTarget;
        bool _arrived;
        float _moveDist = 1.5f;
        const float StuckSeconds = 6f;
        float _nextJumpCheck;
        float _stillSince;
        Vector3 _lastMovePos;
        float _nextGrumble;
        /// <summary>
        /// Starts far in the past so the first jump line is not blocked by the 40-second gap.
        /// </summary>
        float _lastJumpLine = -999f;

        public void SetRider(Player p)
        {
            // Written only with a valid view and a live player; otherwise RiderId stays 0.
            if (_nview && _nview.IsValid() && p) _nview.GetZDO().Set(ZdoRider, p.GetPlayerID());
        }

        /// <summary>
        /// Returns 0 when there is no valid view or no rider has been stored.
        /// </summary>
        long RiderId => _nview && _nview.IsValid() ? _nview.GetZDO().GetLong(ZdoRider, 0) : 0;
        public bool IsFor(Player p) => p && RiderId == p.GetPlayerID();

        void Awake()
        {
            _nview = GetComponent<ZNetView>();
            _character = GetComponent<Character>();
            _ai = GetComponent<BaseAI>();
            All.Add(this);
        }

        void OnDestroy()
        {
            All.Remove(this);
            // ReleaseRider detaches the local player if attached, so they are not left on a
            // destroyed seat.
            if (_carrying) ReleaseRider();
        }

        void Start()
        {
            if (_character) _character.m_name = Plugin.PorterName.Value;
            // Set on every client's copy, owner or not.
            _leaveAt = Time.time + 30f;

            // Only the owner consumes Pending. It is cleared at once, so only the first porter
            // started after it was set gets the destination.
            if (!_nview || !_nview.IsValid() || !_nview.IsOwner()) return;

            var to = Pending;
            Pending = null;
            // With no destination and no stored rider, the porter disappears at once. With a
            // stored rider it stays until the _leaveAt timeout.
            if (to.HasValue) StartCoroutine(BeginSoon(to.Value));
            else if (RiderId == 0) Vanish();
        }

        IEnumerator BeginSoon(Destination to)
        {
            yield return new WaitForSeconds(0.5f);
            Say(Pick(Lines.Hello));
            Begin(to);
        }

        void Update()
        {
            if (!_nview || !_nview.IsValid()) return;
            // A non-owner acts only if the local player is its rider. It then takes ownership and
            // runs the ride logic this same frame.
            if (!_nview.IsOwner())
            {
                if (!IsFor(Player.m_localPlayer)) return;
                _nview.ClaimOwnership();
            }
            UpdateRide();
            // Leave is guarded by _leaving, so reaching this line again later does nothing.
            if (_job == null && Time.time > _leaveAt) Leave();
        }

        /// <summary>Start carrying the local player somewhere.</summary>
        public void Begin(Destination to)
        {
            // The rider is always the local player of the client running this, whoever spawned the
            // porter.
            var player = Player.m_localPlayer;
            if (!player) return;
            SetRider(player);
            // Cleared so that the Leave calls below, or at the end of the job, can run for this
            // ride.
            _leaving = false;

            var problem = Problem(player, to, out var dest);
            if (problem != null)
            {
                Say(problem);
                Leave();
                return;
            }

            StartJob(RideJob(player, dest, to));
        }

        static string Problem(Player player, Destination to, out Vector3 dest)
        {
            dest = Vector3.zero;
            // Refuses positions above y 3000, for the player here and for the gravestone below.
            if (player.transform.position.y > 3000) return "Not down here. Get us outside first.";
            if (player.IsAttached()) return "You're already sat on something.";

            if (to == Destination.Home)
            {
                if (!Home.TryGet(player, out dest)) return "Home? You haven't got a bed. Sleep in one, or tell me \"this is home\" somewhere.";
            }
            else
            {
                if (!NearestGrave(player, out dest)) return "You've no gravestone out there. Lucky you.";
                if (dest.y > 3000) return "Your gravestone's down in a dungeon. I'm not running you down there.";
            }
            // Compared horizontally, so a target 6 m away across but 20 m higher still counts as
            // already there.
            if (Vector3.Distance(Flat(player.transform.position), Flat(dest)) < 10f)
                return to == Destination.Grave ? "Your gravestone's right here." : "We're already home.";
            return null;
        }

        /// <summary>The closest gravestone this player owns.</summary>
        static bool NearestGrave(Player player, out Vector3 pos)
        {
            pos = Vector3.zero;
            if (ZDOMan.instance == null) return false;
            var all = new List<ZDO>();
            int index = 0;
            // Repeats the iterative call until it reports completion, so all tombstones are
            // gathered within this one call.
            while (!ZDOMan.instance.GetAllZDOsWithPrefabIterative("Player_tombstone", all, ref index)) { }

            long me = player.GetPlayerID();
            var mine = all.Where(z => z != null && z.GetLong(ZDOVars.s_owner, 0) == me).ToList();
            // Nearest by full 3D distance. With no owned stones, FirstOrDefault gives null and the
            // method returns false.
            var best = mine.OrderBy(z => Vector3.Distance(z.GetPosition(), player.transform.position)).FirstOrDefault();
            if (best == null) return false;
            pos = best.GetPosition();
            return true;
        }

        IEnumerator RideJob(Player player, Vector3 dest, Destination to)
        {
            string where = to == Destination.Home ? "home" : "your gravestone";

            // Walks to where the player stood when this step began, stopping within 1.5 m.
            yield return GoTo(player.transform.position, 1.5f);
            // Aborts if the player has gone, died or got onto something else while the porter
            // walked over.
            if (!player || player.IsDead() || player.IsAttached()) { Leave(); yield break; }

            transform.rotation = Quaternion.LookRotation(Flat(dest - transform.position).normalized);
            // The seat offset is read from config again for each ride.
            Seat.localPosition = new Vector3(0, Plugin.SeatHeight.Value, -Plugin.SeatBehind.Value);

            // _carrying is set only after attaching, so ReleaseRider and UpdateRide act only once
            // the player is seated.
            player.AttachStart(Seat, gameObject, true, false, false, "attach_lox", new Vector3(0f, 0.3f, -1f), null);
            _carrying = true;

            if (_character)
            {
                // The speed is saved before scaling so ReleaseRider can restore it. The boost has
                // a floor of 0.5: a setting of 0.2 gives 0.5x speed, and 1.5 gives 1.5x.
                _normalRunSpeed = _character.m_runSpeed;
                _character.m_runSpeed *= Mathf.Max(0.5f, Plugin.SpeedBoost.Value);
            }

            Plugin.ShowMessage("Press Jump to climb off.");
            Grumble(Lines.PickUp);

            var route = new RoutePlanner.Result();
            // The planner writes into route. If Plan returns an iterator, RunJob runs it as a
            // nested step, so route is read only after planning ends.
            yield return RoutePlanner.Plan(transform.position, dest, route);
            Plugin.Log.LogInfo($"Route to {where}: {(route.Found ? $"{route.Path.Count} waypoints" : "none found")}");

            int next = 0;
            int noProgress = 0;
            int replans = 0;
            while (_carrying)
            {
                if (!player || player.IsDead() || !player.IsAttached()) break;

                // Checked before route.Found, so a rider already within 8 m is dropped off even
                // when no route was found.
                if (Vector3.Distance(Flat(transform.position), Flat(dest)) < 8f)
                {
                    Say(to == Destination.Home ? Pick(Lines.Home) : Pick(Lines.Grave));
                    ReleaseRider();
                    Leave();
                    yield break;
                }

                if (!route.Found)
                {
                    Say("I can't find a way to " + where + " over land from here. You'll have to swim or sail for it.");
                    ReleaseRider();
                    Leave();
                    yield break;
                }
                if (Time.time >= _nextGrumble) Grumble(Lines.Riding);

                // Skips waypoints already within 5 m but never passes the last one. For example,
                // with Path[1] 3 m away and Path[2] 12 m away, next moves on to 2.
                while (next < route.Path.Count - 1 &&
                       Vector3.Distance(Flat(transform.position), Flat(route.Path[next])) < 5f)
                    next++;

                var point = route.Path[Mathf.Min(next, route.Path.Count - 1)];

                // Did walking to this point actually get us anywhere?
                var before = transform.position;
                yield return GoTo(point, 3f);

                // A leg counts as progress only if the porter moved more than 2 m horizontally.
                // Two stalled legs in a row, for example 1.5 m each, trigger a replan.
                if (Vector3.Distance(Flat(before), Flat(transform.position)) > 2f)
                {
                    noProgress = 0;
                    continue;
                }
                if (++noProgress < 2) continue;

                // Stuck: see where the way actually is, from here.
                if (++replans > 3)
                {
                    Say("I'm stuck, I can't get past here. Off you get.");
                    ReleaseRider();
                    Leave();
                    yield break;
                }
                route = new RoutePlanner.Result();
                yield return RoutePlanner.Plan(transform.position, dest, route);
                next = 0;
                noProgress = 0;
            }

            // The loop was left through a break with the player still seated, so the player is
            // gone, dead or detached, and the ride ends early.
            if (_carrying)
            {
                Say(Pick(Lines.OffEarly));
                ReleaseRider();
            }
            Leave();
        }

        /// <summary>
        /// Created once as a child, so it is reused across rides and destroyed with the porter.
        /// </summary>
        Transform Seat
        {
            get
            {
                if (_seat) return _seat;
                _seat = new GameObject("uter_seat").transform;
                _seat.SetParent(transform, false);
                _seat.localRotation = Quaternion.identity;
                return _seat;
            }
        }

        /// <summary>
        /// Runs every frame from Update on the owning client. Jump or JoyJump lets the rider off,
        /// and Leave then replaces the ride job.
        /// </summary>
        void UpdateRide()
        {
            if (!_carrying) return;
            var player = Player.m_localPlayer;
            if (!player || player.IsDead()) { ReleaseRider(); Leave(); return; }

            if (ZInput.GetButtonDown("Jump") || ZInput.GetButtonDown("JoyJump"))
            {
                Say(Pick(Lines.OffEarly));
                ReleaseRider();
                Leave();
            }
        }

        /// <summary>
        /// Safe to call more than once because of the _carrying flag. It detaches only the local
        /// player, who is the rider on the owning client.
        /// </summary>
        void ReleaseRider()
        {
            if (!_carrying) return;
            _carrying = false;
            if (_character && _normalRunSpeed > 0f) _character.m_runSpeed = _normalRunSpeed;
            _normalRunSpeed = -1f;

            var player = Player.m_localPlayer;
            if (player && player.IsAttached()) player.AttachStop();
        }

        /// <summary>
        /// The guard means the farewell is said once. StartJob cancels whatever job was running,
        /// including a ride.
        /// </summary>
        void Leave()
        {
            if (_leaving) return;
            _leaving = true;
            Say(Pick(Lines.Farewell));
            StartJob(LeaveJob());
        }

        /// <summary>
        /// Walks up to six legs of 20 m, within 30 seconds, stopping early once over 45 m from the
        /// player. It vanishes in every case.
        /// </summary>
        IEnumerator LeaveJob()
        {
            // Walks away from the player in legs until out of range, then vanishes.
            float giveUp = Time.time + 30f;
            for (int leg = 0; leg < 6 && Time.time < giveUp; leg++)
            {
                var player = Player.m_localPlayer;
                if (!player || Vector3.Distance(transform.position, player.transform.position) > 45f) break;

                var away = Flat(transform.position - player.transform.position);
                // When standing on the player's spot, the porter heads behind the player instead.
                if (away.sqrMagnitude < 0.01f) away = -player.transform.forward;
                var p = transform.position + away.normalized * 20f;
                if (Heightmap.GetHeight(p, out float gy)) p.y = gy;

                yield return GoTo(p, 3f);
            }
            Vanish();
        }

        /// <summary>
        /// Takes ownership before destroying through the network view. Without a valid view it
        /// destroys only the local object.
        /// </summary>
        void Vanish()
        {
            ReleaseRider();
            if (_nview && _nview.IsValid())
            {
                if (!_nview.IsOwner()) _nview.ClaimOwnership();
                _nview.Destroy();
            }
            else Destroy(gameObject);
        }

        void StartJob(IEnumerator routine)
        {
            if (_job != null) StopCoroutine(_job);
            // Clearing the target makes DriveMovement stop the AI until the new job calls GoTo.
            _moveTarget = null;
            int gen = ++_jobGen;
            _job = StartCoroutine(RunJob(routine, gen));
        }

        /// <summary>
        /// A stack runs nested iterators such as GoTo as sub-steps. Other yielded values, like
        /// WaitForSeconds or null, are passed on to Unity. An exception is logged and ends the job.
        /// </summary>
        IEnumerator RunJob(IEnumerator routine, int gen)
        {
            var steps = new Stack<IEnumerator>();
            steps.Push(routine);
            while (steps.Count > 0)
            {
                var head = steps.Peek();
                bool more;
                try
                {
                    more = head.MoveNext();
                }
                catch (System.Exception e)
                {
                    Plugin.Log.LogError("Porter job failed: " + e);
                    break;
                }
                // A step may itself call StartJob, for example RideJob calling Leave. The
                // generation check stops this run at once instead of letting it continue alongside
                // the new job.
                if (gen != _jobGen) yield break;
                if (!more) { steps.Pop(); continue; }

                if (head.Current is IEnumerator nested) steps.Push(nested);
                else
                {
                    yield return head.Current;
                    if (gen != _jobGen) yield break;
                }
            }
            // Only the current job clears _job, so a stale run cannot wipe out its replacement.
            if (gen == _jobGen) _job = null;
        }

        /// <summary>Steers the AI towards the current move target.</summary>
        public void DriveMovement(float dt)
        {
            if (!_ai) return;
            if (_moveTarget == null) { _ai.StopMoving(); return; }

            // Walks only when idle and within 6 m; it runs otherwise, and always while carrying or
            // leaving.
            bool run = Vector3.Distance(Flat(transform.position), Flat(_moveTarget.Value)) > 6f || _carrying || _leaving;
            bool arrived = MoveTo != null && (bool)MoveTo.Invoke(_ai, new object[] { dt, _moveTarget.Value, _moveDist, run });

            var v = _moveTarget.Value - transform.position;
            v.y = 0;
            // A reported arrival is overruled when the target is still beyond the radius plus 0.5
            // m horizontally. For example, with _moveDist 3 and the target 3.8 m away, it keeps
            // pushing forward.
            if (arrived && v.magnitude > _moveDist + 0.5f)
            {
                arrived = false;
                _ai.MoveTowards(v.normalized, run);
            }

            if (arrived) { _arrived = true; _moveTarget = null; _ai.StopMoving(); }
            else JumpIfBlocked();
        }

        IEnumerator GoTo(Vector3 target, float dist)
        {
            // Returns at once if already within dist. Otherwise the time limit is 20 s plus 1.5 s
            // per metre, so a target 40 m away gets 80 s.
            if (Vector3.Distance(Flat(transform.position), Flat(target)) <= dist) yield break;

            _arrived = false;
            _moveDist = dist;
            _moveTarget = target;
            _stillSince = Time.time;
            _lastMovePos = transform.position;

            // Give up if we stop getting closer to the target, or after a time
            // limit that grows with the distance.
            float best = Vector3.Distance(Flat(transform.position), Flat(target));
            float lastProgress = Time.time;
            float giveUp = Time.time + 20f + best * 1.5f;
            while (!_arrived && Time.time - lastProgress < StuckSeconds && Time.time < giveUp)
            {
                float d = Vector3.Distance(Flat(transform.position), Flat(target));
                // Progress means getting more than 0.5 m closer than the best distance so far. Six
                // seconds without progress ends the wait.
                if (d < best - 0.5f) { best = d; lastProgress = Time.time; }
                yield return null;
            }

            // Stuck short of the target: put him on a free spot near it.
            if (!_arrived)
            {
                // Teleports onto the ring at radius max(0.8 × dist, 1). For dist 3 that is 2.4 m,
                // and for dist 1 it is 1 m.
                Teleport(FreeSpotNear(target, Mathf.Max(dist * 0.8f, 1f)));
                _moveTarget = null;
                _ai.StopMoving();
            }
        }

        void Teleport(Vector3 pos)
        {
            // Lifts the position to 0.2 m above the terrain if it is below it. The rigidbody,
            // transform and, for the owner, the ZDO are all moved so they agree.
            if (Heightmap.GetHeight(pos, out float gy) && pos.y < gy) pos.y = gy + 0.2f;

            var body = GetComponent<Rigidbody>();
            if (body)
            {
                body.linearVelocity = Vector3.zero;
                body.position = pos;
            }
            transform.position = pos;
            if (_nview && _nview.IsValid() && _nview.IsOwner()) _nview.GetZDO().SetPosition(pos);
        }

        static int _solidMask = -1;
        /// <summary>
        /// Cached on first use, with -1 marking not yet computed.
        /// </summary>
        static int SolidMask => _solidMask >= 0 ? _solidMask :
            _solidMask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "vehicle");

        /// <summary>
        /// A clear place to stand around <paramref name="target"/>, scanned on
        /// rings at and a little beyond <paramref name="radius"/>. Spots on the
        /// side he came from, closer in and at a height nearer the target's
        /// score best. Falls back to a point on the ground at the radius.
        /// </summary>
        Vector3 FreeSpotNear(Vector3 target, float radius)
        {
            // Angle 0 points from the target back towards the porter.
            var back = Flat(transform.position - target).normalized;
            if (back.sqrMagnitude < 0.01f) back = Vector3.forward;

            Vector3? found = null;
            float bestScore = float.MaxValue;

            foreach (float tryRadius in new[] { radius, radius + 1f, radius + 2f, radius + 3.5f })
            {
                for (int angle = 0; angle < 360; angle += 30)
                {
                    var candidate = target + Quaternion.Euler(0f, angle, 0f) * back * tryRadius;
                    if (Heightmap.GetHeight(candidate, out float gy))
                    {
                        candidate.y = gy + 0.05f;
                        // A spot must be within 4 m of the target's height and have a clear
                        // capsule from 0.5 m to 1.6 m above the ground.
                        if (Mathf.Abs(gy - target.y) <= 4f && !Physics.CheckCapsule(
                            candidate + Vector3.up * 0.5f, candidate + Vector3.up * 1.6f, 0.35f, SolidMask))
                        {
                            // Lower is better. At radius 2 and the same height, angle 0 scores 2,
                            // angle 90 scores 2.9, and angle 0 at radius 3 scores 3.
                            float score = angle * 0.01f + tryRadius + Mathf.Abs(gy - target.y);
                            if (score < bestScore)
                            {
                                bestScore = score;
                                found = candidate;
                            }
                        }
                    }
                }
            }

            if (found.HasValue) return found.Value;

            // The fallback lies on the near side at the radius, never lower than the target.
            var fallback = target + back * radius;
            if (Heightmap.GetHeight(fallback, out float fallbackY))
                fallback.y = Mathf.Max(fallbackY, target.y);
            return fallback;
        }

        void JumpIfBlocked()
        {
            if (Time.time < _nextJumpCheck || !_character) return;
            _nextJumpCheck = Time.time + 0.25f;

            // Movement of more than 0.3 m since the last sample restarts the stall clock.
            if (Vector3.Distance(Flat(transform.position), Flat(_lastMovePos)) > 0.3f)
            {
                _lastMovePos = transform.position;
                _stillSince = Time.time;
            }
            if (!_character.IsOnGround()) return;

            var forward = transform.forward;
            // A wall means the low ray hits within 1.3 m while the high ray is clear for 1.6 m, so
            // the obstacle is low enough to jump.
            bool wall = Physics.Raycast(transform.position + Vector3.up * 0.4f, forward, 1.3f, SolidMask) &&
                        !Physics.Raycast(transform.position + Vector3.up * 1.7f, forward, 1.6f, SolidMask);
            bool stuck = Time.time - _stillSince > 1.2f;
            if (!wall && !stuck) return;

            _character.Jump(true);
            _stillSince = Time.time;
            // After a jump, the next check waits a full second.
            _nextJumpCheck = Time.time + 1.0f;

            // Says a line while carrying, at most once every 40 s and then only half the time.
            if (_carrying && Time.time - _lastJumpLine > 40f && Random.value < 0.5f)
            {
                _lastJumpLine = Time.time;
                Say(Pick(Lines.Jump));
            }
        }

        void Grumble(params string[][] sets)
        {
            // The next grumble is scheduled even when Chatty is off, which keeps RideJob from
            // calling this every pass.
            _nextGrumble = Time.time + Random.Range(25f, 40f);
            if (Plugin.Chatty.Value) Say(Pick(sets));
        }

        string Pick(params string[][] sets)
        {
            // All sets are merged and one line picked uniformly, so larger sets supply more of the
            // picks.
            var all = sets.SelectMany(s => s).ToArray();
            return all[Random.Range(0, all.Length)].Replace("{name}", Plugin.PorterName.Value);
        }

        void Say(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return;
            // Shown as a speech bubble above the porter when chat exists, and always as an
            // on-screen message.
            if (Chat.instance) Chat.instance.SetNpcText(gameObject, Vector3.up * 2.2f, 30f, 10f, "", text, false);
            Plugin.ShowMessage($"{Plugin.PorterName.Value}: {text}");
        }

        /// <summary>
        /// Drops height, so the distances that use it are horizontal only.
        /// </summary>
        static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);
    }
}

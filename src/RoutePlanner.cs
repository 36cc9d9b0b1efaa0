using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UterPorter
{
    /// <summary>
    /// Finds a walkable route between two points with A* over a grid laid over the terrain. Deep
    /// water and lava are avoided, and so are climbs too steep for one step. The result is handed
    /// back as a line of points to walk through.
    /// </summary>
    public static class RoutePlanner
    {
        /// <summary>
        /// Grid size example: points 1000 m apart in x and level in z give w = ceil(1400/8)+1 = 176
        /// and h = ceil(400/8)+1 = 51, or 8976 cells.
        /// </summary>
        public const float Cell = 8f;            // grid spacing in metres
        private const float Margin = 200f;       // how far round the two points the grid extends
        /// <summary>
        /// If this is exceeded the search stops with Found false.
        /// </summary>
        private const int MaxExpansions = 120000;// search limit
        private const float WadeDepth = 0.6f;    // water shallower than this can be waded
        /// <summary>
        /// Scaled by step length in Plan: 6.5 m for a straight step, about 9.2 m for a diagonal.
        /// </summary>
        private const float MaxClimbPerCell = 6.5f; // steepest climb allowed over one cell

        /// <summary>
        /// Clamped to the grid, though with Margin on every side both endpoints always land inside.
        /// </summary>
        private static Vector2Int CellOf(Vector3 p, ref Bounds b) =>
            new Vector2Int(
                Mathf.Clamp(Mathf.RoundToInt((p.x - b.minX) / Cell), 0, b.w - 1),
                Mathf.Clamp(Mathf.RoundToInt((p.z - b.minZ) / Cell), 0, b.h - 1));

        /// <summary>
        /// y is left at 0; callers that need it fill in the ground height.
        /// </summary>
        private static Vector3 Point(Vector2Int c, ref Bounds b) =>
            new Vector3(b.minX + c.x * Cell, 0f, b.minZ + c.y * Cell);

        // Ground height, memoised: an A* run touches most of the grid more than once.
        private static float Height(Vector2Int c, ref Bounds b)
        {
            int key = c.y * b.w + c.x;
            if (b.heights.TryGetValue(key, out float h)) return h;
            Vector3 p = Point(c, ref b);
            if (!Heightmap.GetHeight(p, out h))
                h = b.wg != null ? b.wg.GetHeight(p.x, p.z) : b.water + 1f;
            b.heights[key] = h;
            return h;
        }

        // Deep water or lava.
        private static bool Blocked(Vector2Int c, float ground, ref Bounds b)
        {
            // With water at 30, ground below 29.4 is too deep to wade.
            if (ground < b.water - WadeDepth) return true;
            Vector3 p = Point(c, ref b);
            Heightmap hm = Heightmap.FindHeightmap(p);
            return hm && hm.IsLava(p, WadeDepth);
        }

        /// <summary>
        /// Binary min-heap. The same cell may be pushed several times; Plan skips the stale copies
        /// through its closed set.
        /// </summary>
        private class MinHeap
        {
            private readonly List<(int item, float pri)> _h = new List<(int, float)>();
            public int Count => _h.Count;

            public void Push(int item, float pri)
            {
                _h.Add((item, pri));
                for (int i = _h.Count - 1; i > 0;)
                {
                    int p = (i - 1) / 2;
                    if (_h[p].pri <= _h[i].pri) break;
                    (_h[p], _h[i]) = (_h[i], _h[p]);
                    i = p;
                }
            }

            /// <summary>
            /// Requires Count &gt; 0.
            /// </summary>
            public int Pop()
            {
                int item = _h[0].item;
                // The last entry replaces the root and sifts down.
                _h[0] = _h[_h.Count - 1];
                _h.RemoveAt(_h.Count - 1);
                for (int i = 0;;)
                {
                    int l = i * 2 + 1, r = l + 1, s = i;
                    if (l < _h.Count && _h[l].pri < _h[s].pri) s = l;
                    if (r < _h.Count && _h[r].pri < _h[s].pri) s = r;
                    if (s == i) break;
                    (_h[s], _h[i]) = (_h[i], _h[s]);
                    i = s;
                }
                return item;
            }
        }

        public class Result
        {
            public bool Done;          // the search has finished
            public bool Found;         // and it found a way
            public List<Vector3> Path = new List<Vector3>(); // never empty once found: always ends at the goal
        }

        private struct Bounds
        {
            public float minX, minZ; public int w, h; public float water;
            public WorldGenerator wg;
            // Memoised ground heights, keyed by cell index.
            public Dictionary<int, float> heights;
        }

        /// <summary>
        /// A* over the grid, spread over frames so a long search doesn't hitch. Writes into
        /// <paramref name="result"/> and flags it Done. On failure the result has Found false.
        /// </summary>
        public static IEnumerator Plan(Vector3 from, Vector3 to, Result result)
        {
            var b = default(Bounds);
            b.wg = WorldGenerator.instance;
            b.water = ZoneSystem.instance ? ZoneSystem.instance.m_waterLevel : 30f;
            b.minX = Mathf.Min(from.x, to.x) - Margin;
            b.minZ = Mathf.Min(from.z, to.z) - Margin;
            b.w = Mathf.CeilToInt((Mathf.Abs(from.x - to.x) + Margin * 2) / Cell) + 1;
            b.h = Mathf.CeilToInt((Mathf.Abs(from.z - to.z) + Margin * 2) / Cell) + 1;
            b.heights = new Dictionary<int, float>();

            Vector2Int start = CellOf(from, ref b);
            Vector2Int goal = CellOf(to, ref b);

            var cameFrom = new Dictionary<int, int>();
            var dist = new Dictionary<int, float>();
            int startIdx = start.y * b.w + start.x;
            dist[startIdx] = 0f;

            // A* on (distance so far + straight line to go).
            var open = new MinHeap();
            // Straight-line metres. This never overestimates, because every step costs at least
            // its own length.
            open.Push(startIdx, Vector2Int.Distance(start, goal) * Cell);

            var closed = new HashSet<int>();
            int expansions = 0;
            int found = -1;

            while (open.Count > 0)
            {
                int cur = open.Pop();
                // A cell already expanded through a cheaper entry is skipped here.
                if (!closed.Add(cur)) continue;

                var c = new Vector2Int(cur % b.w, cur / b.w);
                // Any cell within one of the goal counts as arrival, since the path ends at the
                // exact destination anyway.
                if (Mathf.Abs(c.x - goal.x) <= 1 && Mathf.Abs(c.y - goal.y) <= 1)
                {
                    found = cur;
                    break;
                }

                // The yield below hands control back every 2000 expansions and resumes from the
                // same place.
                if (++expansions > MaxExpansions) break;
                if (expansions % 2000 == 0) yield return null;

                float here = Height(c, ref b);

                for (int dx = -1; dx <= 1; dx++)
                    for (int dy = -1; dy <= 1; dy++)
                    {
                        if (dx == 0 && dy == 0) continue;
                        var n = new Vector2Int(c.x + dx, c.y + dy);
                        if (n.x < 0 || n.y < 0 || n.x >= b.w || n.y >= b.h) continue;
                        int ni = n.y * b.w + n.x;
                        if (closed.Contains(ni)) continue;

                        float ground = Height(n, ref b);
                        // Cells touching the goal skip the water, lava and slope checks, so a
                        // destination in such a place can still be reached.
                        bool atTheEnd = Mathf.Abs(n.x - goal.x) <= 1 && Mathf.Abs(n.y - goal.y) <= 1;
                        if (!atTheEnd && Blocked(n, ground, ref b)) continue;

                        float step = (dx != 0 && dy != 0 ? 1.414f : 1f) * Cell;
                        // Too steep for one step: go round instead.
                        float climb = Mathf.Abs(ground - here);
                        if (climb > MaxClimbPerCell * (step / Cell) && !atTheEnd) continue;

                        // Climbing costs extra, and so does ground at or near the waterline.
                        float cost = dist[cur] + step
                                   + climb * 2.5f
                                   + (ground < b.water + 0.3f ? step * 2f : 0f);

                        if (!dist.TryGetValue(ni, out float known) || cost < known)
                        {
                            dist[ni] = cost;
                            cameFrom[ni] = cur;
                            open.Push(ni, cost + Vector2Int.Distance(n, goal) * Cell);
                        }
                    }
            }

            if (found >= 0)
            {
                var idx = new List<int>();
                // Walks back to the start, which is not included. If the start is already next to
                // the goal, the list stays empty.
                for (int i = found; i != startIdx && cameFrom.ContainsKey(i); i = cameFrom[i])
                    idx.Add(i);
                idx.Reverse();

                // Keep every third cell as a waypoint; the destination goes on the end exactly.
                for (int i = 2; i < idx.Count; i += 3)
                {
                    var cc = new Vector2Int(idx[i] % b.w, idx[i] / b.w);
                    Vector3 p = Point(cc, ref b);
                    p.y = Height(cc, ref b); // on the ground
                    result.Path.Add(p);
                }
                // Always last, so a found path is never empty.
                result.Path.Add(to);
                result.Found = true;
            }
            // Set whether or not a way was found, so anyone waiting on Done always sees it finish.
            result.Done = true;
        }
    }
}

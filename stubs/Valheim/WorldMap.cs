// Stand-in for the game's terrain: one fixed world map, like one world seed. Water stands at 30 m;
// the ground is at 40 m but for a lake (20 m within 60 m of x 150, z 0) and a sea strait (0 m where
// 1000 <= x <= 1200); a lava field lies within 30 m of x 0, z 300.
using UnityEngine;

public class Heightmap : Object
{
    static readonly Heightmap s_world = new Heightmap();

    public static bool GetHeight(Vector3 worldPos, out float height)
    {
        height = WorldGenerator.Ground(worldPos.x, worldPos.z);
        return true;
    }

    public static Heightmap FindHeightmap(Vector3 point) => s_world;

    public bool IsLava(Vector3 worldPos, float lavaValue = 0.6f) => Near(worldPos.x, worldPos.z, 0f, 300f, 30f);

    internal static bool Near(float x, float z, float cx, float cz, float radius) => (x - cx) * (x - cx) + (z - cz) * (z - cz) <= radius * radius;
}

public class WorldGenerator
{
    public static WorldGenerator instance;

    public float GetHeight(float wx, float wy) => Ground(wx, wy);

    internal static float Ground(float x, float z)
    {
        if (Heightmap.Near(x, z, 150f, 0f, 60f)) return 20f;
        if (x >= 1000f && x <= 1200f) return 0f;
        return 40f;
    }
}

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    public float m_waterLevel = 30f;
}

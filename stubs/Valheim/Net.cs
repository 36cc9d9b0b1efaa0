// Stand-in for the game's network layer, with one peer that owns every ZDO. ZNet.m_worldUID,
// ZNetScene and ZDOMan.CreateNewZDO are the host's part: the world, its vanilla prefabs and objects.
using System.Collections.Generic;
using UnityEngine;

public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    public long m_worldUID;

    public long GetWorldUID() => m_worldUID;
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public readonly List<GameObject> m_prefabs = new List<GameObject>();

    public GameObject GetPrefab(string name) => m_prefabs.Find(p => p.name == name);
}

/// <summary>Makes its object's ZDO when it wakes; Destroy removes both.</summary>
public class ZNetView : MonoBehaviour
{
    ZDO _zdo;

    void Awake() => _zdo = ZDOMan.instance.CreateNewZDO(transform.position, name.Replace("(Clone)", ""));

    public bool IsValid() => _zdo != null;
    public bool IsOwner() => true;

    public void ClaimOwnership()
    {
    }

    public ZDO GetZDO() => _zdo;

    public void Destroy()
    {
        ZDOMan.instance._zdos.Remove(_zdo);
        _zdo = null;
        Object.Destroy(gameObject);
    }
}

public class ZDO
{
    readonly Dictionary<int, long> _longs = new Dictionary<int, long>();
    Vector3 _position;
    internal string _prefab;

    public void Set(string name, long value) => _longs[name.GetHashCode()] = value;
    public long GetLong(string name, long defaultValue = 0L) => GetLong(name.GetHashCode(), defaultValue);
    public long GetLong(int hash, long defaultValue = 0L) => _longs.TryGetValue(hash, out long v) ? v : defaultValue;
    public Vector3 GetPosition() => _position;
    public void SetPosition(Vector3 pos) => _position = pos;
}

public static class ZDOVars
{
    public static readonly int s_owner = "owner".GetHashCode();
}

public class ZDOMan
{
    public static ZDOMan instance;
    internal readonly List<ZDO> _zdos = new List<ZDO>();

    public ZDO CreateNewZDO(Vector3 position, string prefab)
    {
        var zdo = new ZDO { _prefab = prefab };
        zdo.SetPosition(position);
        _zdos.Add(zdo);
        return zdo;
    }

    /// <summary>Scans a batch of ZDOs a call from index on; true once the scan is done.</summary>
    public bool GetAllZDOsWithPrefabIterative(string prefab, List<ZDO> zdos, ref int index)
    {
        for (int end = Mathf.Min(index + 100, _zdos.Count); index < end; index++)
            if (_zdos[index]._prefab == prefab) zdos.Add(_zdos[index]);
        return index >= _zdos.Count;
    }
}

// Stand-in for the game's characters and their AI. A character walks or runs on the ground where
// its AI heads it; m_walkSpeed, m_health, Damage, HitData.m_damage and m_playerID are the host's part.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    public enum Faction { Players, Dverger }

    public string m_name = "";
    public Faction m_faction;
    public bool m_boss;
    public float m_walkSpeed = 2f;
    public float m_runSpeed = 7f;
    public float m_health = 100f;
    internal Vector3 _moveDir;
    internal bool _run;

    public bool IsOnGround() => true;
    public bool IsDead() => m_health <= 0f;

    // No obstacles stand in the stand-in world, so a jump changes nothing.
    public void Jump(bool force = false)
    {
    }

    /// <summary>A hit as the game delivers it, through the damage RPC.</summary>
    public void Damage(HitData hit) => RPC_Damage(0L, hit);

    [MethodImpl(MethodImplOptions.NoInlining)]
    void RPC_Damage(long sender, HitData hit) => m_health -= hit.m_damage;

    void FixedUpdate()
    {
        if (_moveDir.sqrMagnitude < 0.01f) return;
        Vector3 p = transform.position + _moveDir * ((_run ? m_runSpeed : m_walkSpeed) * Engine.Step);
        if (Heightmap.GetHeight(p, out float ground)) p.y = ground;
        transform.position = p;
        transform.rotation = Quaternion.LookRotation(_moveDir);
    }
}

public class HitData
{
    public float m_damage;
}

public class Player : Character
{
    public static Player m_localPlayer;
    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    public long m_playerID = 1L;
    Transform _attachPoint;
    Vector3 _detachOffset;

    public long GetPlayerID() => m_playerID;
    public bool IsAttached() => _attachPoint;

    public void AttachStart(Transform attachPoint, GameObject colliderRoot, bool hideWeapons, bool isBed, bool onShip,
        string attachAnimation, Vector3 detachOffset, Transform cameraPos)
    {
        _attachPoint = attachPoint;
        _detachOffset = detachOffset;
        transform.position = attachPoint.position;
    }

    /// <summary>Sets the player down on the ground, at the detach offset from the attach point.</summary>
    public void AttachStop()
    {
        if (!_attachPoint) return;
        Vector3 p = _attachPoint.position + _attachPoint.rotation * _detachOffset;
        if (Heightmap.GetHeight(p, out float ground)) p.y = ground;
        transform.position = p;
        _attachPoint = null;
    }

    // Held at the attach point once its carrier has moved.
    void LateUpdate()
    {
        if (_attachPoint) transform.position = _attachPoint.position;
    }
}

public class BaseAI : MonoBehaviour
{
    Character _character;

    void Awake() => _character = GetComponent<Character>();

    void FixedUpdate() => UpdateAI(Engine.Step);

    protected virtual bool UpdateAI(float dt) => true;

    /// <summary>Heads straight for the point; true once within dist of it on the flat.</summary>
    bool MoveTo(float dt, Vector3 point, float dist, bool run)
    {
        var v = point - transform.position;
        v.y = 0f;
        if (v.magnitude <= dist)
        {
            StopMoving();
            return true;
        }
        MoveTowards(v.normalized, run);
        return false;
    }

    public void MoveTowards(Vector3 dir, bool run)
    {
        _character._moveDir = dir;
        _character._run = run;
    }

    public void StopMoving() => _character._moveDir = Vector3.zero;
}

public class MonsterAI : BaseAI
{
    public bool m_enableHuntPlayer = true;
    public bool m_attackPlayerObjects = true;
    public bool m_aggravatable = true;

    // A monster of the stand-in world stands where it is.
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override bool UpdateAI(float dt)
    {
        StopMoving();
        return true;
    }
}

public class CharacterDrop : MonoBehaviour
{
}

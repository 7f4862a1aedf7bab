/*
 * Keeps a list of objects with their top speed, reachable through Useful.UseAmmoTargetsMng;
 * AddTarget hands back each entry's index.
 */
using UnityEngine;
using System.Collections.Generic;

// targets the ammo can aim at: the mission's objects and the resisting wrecks
public class AmmoTargetsManager : MonoBehaviour
{
    public sealed class Target
    {
        public GameObject Obj;
        public float MaxSpeedKmph;
    }

    List<Target> targets = new List<Target>();

    void Awake()
    {
        Useful.UseAmmoTargetsMng = this;
    }

    public int AddTarget(GameObject obj, float maxSpeedKmph)
    {
        targets.Add(new Target { Obj = obj, MaxSpeedKmph = maxSpeedKmph });
        return targets.Count - 1;
    }

    public void RemTarget(int idx)
    {
        // A negative index is ignored; the slot is nulled, not removed, so other indices stay
        // valid.
        if (idx >= 0)
            targets[idx] = null;
    }

    public void ClearAll()
    {
        targets.Clear();
    }
}

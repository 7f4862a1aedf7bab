using UnityEngine;
using System;

/// <summary>
/// Kinematic copy of a vehicle's floor and walls (ProxyCollidersLayer) on which persons and vehicles stand.
/// It moves with the real vehicle's body (LinkedRigid), which gives the velocity of what stands on it.
/// </summary>
public class ProxyColliders : MonoBehaviour
{
    public enum ExtraPivotType
    {
        CargoBay
    }

    // a proxy part copying a real part (e.g. a door's floor): disabled with it
    [Serializable]
    public class ProxyLink
    {
        public Transform Real;
        public GameObject Proxy;
    }

    public const string FuncNameOnOutOfProxyParent = "OnOutOfProxyParent";

    public Rigidbody LinkedRigid;       // the real vehicle's body
    public CargoBay LinkedCargoBay;
    public Transform[] ExtraPivots;     // by ExtraPivotType
    public ProxyLink[] Links;


    // the real vehicle is destroyed: what is parked on it falls off
    public bool IsDisabledByDamage
    {
        get
        {
            Damageable dmg = LinkedRigid.GetComponent<Damageable>();
            return dmg != null && dmg.IsDestroyed;
        }
    }

    public Transform FindExtraPivot(ExtraPivotType type)
    {
        int idx = (int)type;
        return idx < ExtraPivots.Length ? ExtraPivots[idx] : null;
    }

    public void FindProxyLink(Transform part, bool disable)
    {
        foreach (ProxyLink link in Links)
        {
            if (link.Real == part)
                link.Proxy.SetActive(!disable);
        }
    }
}

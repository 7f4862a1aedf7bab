using UnityEngine;
using System;

/// <summary>
/// Kinematic copy of a vehicle's floor and walls (ProxyCollidersLayer) on which persons and vehicles stand.
/// </summary>
public class ProxyColliders : MonoBehaviour
{
    public enum ExtraPivotType
    {
        CargoBay
    }

    public const string FuncNameOnOutOfProxyParent = "OnOutOfProxyParent";

    public Rigidbody LinkedRigid;       // the real vehicle's body
    public CargoBay LinkedCargoBay;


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
        throw new NotImplementedException();
    }

    public void FindProxyLink(Transform part, bool disable)
    {
        throw new NotImplementedException();
    }
}

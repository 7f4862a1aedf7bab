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


    public bool IsDisabledByDamage
    {
        get { throw new NotImplementedException(); }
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

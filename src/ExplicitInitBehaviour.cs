/*
 * Base for behaviours whose setup runs through ExplicitInit; ComparisonFunc orders instances by
 * ascending InitializationOrder.
 */
using UnityEngine;

public abstract class ExplicitInitBehaviour:MonoBehaviour
{
    public int InitializationOrder = 100;
    protected bool initialized=false;

    public abstract void ExplicitInit();

    /// <summary>
    /// Returns -1, 1 or 0, usable as a sort comparison; equal orders tie.
    /// </summary>
    public static int ComparisonFunc(ExplicitInitBehaviour left, ExplicitInitBehaviour right)
    {
        if(left.InitializationOrder<right.InitializationOrder)
        {
            return -1;
        }
        else if(left.InitializationOrder>right.InitializationOrder)
        {
            return 1;
        }

        return 0;
    }
}

/*
 * Colours the cockpit damage-indicator widgets. After base init, it casts the physics system to
 * AircraftPhysics and paints each configured part. SetViewOfDamage repaints all parts for any
 * damage event, except when the type is None or OutRunway.
 */
#region Using Directives

using UnityEngine;

#endregion

public class ScreenDMG : ScreenCockpit
{
    #region Serialized Types

    [System.Serializable]
    public struct ViewDamagedPart
    {
        public Damageable.DamageType DmgType;
        public UIWidget PartWidget;
    }

    #endregion

    #region Serialized Variables

    [Space(5)]
    public ViewDamagedPart[] ViewParts;
    public Color HealthyColor;
    public Color DamagedColor;

    #endregion

    #region Private Variables

    private AircraftPhysics aircraft;

    #endregion

    #region Methods

    public override void ExplicitInit(PhysSystem physSystem)
    {
        base.ExplicitInit(physSystem);
        aircraft = physSystem as AircraftPhysics;
        RefreshViewOfDamagedParts();
    }

    public void SetViewOfDamage(Damageable.DamageData dmgData)
    {
        var dmgType = dmgData.DamageType;
        if (dmgType != Damageable.DamageType.None && dmgType != Damageable.DamageType.OutRunway)
            RefreshViewOfDamagedParts();
    }

	#endregion

    #region Own Methods

    private void RefreshViewOfDamagedParts()
    {
        foreach (var viewDmg in ViewParts)
        {
            // A negative result selects DamagedColor, while zero or above selects HealthyColor.
            float malfunction = aircraft.GetMalfunction(viewDmg.DmgType, 0);
            viewDmg.PartWidget.color = (malfunction >= 0) ? HealthyColor : DamagedColor;
        }
    }

    #endregion
}

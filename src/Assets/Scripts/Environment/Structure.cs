/*
 * Adds signal lights for a structure's bulbs, but only when the time-of-day manager reports low
 * lighting. Each bulb's local position is converted to world space and shifted by the world
 * origin. A bulb whose Size is not positive uses BulbsDefaultSize.
 */
using System;
using UnityEngine;

public class Structure : ExplicitInitBehaviour
{
  [Serializable]
  public sealed class BulbLight
  {
    public Vector3 Location;
    public Color Color = Color.red;
    public Color BackColor = Color.red;
    public float Size = -1;     // will use default
  }

  // ------------------------------------------------------
  // ASSIGNARBLE INSPECTOR

  [Space(5)]
  public BulbLight[] Bulbs;

  public float BulbsDefaultSize = 4f;

  public override void ExplicitInit()
  {
    if (Useful.UseTimeWeatherMng.LowLighting)
    {
      WorldContainer world = Useful.UseWorldContainer;
      Vector3 orig = -world.Origin;
      foreach (BulbLight bulb in Bulbs)
      {
        world.AddSignalLight(transform.TransformPoint(bulb.Location) + orig,
          bulb.Size > 0 ? bulb.Size : BulbsDefaultSize, bulb.Color, bulb.BackColor);
      }
    }
  }
}

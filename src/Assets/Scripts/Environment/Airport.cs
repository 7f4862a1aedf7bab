/*
 * Places an airport's runways and stands and decides when its lights matter. Start looks up this
 * airport's grid object in the parent IslandGrid, runs each runway's one-time init, and records
 * the farthest runway extent from the airport position. Range checks then compare that extent with
 * the horizontal camera distance the grid object last stored. RefreshLights adds one tower light
 * plus every runway light, matching the count from GetTotalNumLights. GetSpecialLocation hands out
 * aircraft stands in turn, and ResetSpecialLocationsIndices starts that cycle over.
 */
using UnityEngine;

public class Airport : MonoBehaviour
{
    // ---------------------------------------------------
    // MANDATORY INSPECTOR ASSIGNMENTS

    [Space(5)]
    public string NameForUI;                    // airport code

    public string NameIconUI;

    public string NameAsIslandGrid;     // used to assign grid

    public string UnlockId;     // Identifier of unlock package

    public Runway[] Runways;

    // calculated definitions

    public enum SpecialLoc
    {
        AircraftStands,
        AircraftTerminal,
        AircraftHangar,
      /// <summary>
      /// Values below VehiclesStands (100) are aircraft locations and take the next aircraft stand;
      /// VehiclesStands and every value after it use the single vehicle stand.
      /// </summary>
      VehiclesStands=100,
        VehiclesFireStation,
        VehiclesFuelDepot,

    }

    // ---------------------------------------------------
    // PRIVATES

    // INSPECTOR ASSIGNMENTS - OPTIONAL

    [Space(5)]
    public Vector3 PosLightTower;

    // CALCULATED PRIVATE

    [Space(5)]
    public float LightsRange = 4000f;

    /// <summary>
    /// Each entry packs local X in x, local Z in y and a yaw offset in degrees in z, as read by
    /// GetSpecialLocation.
    /// </summary>
    [Space(5)]
    public Vector3[] LocAircraftStandsXZRotY;

    [Space(5)]
    public Vector3 LocVehiclesStandsXZRotY;

  private const float SizeTowerLights = 4f;
  static private readonly Color ColorTowerLights = Color.red;

    private float maxExtent;     // max distance from airport position to first points and half lengths of the runways
    /// <summary>
    /// Squared sum of LightsRange and maxExtent, set in Start so LightsCloseFactor needs no square
    /// root.
    /// </summary>
    private float lightsRangeSq;

    private IslandGrid.GridObject gridObj;

    /// <summary>
    /// Next aircraft stand to hand out; it wraps around the array.
    /// </summary>
    private int useIdxLocAircraftStands;

    // ---------------------------------------------------------
    // PROPERTIES

  public float LightsCloseFactor
  {
    // Negative while the camera is within LightsRange of the farthest runway point. For example,
    // LightsRange 4000 and maxExtent 1500 give 5500² = 30,250,000, so a squared distance of
    // 25,000,000 returns -5,250,000.
    get { return gridObj.LastSqDist - lightsRangeSq; }
  }
    /// <summary>
    /// Ground height is taken from the first runway's position lowered by 0.8, so at least one
    /// runway is required.
    /// </summary>
    public float TarmacHeight { get { return (Runways[0].transform.position + Vector3.down * 0.8f).y; } }

    // ---------------------------------------------------------
    // MONOBEHAVIOUR METHODS

    void Start()
    {
      // gridObj must be found here before CheckInRange or LightsCloseFactor are called, since both
      // read its LastSqDist.
      IslandGrid gridComponent = GetComponentInParent<IslandGrid>();
      gridObj = gridComponent.FindGridObject(NameAsIslandGrid);
      Vector3 pos = transform.position;
      foreach (Runway rw in Runways)
      {
        rw.OneTimeInit();
        float halfLen = rw.Length * 0.5f;
        float d0 = (rw.MainDir.FirstPoint.Position - pos).magnitude;
        float d1 = rw.BackDir == null ? 0f : (rw.BackDir.FirstPoint.Position - pos).magnitude;
        // maxExtent only grows, so it ends as the largest of all half lengths and distances to
        // each direction's first point.
        maxExtent = Mathf.Max(new float[] {maxExtent, halfLen, d0, d1 });
      }

        lightsRangeSq = (LightsRange + maxExtent) * (LightsRange + maxExtent);
    }

    // ---------------------------------------------------------
    // PUBLICS

    public void RefreshLights(WorldContainer world)
    {
        world.AddSignalLight(transform.TransformPoint(PosLightTower) - world.Origin, SizeTowerLights, ColorTowerLights, ColorTowerLights);
      foreach(Runway rw in Runways)
        {
            rw.TurnLightsOn(world);
        }
    }

    public bool CheckInRange(float range)
    {
      // Same test as LightsCloseFactor but with a range chosen by the caller.
      return gridObj.LastSqDist <= (range + maxExtent) * (range + maxExtent);
    }

    public int GetTotalNumLights()
    {
        // Starts at 1 for the tower light that RefreshLights adds before the runway lights.
        int num = 1;
      foreach(Runway rw in Runways)
        {
            num += rw.NumTotalLights;
        }

        return num;
    }

    public void ResetSpecialLocationsIndices()
  {
    useIdxLocAircraftStands = 0;
  }

    public void GetSpecialLocation(SpecialLoc loc, out Vector3 pos, out Vector3 eulers)
    {
        Vector3 xzRotY = LocVehiclesStandsXZRotY;
        if (loc < SpecialLoc.VehiclesStands)
        {
            // Needs at least one aircraft stand; the index then wraps, so with 3 stands repeated
            // calls return 0, 1, 2, 0 and so on.
            xzRotY = LocAircraftStandsXZRotY[useIdxLocAircraftStands];
            useIdxLocAircraftStands = (useIdxLocAircraftStands + 1) % LocAircraftStandsXZRotY.Length;
        }
        // The stand's local x/z is converted to world space; its height is then replaced with the
        // tarmac height.
        pos = transform.TransformPoint(new Vector3(xzRotY.x, 0f, xzRotY.y));
        pos.y = TarmacHeight;
        // Only yaw is set: the airport's own Y rotation plus the stand's offset.
        eulers = new Vector3(0f, transform.eulerAngles.y + xzRotY.z, 0f);
    }

    public int IsOwnRunway(Path runwayPath)
    {
        for (int ind = 0; ind < Runways.Length; ind++)
        {
            // A path matches if it is either direction of a runway, and the index of the first
            // match is returned.
            if (Runways[ind].MainDir == runwayPath || Runways[ind].BackDir == runwayPath)
            {
                return ind;
            }
        }

        return -1;
    }


}

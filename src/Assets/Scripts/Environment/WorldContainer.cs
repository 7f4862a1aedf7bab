using UnityEngine;
using System;

/// <summary>
/// Root of the world (floating origin): container position = world position - Origin.
/// </summary>
public class WorldContainer : MonoBehaviour
{
    public Airport[] Airports;
    public IslandGrid Islands;
    public Transform Sea;           // its surface, a flat sea
    public bool TerrainBump;        // the terrain materials' quality
    public int TerrainNumSplats = 2;


    public Vector3 Origin
    {
        get { return transform.position; }
    }


    void Awake()
    {
        Useful.UseWorldContainer = this;
    }

    public Vector3 ConvertToWorldCont(Vector3 worldPos)
    {
        return worldPos - Origin;
    }

    public Vector3 ConvertToWorldSpace(Vector3 containerPos)
    {
        return containerPos + Origin;
    }

    public float GetWaterY(Vector3 worldPos)
    {
        return Sea.position.y;
    }

    public void AddSignalLight(Vector3 containerPos, float size, Color color, Color backColor)
    {
        throw new NotImplementedException();
    }

    // the terrain of the mission's season
    public void InitItemsOnMissionStart(TimeWeatherManager.Season season)
    {
        Islands.SetMaterialsQuality(TerrainBump, TerrainNumSplats, (int)season);
    }
}

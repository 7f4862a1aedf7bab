using UnityEngine;
using System;
using System.Collections.Generic;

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

    // a billboard light: where (in the container), its size and colors (the halo's behind)
    [Serializable]
    public struct SignalLight
    {
        public Vector3 ContainerPos;
        public float Size;
        public Color Color;
        public Color BackColor;
    }

    private readonly List<SignalLight> signalLights = new List<SignalLight>();    // the lights the world shows

    public int NumSignalLights
    {
        get { return signalLights.Count; }
    }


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
        signalLights.Add(new SignalLight { ContainerPos = containerPos, Size = size, Color = color, BackColor = backColor });
    }

    // the terrain of the mission's season; at low light the airports' and the structures' lights
    public void InitItemsOnMissionStart(TimeWeatherManager.Season season)
    {
        Islands.SetMaterialsQuality(TerrainBump, TerrainNumSplats, (int)season);
        signalLights.Clear();
        if (Useful.UseTimeWeatherMng.LowLighting)
        {
            foreach (Airport airport in Airports)
                airport.RefreshLights(this);
        }
        foreach (Structure structure in GetComponentsInChildren<Structure>())
            structure.ExplicitInit();
    }
}

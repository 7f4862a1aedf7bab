// The island world's parts: each island's terrain in three LOD versions on the grid, the terrain materials for each
// season, splats and bump (Resources "Materials/..."), the airports' towers, a mast with bulbs, the HeightGrid over
// the terrain, and the thunder sounds of lightning.
using UnityEngine;

public static partial class Scene
{
    /// <summary>
    /// The LOD child names, in the order TerrainObj creates them and TerrainGridObj reads them
    /// back; adding a name here adds a LOD version to both islands' terrains.
    /// </summary>
    static readonly string[] TerrainLODs = { "LOD0", "LOD1", "LOD2" };

    /// <summary>
    /// Reads objects built before it (World/Islands with its IslandGrid, North and South with their
    /// Airport, World, Managers with its TimeWeatherManager), so it runs after the world in
    /// BuildParts; a missing path makes Find return null and the next GetComponent call throw.
    /// </summary>
    static void BuildIsland()
    {
        GameObject islands = Find("World/Islands");
        IslandGrid grid = islands.GetComponent<IslandGrid>();
        grid.SizeGridCell = 5000f;
        grid.NumDivGrid = 8;
        GameObject north = Find("World/Islands/North"), south = Find("World/Islands/South");
        GameObject northTerrain = TerrainObj(north), southTerrain = TerrainObj(south);
        // Keeps the first two grid objects already on the grid (there must be at least two, or the
        // index throws) and replaces any others with the two islands' terrains, third and fourth.
        grid.GridObjects = new[] { grid.GridObjects[0], grid.GridObjects[1],
            TerrainGridObj("NorthTerrain; 2500; 6000; 20000", northTerrain), TerrainGridObj("SouthTerrain; 2500; 6000; 20000", southTerrain) };
        // GetChild(0) is LOD0, since TerrainObj creates the children in TerrainLODs order; North's
        // Ground comes first.
        grid.TerrainObjects = new[] { north.transform.Find("Ground").gameObject, northTerrain.transform.GetChild(0).gameObject,
                                      southTerrain.transform.GetChild(0).gameObject };
        // Registers 3 seasons × 2 splat counts × 2 qualities = 12 materials; for example, season 2
        // with 1 splat and Bump gives "Materials/Terrain_2_1_Bump".
        for (int season = 0; season < 3; season++)
        {
            for (int splats = 1; splats <= 2; splats++)
            {
                foreach (string quality in new[] { "Bump", "Diffuse" })
                {
                    string name = string.Format("Terrain_{0}_{1}_{2}", season, splats, quality);
                    Resources.Register("Materials/" + name, new Material { name = name });
                }
            }
        }

        north.GetComponent<Airport>().PosLightTower = new Vector3(-200f, 40f, 380f);
        // A box at local y 20 with height 40 spans y 0 to 40, so its top is at the light tower's
        // height of 40 set above; South's tower does the same with 15 and 30.
        Obj("Tower", north, new Vector3(-200f, 20f, 380f)).Add<BoxCollider>(c => c.size = new Vector3(10f, 40f, 10f)).gameObject.layer = Useful.StructuresLayer;
        south.GetComponent<Airport>().PosLightTower = new Vector3(200f, 30f, 160f);
        Obj("Tower", south, new Vector3(200f, 15f, 160f)).Add<BoxCollider>(c => c.size = new Vector3(10f, 30f, 10f)).gameObject.layer = Useful.StructuresLayer;

        // Centred at y 60 with height 120, the mast's collider spans y 0 to 120.
        GameObject mast = Obj("Mast", north, new Vector3(600f, 60f, -600f));
        mast.layer = Useful.StructuresLayer;
        mast.Add<BoxCollider>(c => c.size = new Vector3(4f, 120f, 4f));
        // The first bulb keeps BulbLight's defaults for size and colours; only the second sets
        // them.
        mast.Add<Structure>(s => s.Bulbs = new[] {
            new Structure.BulbLight { Location = new Vector3(0f, 60f, 0f) },
            new Structure.BulbLight { Location = new Vector3(0f, 30f, 0f), Size = 2f, Color = Color.white, BackColor = Color.white } });

        // The mask holds only the terrains layer's bit.
        Obj("HeightGrid", Find("World")).Add<HeightGrid>(h => h.Layers = new LayerMask { value = 1 << Useful.TerrainsLayer });

        Find("Managers").GetComponent<TimeWeatherManager>().ThunderSounds = new[] {
            Thunder("ThunderClose", 1f, 0.5f, 0, 0), Thunder("ThunderFar", 0.8f, 1f, 2, 0) };
    }

    // the island's terrain: its LOD versions (a renderer each), around the island's middle
    static GameObject TerrainObj(GameObject island)
    {
        // Parented to the island at local zero, so each terrain sits at its island's origin.
        GameObject terrain = Obj("Terrain", island);
        foreach (string lod in TerrainLODs)
            Obj(lod, terrain).Add<MeshRenderer>(r => r.sharedMaterial = new Material { name = "Terrain" });
        return terrain;
    }

    static IslandGrid.GridObject TerrainGridObj(string prms, GameObject terrain)
    {
        // Sized from the child count, so every child becomes a LOD version, in creation order.
        GameObject[] lods = new GameObject[terrain.transform.childCount];
        for (int i = 0; i < lods.Length; i++)
            lods[i] = terrain.transform.GetChild(i).gameObject;
        return new IslandGrid.GridObject { Params = prms, LODVersions = lods };
    }

    static TimeWeatherManager.ThunderSound Thunder(string clip, float volume, float buildup, int distFactor, int sideFactor)
    {
        // 132300 samples at 44100 Hz make a 3-second, two-channel clip, not streamed.
        return new TimeWeatherManager.ThunderSound { Clip = AudioClip.Create(clip, 132300, 2, 44100, false), Volume = volume,
                                                     BuildupTime = buildup, DistFactor = distFactor, SideFactor = sideFactor };
    }
}

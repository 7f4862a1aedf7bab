// The scene's world and managers: the main camera, the managers with their data (times of day and the sun, weather
// presets, sounds), the world root with the sea and the islands and their two airports (runways with main and back
// paths, approaches, stands).
using UnityEngine;

public static partial class Scene
{
    /// <summary>
    /// Returns the main camera so BuildWorld can hand it to the IslandGrid.
    /// </summary>
    static Camera BuildCameraAndManagers()
    {
        GameObject camObj = Obj("MainCamera");
        Camera cam = camObj.Add<Camera>(c => c.farClipPlane = 20000f);
        // The near camera starts disabled and draws only the near render layer; FollowCams keeps
        // it and turns it on through EnableDisableNearCamera.
        Camera near = Obj("NearCamera", camObj).Add<Camera>(c => { c.enabled = false; c.cullingMask = 1 << Useful.NearRenderLayer; });
        camObj.Add<FollowCams>(f => f.NearCamera = near);

        GameObject managers = Obj("Managers");
        Light sun = Obj("Sun", managers).Add<Light>();
        managers.Add<TimeWeatherManager>(t =>
        {
            t.Sun = sun;
            t.TimeOfDayPresets = new[] {
                TimeOfDay(1, 0.8f, new Vector3(20f, 100f, 0f)),     // morning
                TimeOfDay(2, 1f, new Vector3(45f, 230f, 0f)),       // afternoon
                TimeOfDay(3, 0.1f, new Vector3(-30f, 0f, 0f)),      // night
                TimeOfDay(4, 0.15f, new Vector3(-20f, 90f, 0f)) };  // clear night
            // Wind strength is (magnitude − 1) / 9, clamped: calm (0,0,2) gives about 0.11 and
            // storm (−7,0,−4), magnitude about 8.06, gives about 0.78. The storm's heading is
            // atan2(−7, −4) ≈ −120°, stored as about 240°. Its Lightning of 0.5 is the only
            // nonzero value, so only it runs strikes, on average every LightningPeriod / 0.5
            // seconds.
            t.WeatherPresets = new[] {
                Weather(1, 0.0004f, 0f, new Vector3(0f, 0f, 2f)),       // calm, from the north
                Weather(2, 0.0008f, 0f, new Vector3(6f, 0f, 6f)),       // windy, from the north-east
                Weather(3, 0.002f, 0.5f, new Vector3(-7f, 0f, -4f)),    // storm
                Weather(4, 0.0002f, 0f, new Vector3(0f, 0f, 1f)),       // clear night
                Weather(100, 0f, 0f, Vector3.forward) };                // MissionsManager.FreeFlightWeatherPresetId
        });
        managers.Add<CommonSFXManager>(s =>
        {
            // Mono, 4410 samples at 44100 Hz: 0.1 s. BuildDamageAndWater appends the crash and
            // water sounds to this array, so it has to run after this method.
            s.SoundEffects = new[] { new CommonSFXManager.SFX { Clip = AudioClip.Create(Useful.ClickButtonSFX, 4410, 1, 44100, false), Volume = 0.6f } };
            s.InsideAttenuationMixer = new UnityEngine.Audio.AudioMixer { name = "Inside" };
        });
        managers.Add<MatManager>();
        managers.Add<AmmoTargetsManager>();
        managers.Add<DamagedPartsManager>();
        return cam;
    }

    static TimeWeatherManager.TimeOfDayPreset TimeOfDay(int id, float light, Vector3 sunEulers)
    {
        return new TimeWeatherManager.TimeOfDayPreset { UniqueId = id, LightIntensity = light, SunEulers = sunEulers };
    }

    static TimeWeatherManager.WeatherPreset Weather(int id, float fog, float lightning, Vector3 wind)
    {
        return new TimeWeatherManager.WeatherPreset { UniqueId = id, FogDensity = fog, Lightning = lightning, WindForce = wind };
    }

    // World root (floating origin) > IslandGrid > airports, each on its ground (the island's LOD object).
    static void BuildWorld(Camera mainCamera)
    {
        GameObject world = Obj("World");
        GameObject sea = Obj("Sea", world);
        sea.layer = Useful.WaterLayer;
        sea.Add<BoxCollider>(c => { c.isTrigger = true; c.size = new Vector3(100000f, 1f, 100000f); c.center = Vector3.down * 0.5f; });
        GameObject islands = Obj("Islands", world);

        GameObject north = Obj("North", islands, new Vector3(0f, 12f, 0f));
        // Each runway's main name times ten is its heading: 09 at 90°, 14 at 140°, 18 at 180°.
        Airport northAirport = AirportObj(north, "NORTH FIELD", "North", "AirportNorth",
            RunwayObj(north, "09", "27", Vector3.zero, 90f, 2400f),
            RunwayObj(north, "14", "32", new Vector3(500f, 0f, 700f), 140f, 1800f));
        northAirport.LocAircraftStandsXZRotY = new[] { new Vector3(-300f, 300f, 180f), new Vector3(-250f, 300f, 180f), new Vector3(-200f, 300f, 180f) };
        northAirport.LocVehiclesStandsXZRotY = new Vector3(-120f, 320f, 90f);

        GameObject south = Obj("South", islands, new Vector3(7000f, 4f, -5000f));
        Airport southAirport = AirportObj(south, "SOUTH BAY", "South", "AirportSouth",
            RunwayObj(south, "18", "36", Vector3.zero, 180f, 1600f));
        southAirport.LocAircraftStandsXZRotY = new[] { new Vector3(150f, 200f, -90f), new Vector3(150f, 240f, -90f) };
        southAirport.LocVehiclesStandsXZRotY = new Vector3(160f, 120f, -90f);

        // The Ground child exists only once AirportObj has run for that island.
        GameObject northGround = north.transform.Find("Ground").gameObject;
        IslandGrid grid = islands.Add<IslandGrid>(g =>
        {
            g.MainCamera = mainCamera;
            g.NameBaseTerrainMaterial = "Terrain";
            // Only the north ground is listed as a terrain object, while both grounds are grid
            // objects.
            g.TerrainObjects = new[] { northGround };
            g.GridObjects = new[] { GridObj("North; 12000", northGround), GridObj("South; 12000", south.transform.Find("Ground").gameObject) };
        });
        // The sea transform given here is what GetWaterY reads for the water height.
        world.Add<WorldContainer>(w => { w.Airports = new[] { northAirport, southAirport }; w.Islands = grid; w.Sea = sea.transform; });
    }

    static IslandGrid.GridObject GridObj(string prms, GameObject lod)
    {
        // The LOD object's parent is the island, so the center is the island's place under
        // Islands, e.g. (7000, 4, −5000) for the south.
        return new IslandGrid.GridObject { Params = prms, LODVersions = new[] { lod }, CenterLocalPos = lod.transform.parent.localPosition };
    }

    static Airport AirportObj(GameObject airport, string nameUI, string gridName, string unlockId, params Runway[] runways)
    {
        GameObject ground = Obj("Ground", airport);
        ground.layer = Useful.TerrainsLayer;
        // A 5000 m square, 2 m thick, centered 1 m down, so its top lies at the island's height.
        ground.Add<BoxCollider>(c => { c.size = new Vector3(5000f, 2f, 5000f); c.center = Vector3.down; });
        // Named "Terrain" to match the grid's NameBaseTerrainMaterial.
        ground.Add<MeshRenderer>(r => r.sharedMaterial = new Material { name = "Terrain" });
        return airport.Add<Airport>(a => { a.NameForUI = nameUI; a.NameAsIslandGrid = gridName; a.UnlockId = unlockId; a.Runways = runways; });
    }

    // A runway centered at center (0.8 above the tarmac, as its paths), heading the main direction.
    static Runway RunwayObj(GameObject airport, string mainName, string backName, Vector3 center, float heading, float length)
    {
        GameObject rw = Obj("Runway" + mainName, airport, center + Vector3.up * 0.8f, new Vector3(0f, heading, 0f));
        Path main = Obj("Main", rw).Add<Path>();
        Path back = Obj("Back", rw).Add<Path>();
        RunwayPath(main, rw.transform.forward, rw.transform.position, length);
        RunwayPath(back, -rw.transform.forward, rw.transform.position, length);
        // A half-width of 22 m makes the tarmac in BuildDamageAndWater 44 m wide.
        return rw.Add<Runway>(r => { r.MainName = mainName; r.BackName = backName; r.MainDir = main; r.BackDir = back; r.HalfWidth = 22f; });
    }

    // threshold > touchdown point > end; the approach (far > near) joins at the touchdown point
    static void RunwayPath(Path path, Vector3 fwd, Vector3 center, float length)
    {
        // Half a length behind the center: 1200 m for the 2400 m runway. BuildDamageAndWater
        // doubles the distance from the runway to the back path's first point, which gives back
        // the full length.
        Vector3 threshold = center - fwd * (length * 0.5f);
        PathPoint threshPoint = path.AddPoint(threshold, fwd, null, false);
        PathPoint touchdown = path.AddPoint(threshold + fwd * Runway.DistToTouchDownLoc, fwd, threshPoint, false);
        // The end lies on the other path's threshold, since both paths share the center and run
        // opposite ways.
        path.AddPoint(threshold + fwd * length, fwd, touchdown, false);
        // Measured from the threshold, the far point is 6000 m out and 320 m up and the near one
        // 2000 m out and 100 m up. That is a slope of about 3.1° (220 m over 4000 m), then about
        // 2.9° (100 m over 2000 m) down to the threshold.
        PathPoint far = path.AddPoint(threshold - fwd * 6000f + Vector3.up * 320f, fwd, null, false);
        path.AddPoint(threshold - fwd * 2000f + Vector3.up * 100f, fwd, far, false).LinkToPoint(touchdown, false, null);
    }
}

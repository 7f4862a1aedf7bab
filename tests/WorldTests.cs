using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// The island world: the grid's LODs as the camera moves and climbs, the terrain's material, night lights, the height
// grid, lightning's thunder, the generated paths, the sound effects; then the rules they rest on.
public class WorldTests
{
    const string FF = "UI/Menus/FreeFlight/", NorthTerrain = "World/Islands/North/Terrain/";

    /// <summary>
    /// Each action gets its own writer and is checked before the next one runs.
    /// </summary>
    static void Do(params string[] actions)
    {
        foreach (string action in actions)
        {
            StringWriter output = new StringWriter();
            Host.Do(action, output);
            Assert.Equal("", output.ToString());
        }
    }

    // The scene, the start, the menu's clicks and FLY.
    static void Fly(params string[] menuActions)
    {
        Scene.Build();
        EngineLoop.Frames(2);
        Do("click UI/Menus/Tabs/FreeFlight");
        foreach (string action in menuActions)
            Do(action.Contains(" ") ? action : "click " + FF + action);
        Do("click " + FF + "Fly", "frames 2");
    }

    // the active LOD versions' names of North's terrain
    static string Lods()
    {
        // Active names are concatenated, so two active LODs give "LOD0LOD1" and none gives "", and
        // either fails an equality check against a single LOD.
        string active = "";
        foreach (string lod in new[] { "LOD0", "LOD1", "LOD2" })
            active += Scene.Find(NorthTerrain + lod).activeSelf ? lod : "";
        return active;
    }

    static List<PathPoint> Points(Path path)
    {
        List<PathPoint> points = new List<PathPoint> { path.FirstPoint };
        PathPoint point = path.FirstPoint;
        // Only the first segment out is followed. The walk stops at a point with no segment out,
        // or at one already listed, so a closed orbit ends the list instead of looping.
        while (point.SegmentsOut.Length > 0 && !points.Contains(point.SegmentsOut[0].PointEnd))
            points.Add(point = point.SegmentsOut[0].PointEnd);
        return points;
    }

    /// <summary>
    /// Horizontal distance only; y is ignored.
    /// </summary>
    static float HDist(Vector3 a, Vector3 b) { return new Vector2(a.x - b.x, a.z - b.z).magnitude; }

    // each segment climbs or descends within the slope
    static void AssertSlope(List<PathPoint> points, float slope)
    {
        for (int i = 1; i < points.Count; i++)
            Assert.True(Mathf.Abs(points[i].Position.y - points[i - 1].Position.y) <= slope * HDist(points[i].Position, points[i - 1].Position) + 0.5f);
    }

    [Fact]
    public void GridLodsFollowTheCameraAndTheTerrainTheSeason()
    {
        Scene.Build();
        // Set before flying; the material names asserted below follow from these settings and the
        // winter season.
        Useful.UseWorldContainer.TerrainBump = true;
        Useful.UseWorldContainer.TerrainNumSplats = 1;
        EngineLoop.Frames(2);
        Do("click UI/Menus/Tabs/FreeFlight", "click " + FF + "Presets/Morning", "click " + FF + "Params/Items/Winter", "click " + FF + "Fly", "frames 2");
        Assert.Equal("Terrain_2_1_Bump", Scene.Find(NorthTerrain + "LOD2").GetComponent<Renderer>().sharedMaterial.name);
        Assert.Equal("Terrain_2_1_Bump", Scene.Find("World/Islands/North/Ground").GetComponent<Renderer>().sharedMaterial.name);

        Transform cam = Scene.Find("MainCamera").transform;
        // Disabled so the follow camera does not move the camera back from the positions set
        // below.
        cam.GetComponent<FollowCams>().enabled = false;
        Action<Vector3, string> at = (pos, lods) => { cam.position = pos; EngineLoop.Frames(2); Assert.Equal(lods, Lods()); };
        at(new Vector3(100f, 300f, 100f), "LOD0");          // over the island
        at(new Vector3(4000f, 300f, 100f), "LOD1");         // farther in the same cell
        at(new Vector3(12000f, 300f, 100f), "LOD2");        // two cells away
        at(new Vector3(100f, 4000f, 100f), "LOD1");         // above LOD0's altitude
        at(new Vector3(100f, 8000f, 100f), "LOD2");         // above LOD1's altitude
        at(new Vector3(18000f, 9000f, 18000f), "");         // beyond the farthest distance
        at(new Vector3(100f, 300f, 100f), "LOD0");
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void NightPresetLightsTheAirportsAndTheStructures()
    {
        Fly("Presets/Night");
        WorldContainer world = Useful.UseWorldContainer;
        int expected = 2;                                   // the mast's bulbs
        foreach (Airport airport in world.Airports)
            expected += airport.GetTotalNumLights();        // its tower and its runways'
        Assert.Equal(expected, world.NumSignalLights);
        Assert.Empty(EngineLoop.Errors);

        // Fly rebuilds the scene, so the morning preset starts with no lights left over from the
        // night.
        Fly("Presets/Morning");
        Assert.Equal(0, Useful.UseWorldContainer.NumSignalLights);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void HeightGridGivesTheTwoTrianglesUnderAPosition()
    {
        Scene.Build();
        EngineLoop.Frames(2);
        ArrayR<Vector3> vertices = new ArrayR<Vector3>(0);
        ArrayR<int> indices = new ArrayR<int>(0);
        Vector3 pos = new Vector3(-400f, 20f, 800f);        // above North's ground (top at 12)
        // Vertices come out at 12.1, the ground's 12 plus the 0.1 passed, and the corners lie 5·√2
        // ≈ 7.07 away: a square of half side 5.
        Assert.True(Useful.UseHeightGrid.GetTriangles(pos, Vector3.down, 50f, 5f, 0.1f, 0f, vertices, indices));
        Assert.Equal(4, vertices.Count);
        // Two triangles that share the diagonal from 0 to 2.
        Assert.Equal(new[] { 0, 2, 1, 0, 3, 2 }, indices.GetData(true));
        foreach (Vector3 v in vertices)
        {
            Assert.Equal(12.1f, v.y, 3);
            Assert.Equal(5f * Mathf.Sqrt(2f), HDist(v, pos), 3);   // the square's corners around the position
        }
        // Far off every island there are no triangles, and the call returns false.
        Assert.False(Useful.UseHeightGrid.GetTriangles(new Vector3(-20000f, 20f, 0f), Vector3.down, 50f, 5f, 0.1f, 0f, vertices, indices));
    }

    [Fact]
    public void LightningMakesThunder()
    {
        Scene.Build();
        TimeWeatherManager weather = Useful.UseTimeWeatherMng;
        // Min and max are equal, so every strike lands at exactly 6000.
        weather.LightningMinRange = weather.LightningMaxRange = 6000f;  // distance step 3: the far sound, 0.5 s late
        EngineLoop.Frames(2);
        Do("click UI/Menus/Tabs/FreeFlight", "click " + FF + "Presets/Windy", "drag " + FF + "Params/Items/Lightning 60 0",
           "click " + FF + "Fly");
        GameObject thunder = null;
        for (int i = 0; i < 10 && thunder == null; i++)     // the first strike as the mission starts
        {
            EngineLoop.Frame();
            thunder = Scene.Find("World/MissionTemp/Thunder");
        }
        Assert.True(weather.CrtWeather.Lightning > 0f);
        AudioSource sound = thunder.GetComponent<AudioSource>();
        Assert.Equal("ThunderFar", sound.clip.name);        // one step farther than the sound's: lower, quieter
        // Volume is rounded to 3 decimals, while pitch is compared exactly.
        Assert.Equal(new[] { 0.72f, 0.75f }, new[] { (float)Math.Round(sound.volume, 3), sound.pitch });
        Assert.False(sound.isPlaying);
        EngineLoop.Frames(25);
        Assert.False(sound.isPlaying);
        EngineLoop.Frames(10);                              // 0.5 s after the strike
        Assert.True(sound.isPlaying);
        // 3 s at pitch 0.75 lasts 3 / 0.75 = 4 s.
        EngineLoop.Frames(240);                             // the 3 s clip played at 0.75
        // Unity's == is true once the object is destroyed, which Assert.Null would not see.
        Assert.True(thunder == null);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void PathsManagerGeneratesTurnGoToSpiralAndOrbit()
    {
        Scene.Build();
        EngineLoop.Frames(1);
        PathsManager paths = Useful.UsePathsManager;
        Vector3 start = new Vector3(0f, 500f, 0f);

        // a right turn to the east, climbing to 800, after 200 m ahead: on the circle around (1000, 200)
        List<PathPoint> turn = Points(paths.GenerateTurnPath(9001, start, Vector3.forward, 800f, Vector3.right, 1000f, 200f, 0.3f));
        Assert.Equal(start, turn[0].Position);
        PathPoint end = turn[turn.Count - 1];
        Assert.Equal(800f, end.Position.y, 2);
        Assert.True(Vector3.Angle(end.Forward, Vector3.right) < 1f);
        Vector3 center = new Vector3(1000f, 0f, 200f);
        foreach (PathPoint p in turn)
        {
            // Only points on the arc are checked, those past the straight and before the turn
            // ends, each with 0.1 m of margin.
            if (p.Position.z > 200.1f && p.Position.x < 999.9f)
                Assert.Equal(1000f, HDist(p.Position, center), 0);
        }
        AssertSlope(turn, 0.3f);

        // go-to a point heading west, descending
        Vector3 target = new Vector3(3000f, 300f, 4000f);
        List<PathPoint> goTo = Points(paths.GenerateGoToPath(9002, start, Vector3.forward, target, -Vector3.right, 800f, 100f, 0.2f, false));
        Assert.Equal(start, goTo[0].Position);
        Assert.True(Vector3.Distance(target, goTo[goTo.Count - 1].Position) < 0.01f);
        Assert.True(Vector3.Angle(-Vector3.right, goTo[goTo.Count - 1].Forward) < 1f);
        AssertSlope(goTo, 0.2f);

        // a left spiral up to 1500 around (-600, 0)
        List<PathPoint> spiral = Points(paths.GenerateSpiralPath(9003, start, Vector3.forward, 1500f, -1f, 600f, 0f, 0.2f));
        Assert.Equal(1500f, spiral[spiral.Count - 1].Position.y, 2);
        foreach (PathPoint p in spiral)
            Assert.Equal(600f, HDist(p.Position, new Vector3(-600f, 0f, 0f)), 0);
        AssertSlope(spiral, 0.2f);

        // an orbit from the west heading north around (0, 1000, 0): its last point links back onto the circle
        Vector3 orbitCenter = new Vector3(0f, 1000f, 0f);
        Path orbit = paths.GenerateOrbitPathEx(9004, new Vector3(-3000f, 800f, 0f), Vector3.forward, orbitCenter, 1500f, 2000f, 0f, 300f);
        List<PathPoint> loop = Points(orbit);
        PathPoint last = loop[loop.Count - 1], close = last.SegmentsOut[0].PointEnd;
        Assert.Contains(close, loop);
        Assert.Equal(1500f, HDist(close.Position, orbitCenter), 0);
        Assert.Equal(1500f, HDist(last.Position, orbitCenter), 0);
        Assert.Equal(1000f, close.Position.y, 1);
        // The closing segment carries the 300 passed as the last argument.
        Assert.Equal("300", last.SegmentsOut[0].Params[0].Value);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void AnAIAircraftFliesAnOrbit()
    {
        MissionTests.Start(Scene.AIRoutesMission);
        Transform ai = Scene.Find("World/MissionTemp/AIOrbit").transform;
        // The bearing is Atan2(dx, dz) in degrees; DeltaAngle's signed shortest step lets the sum
        // cross the ±180 wrap.
        Func<float> angle = () => Mathf.Atan2(ai.position.x - Scene.OrbitCenter.x, ai.position.z - Scene.OrbitCenter.z) * Mathf.Rad2Deg;
        float turned = 0f, prev = angle();
        for (int i = 0; i < 20; i++)
        {
            Do("frames 300");
            Assert.InRange(HDist(ai.position, Scene.OrbitCenter), 900f, 3100f);     // around the center, on its generated path
            turned += Mathf.DeltaAngle(prev, angle());
            prev = angle();
        }
        Assert.True(turned < -200f);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void SoundEffectsPlayFromTheirParametersAndTheInsideAttenuationMoves()
    {
        Scene.Build();
        GameObject owner = Scene.Obj("Owner");
        owner.SetActive(true);
        EngineLoop.Frames(1);
        CommonSFXManager sfx = Useful.UseSFXManager;
        // The fields are clip; volume; pitch; delay, which here is a delay of 0.5 s.
        sfx.PlaySoundEffect("ClickButton; 0.3; 1.5; 0.5", owner, Vector3.up);
        AudioSource src = owner.transform.Find("OneShotSFX").GetComponent<AudioSource>();
        Assert.Equal(new[] { 0.3f, 1.5f }, new[] { src.volume, src.pitch });
        Assert.Equal(Vector3.up, src.transform.localPosition);
        EngineLoop.Frames(33);                              // 0.5 s late, then 0.1 s at 1.5
        Assert.True(src.isPlaying);
        EngineLoop.Frames(5);
        Assert.False(src.isPlaying);
        // The same OneShotSFX source is reused, so the owner still has a single AudioSource.
        sfx.PlaySoundEffect("ClickButton", owner);          // the clip's own volume and pitch, on the free source
        Assert.Equal(new[] { 0.6f, 1f }, new[] { src.volume, src.pitch });
        Assert.Single(owner.GetComponentsInChildren<AudioSource>());

        float freq;
        for (int i = 0; i < 30; i++)                        // asked each frame, as the person's interaction does
        {
            sfx.TrySetInsideAttenuation(1f, 1f);
            EngineLoop.Frame();
        }
        sfx.InsideAttenuationMixer.GetFloat("LowPassFreq", out freq);
        // For example, with an inside frequency of 2000 the value halfway would be 12000.
        Assert.Equal(Mathf.Lerp(22000f, sfx.InsideLowPassFreq, 0.5f), freq, 0);     // half way in 0.5 s
        // Turning it off restores 22000 after one frame, with no ramp.
        sfx.TrySetInsideAttenuation(false);
        EngineLoop.Frame();
        sfx.InsideAttenuationMixer.GetFloat("LowPassFreq", out freq);
        Assert.Equal(22000f, freq);
        Assert.Empty(EngineLoop.Errors);
    }

    /* Rules
     *******/

    // A grid of its own: cells of 1000 (an odd division made even: -4..3), objects at x, 500 with three LOD versions.
    static IslandGrid OwnGrid(Camera cam, params string[] prms)
    {
        GameObject root = Scene.Obj("OwnGrid");
        GameObject terrain = Scene.Obj("Terrain", root);
        terrain.Add<MeshRenderer>(r => r.sharedMaterial = new Material { name = "Terrain" });
        // NumDivGrid 7 is made even, giving 8: cells -4..3 of 1000, from -4000 to 4000.
        IslandGrid grid = root.Add<IslandGrid>(g => { g.MainCamera = cam; g.SizeGridCell = 1000f; g.NumDivGrid = 7; g.TerrainObjects = new[] { terrain }; });
        grid.GridObjects = Array.ConvertAll(prms, p =>
        {
            string[] items = p.Split(';');
            Vector3 pos = new Vector3(float.Parse(items[1]), 0f, 500f);
            GameObject obj = Scene.Obj(items[0], root, pos);
            GameObject[] lods = { Scene.Obj("L0", obj), Scene.Obj("L1", obj), Scene.Obj("L2", obj) };
            // The distances follow the name and x. "A;500" has none and gives Params "A;".
            string dists = string.Join(";", items, 2, items.Length - 2);
            return new IslandGrid.GridObject { Params = items[0] + ";" + dists, LODVersions = lods, CenterLocalPos = pos };
        });
        return grid;
    }

    static string Active(IslandGrid grid, params string[] names)
    {
        string active = "";
        foreach (string name in names)
        {
            Transform obj = grid.transform.Find(name);
            active += name + ":";
            for (int i = 0; i < 3; i++)
                active += obj.GetChild(i).gameObject.activeSelf ? "L" + i : "";
            active += " ";
        }
        return active.TrimEnd();
    }

    [Fact]
    public void GridCellsAndLodDistances()
    {
        // Reset instead of Build: this grid stands alone, without the island scene.
        EngineLoop.Reset();
        Camera cam = Scene.Obj("Cam").Add<Camera>();
        // without distances the cell's level is the version: A in cell 0, B in 1, C in 2, F in -4 (the grid's edge);
        // with distances, within them: E in cell 0, D with one distance (the others unbounded), G with two
        IslandGrid grid = OwnGrid(cam, "A;500", "B;1500", "C;2500", "F;-3500", "E;300;100;400;9000", "D;-3500;100", "G;1500;100;1200");
        cam.gameObject.SetActive(true);
        grid.gameObject.SetActive(true);
        Assert.Equal(8, grid.NumDivGrid);
        Action<Vector3, string> at = (pos, lods) =>
        {
            cam.transform.position = pos;
            EngineLoop.Frames(1);
            Assert.Empty(EngineLoop.Errors);
            Assert.Equal(lods, Active(grid, "A", "B", "C", "F", "E", "D", "G"));
        };
        // the camera's cell in high detail, the 3x3 around in medium, the rest low; E 206 away, G 1001, D 4000
        at(new Vector3(500f, 50f, 500f), "A:L0 B:L1 C:L2 F:L2 E:L1 D:L2 G:L1");
        // in cell 1, within the area factor of cell 2: both in high detail; E 1551 away, G 350
        at(new Vector3(1850f, 50f, 500f), "A:L1 B:L0 C:L0 F:L2 E:L2 D:L2 G:L1");
        at(new Vector3(1850f, 4000f, 500f), "A:L1 B:L1 C:L1 F:L2 E:L2 D:L2 G:L2");     // above LOD0's altitude
        at(new Vector3(1850f, 6000f, 500f), "A:L2 B:L2 C:L2 F:L2 E:L2 D:L2 G:L2");     // above LOD1's altitude
        Assert.Same(grid.GridObjects[2], grid.FindGridObject("C"));
    }

    [Fact]
    public void PathGeometry()
    {
        // An arc of 22.5 degrees on radius 1000 is ≈ 392.7; a quarter circle (Linear2) is ≈
        // 1570.8.
        Assert.Equal(1000f * Mathf.PI / 8f, GenPathGeom.GetStandardLength(GenPathGeom.StdLenKind.Linear0, 1000f), 1);
        Assert.Equal(1000f * Mathf.PI / 2f, GenPathGeom.GetStandardLength(GenPathGeom.StdLenKind.Linear2, 1000f), 1);
        Assert.Equal(0f, GenPathGeom.ComputeDistToFlat(Vector3.forward, 1000f, 0.3f));
        // The direction's slope of 0.5 is limited to 0.3: 1000·atan(0.3) ≈ 291.5.
        Assert.Equal(1000f * Mathf.Atan(0.3f), GenPathGeom.ComputeDistToFlat(new Vector3(0f, 0.5f, 1f), 1000f, 0.3f), 2);   // the slope limited

        // turns in steps of at most 22.5 degrees on the radius; points' horizontal distances to the next
        ArrayR<GenPointGeom> turn = GenPathGeom.CreateTurnPath(Vector3.zero, Vector3.forward, 0f, Vector3.back, 500f, 0f, float.MaxValue, 0.3f);
        for (int i = 1; i < turn.Count; i++)
        {
            Assert.True(Vector3.Angle(turn[i - 1].V, turn[i].V) <= 22.51f);
            Assert.Equal(HDist(turn[i - 1].P, turn[i].P), turn[i - 1].HDistNext, 2);
        }
        Assert.True(Vector3.Angle(Vector3.back, turn.LastElement.V) < 0.1f);
        Assert.Equal(0f, turn.LastElement.HDistNext);

        // the arrays return to the pool and are given again
        turn.Clear(false, true);
        Assert.Same(turn, GenPathGeom.CreateSpiralPath(Vector3.zero, Vector3.forward, 100f, 1f, 500f, 0f, 0.3f));

        // a climb longer than the turn: straight on until the altitude, within the slope; limited by the overshoot
        ArrayR<GenPointGeom> climb = GenPathGeom.CreateTurnPath(Vector3.zero, Vector3.forward, 2000f, Vector3.right, 500f, 0f, float.MaxValue, 0.3f);
        float hTotal = 0f;
        for (int i = 0; i < climb.Count; i++)
            hTotal += climb[i].HDistNext;
        // Climbing 2000 at a slope of 0.3 needs at least 2000 / 0.3 ≈ 6666.7 m horizontally; 1 m
        // of slack is allowed.
        Assert.True(hTotal >= 2000f / 0.3f - 1f);
        Assert.Equal(2000f, climb.LastElement.P.y);
        ArrayR<GenPointGeom> cut = GenPathGeom.CreateTurnPath(Vector3.zero, Vector3.forward, 2000f, Vector3.right, 500f, 0f, 100f, 0.3f);
        // The overshoot limit of 100 sets the last horizontal step to exactly 100.
        Assert.Equal(100f, HDist(cut.LastElement.P, cut[cut.Count - 2].P), 2);
        Assert.Equal(2000f, cut.LastElement.P.y);

        // go-to: the shortest way: a target straight ahead is reached without turning
        ArrayR<GenPointGeom> ahead = GenPathGeom.CreateGoToPath(Vector3.zero, Vector3.forward, new Vector3(0f, 0f, 3000f), Vector3.forward, 500f, 0f, 0.3f, false);
        foreach (GenPointGeom p in ahead.GetData(true))
            Assert.Equal(0f, p.P.x, 2);
    }
}

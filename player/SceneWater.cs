// The world's surfaces on their layers for damage and water: each runway's tarmac and a control tower (structures),
// a slipway from the north island's east shore down into the sea (terrain, in steps: the colliders are boxes);
// the wrecks' hit collider (water) and the crash and water sounds of the sounds' manager.
using UnityEngine;

public static partial class Scene
{
    public static readonly Vector3 SlipwayTop = new Vector3(2500f, 12f, 320f);     // world: the shore, the slipway going east
    public const float SlipwayStep = 0.25f, SlipwayStepLength = 5f, SlipwayBottom = -3f;   // a 5% slope

    static void BuildDamageAndWater()
    {
        GameObject world = Find("World");
        foreach (Airport airport in world.GetComponent<WorldContainer>().Airports)
            foreach (Runway runway in airport.Runways)
            {
                // the tarmac's top at the ground, 0.8 below the runway's paths
                float length = 2f * Vector3.Distance(runway.transform.position, runway.BackDir.FirstPoint.Position);
                GameObject tarmac = Obj("Tarmac", runway.gameObject, new Vector3(0f, -1.05f, 0f));
                tarmac.layer = Useful.StructuresLayer;
                tarmac.Add<BoxCollider>(c => c.size = new Vector3(2f * runway.HalfWidth, 0.5f, length));
            }

        GameObject north = Find("World/Islands/North");
        GameObject tower = Obj("Tower", north, new Vector3(300f, 15f, 120f));
        tower.layer = Useful.StructuresLayer;
        tower.Add<BoxCollider>(c => c.size = new Vector3(10f, 30f, 10f));

        GameObject slipway = Obj("Slipway", north, SlipwayTop - north.transform.position);
        for (int i = 0; SlipwayTop.y - (i + 1) * SlipwayStep > SlipwayBottom; i++)
        {
            float top = -(i + 1) * SlipwayStep, bottom = SlipwayBottom - SlipwayTop.y;
            GameObject step = Obj("Step" + i, slipway, new Vector3((i + 0.5f) * SlipwayStepLength, (top + bottom) * 0.5f, 0f));
            step.layer = Useful.TerrainsLayer;
            step.Add<BoxCollider>(c => c.size = new Vector3(SlipwayStepLength, top - bottom, 200f));
        }

        GameObject hitCollider = Prefab("Prefabs/Wrecks/WreckHitCollider");
        hitCollider.layer = Useful.WaterLayer;
        hitCollider.Add<BoxCollider>(c => c.size = new Vector3(50f, 1f, 50f));
        Find("Managers").GetComponent<DamagedPartsManager>().PrefabWreckHitCollider = hitCollider;

        CommonSFXManager sounds = Find("Managers").GetComponent<CommonSFXManager>();
        sounds.SoundEffects = Append(sounds.SoundEffects, new CommonSFXManager.SFX { Clip = AudioClip.Create("Crash", 88200, 1, 44100, false), MaxDist = 2000f });
        sounds.SoundEffects = Append(sounds.SoundEffects, new CommonSFXManager.SFX { Clip = AudioClip.Create("WaterImpact", 66150, 1, 44100, false), MaxDist = 1000f });
    }
}

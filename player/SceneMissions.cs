// The missions and what MissionsManager holds: the prefabs, the vehicles' preparation parameters, the unlocks
// (costs encoded), the MENU mission with its aircraft and the FREE-FLIGHT mission's definition.
using System.Collections.Generic;
using UnityEngine;

public static partial class Scene
{
    /// <summary>
    /// Creates the menu and free-flight missions, a kinematic display aircraft, and the
    /// MissionsManager. The manager gets the prefab table, vehicle preparations and unlocks.
    /// Mission objects refer to prefabs by index into mm.Prefabs, so the table's order is part of
    /// the data: Turboprop is at 0 and Person at 8.
    /// </summary>
    static MissionsManager BuildMissions(Vector3 menuAircraftPos)
    {
        GameObject missions = Obj("Missions");
        // The menu mission gets no title and no objects.
        Mission menu = Obj(Mission.UniqueIdMenuMission, missions).Add<Mission>(m =>
        {
            m.MissionCode = Mission.UniqueIdMenuMission;
            m.LockStatus = LockState.Unlocked;
            m.TimeOfDayPreset = m.WeatherPreset = 1;
        });
        Mission freeFlight = Obj(Mission.UniqueIdFreeFlight, missions).Add<Mission>(m =>
        {
            m.MissionCode = Mission.UniqueIdFreeFlight;
            m.MissionTitle = "FREE FLIGHT";
            m.LockStatus = LockState.Unlocked;
            m.TimeOfDayPreset = m.WeatherPreset = 1;
            // The Person object uses prefab index 8, the Person entry in the table below. The user
            // aircraft uses index 0, Turboprop.
            m.MissionObjects = new List<Mission.MsObj> {
                MissionObj(0, "UserAircraft", 0, new Mission.MsParam(Mission.MsTypeParam.UserControlled, "0")),
                MissionObj(1, "Person", 8, new Mission.MsParam(Mission.MsTypeParam.UserControlled, "1"),
                                           new Mission.MsParam(Mission.MsTypeParam.SetInTransport, "0")) };
        });

        // the menu mission's aircraft: the only controllable in the scene, for display
        GameObject menuAircraft = TurbopropShell(Obj("MenuAircraft", null, menuAircraftPos));
        // Being kinematic, the display aircraft is not moved by physics.
        menuAircraft.GetComponent<Rigidbody>().isKinematic = true;

        return Obj("MissionsManager").Add<MissionsManager>(mm =>
        {
            // These two come first; BuildMissionRoutes appends its missions after them.
            mm.Missions = new[] { menu, freeFlight };
            // Eleven entries; reordering them changes what every prefabIdx refers to.
            mm.Prefabs = new[] {
                PrefabData("Turboprop", "Prefabs/Aircraft/", MissionsManager.PrefabType.Aircraft),
                PrefabData("VTOL", "Prefabs/Aircraft/", MissionsManager.PrefabType.Aircraft),
                PrefabData("TiltWing", "Prefabs/Aircraft/", MissionsManager.PrefabType.Aircraft),
                PrefabData("Gunship", "Prefabs/Aircraft/", MissionsManager.PrefabType.Aircraft),
                PrefabData("Truck4x4", "Prefabs/Vehicles/", MissionsManager.PrefabType.Vehicle),
                PrefabData("Flatbed", "Prefabs/Vehicles/", MissionsManager.PrefabType.Vehicle),
                PrefabData("APC", "Prefabs/Vehicles/", MissionsManager.PrefabType.Vehicle),
                PrefabData("Truck8x8", "Prefabs/Vehicles/", MissionsManager.PrefabType.Vehicle),
                PrefabData("Person", "Prefabs/", MissionsManager.PrefabType.Person),
                PrefabData("Package", "Prefabs/Cargo/", MissionsManager.PrefabType.CargoItem),
                PrefabData("PlatformTrailer", "Prefabs/Vehicles/", MissionsManager.PrefabType.Trailer) };
            // Preparations are matched by prefab name, and only the Turboprop lists liveries.
            mm.VehiclesPrep = new[] {
                Prep("Turboprop", 30f, 12f, -6f, 6f, "250; 0.8", 1.4f, 2, CargoFloorLocal, "Grey", "Desert"),
                Prep("VTOL", 18f, 0f, 0f, 0f, "200; 0.7", 1.4f, 0, Vector3.zero),
                Prep("TiltWing", 20f, 6f, -3f, 3f, "220; 0.8", 1.4f, 1, CargoFloorLocal),
                Prep("Gunship", 30f, 0f, 0f, 0f, "280; 0.8", 1.4f, 0, Vector3.zero),
                Prep("Truck4x4", 4.5f, 0f, 0f, 0f, "", 0f, 0, Vector3.zero),
                Prep("Flatbed", 7f, 5f, -2.5f, 2.5f, "", 0f, 0, FlatbedFloorLocal),
                Prep("APC", 6.5f, 0f, 0f, 0f, "", 0f, 0, Vector3.zero),
                Prep("Truck8x8", 10f, 0f, 0f, 0f, "", 0f, 0, Vector3.zero) };
            // Each cost passes through Unlock, which stores it XOR-ed with CostKey.
            mm.Unlocks = new[] {
                Unlock("Gunship", 40), Unlock("APC", 25), Unlock("AirportSouth", 30), Unlock("NightStorm", 15), Unlock("InPerson", 10) };
            mm.InPersonUnlockId = "InPerson";
            mm.FreeFlightWeatherPresetId = 100;
        });
    }

    static Mission.MsObj MissionObj(int id, string description, int prefabIdx, params Mission.MsParam[] prms)
    {
        Mission.MsObj mo = new Mission.MsObj(id, description, prefabIdx);
        mo.Params.AddRange(prms);
        return mo;
    }

    static MissionsManager.PrefabData PrefabData(string name, string folder, MissionsManager.PrefabType type)
    {
        // The asset path is the folder plus the name, e.g. "Prefabs/Aircraft/Turboprop".
        return new MissionsManager.PrefabData { Name = name, AssetName = folder + name, TypePrefab = type };
    }

    /// <summary>
    /// The person pivot is derived from the length and the pivot height. For the Turboprop (30,
    /// 1.4), it is (-3, HumanRadius - 1.4, -7.5). For Truck4x4 (4.5, 0), it is (-3, HumanRadius,
    /// -1.125).
    /// </summary>
    static MissionsManager.VehiclePrepPrms Prep(string name, float length, float cargoSpace, float cargoMin, float cargoMax,
                                                string setInMotion, float pivotAboveGnd, int otherDoor, Vector3 cargoLocal, params string[] liveries)
    {
        return new MissionsManager.VehiclePrepPrms {
            PrefabName = name, Length = length, CargoSpace = cargoSpace, CargoMinLongitude = cargoMin, CargoMaxLongitude = cargoMax,
            Liveries = liveries, PivotPersonLocal = new Vector3(-3f, PersonPhysics.HumanRadius - pivotAboveGnd, -length * 0.25f), PivotCargoLocal = cargoLocal,
            SetInMotionParams = setInMotion, PivotAboveGnd = pivotAboveGnd, OtherDoorOpenInitially = otherDoor,
            CockpitScreensPresets = CockpitScreensPresets() };
    }

    static UnlockAcquisition Unlock(string id, int wings)
    {
        // Every unlock starts locked. For Gunship, Cost holds 40 ^ CostKey, and XOR-ing with the
        // key again returns 40.
        return new UnlockAcquisition { UnlockId = id, LockStatus = LockState.Locked, Cost = wings ^ MissionsManager.CostKey };
    }
}

// ordered: locations, items (up to ItemSatchel labelled "ITEM", up to ItemNetLauncher a vehicle's child item), presets
public enum FFParamType
{
    LocationDefault,
    LocationInFlight,
    LocationAirport,
    LocationRunway,
    LocationEngON,
    LocationEngOFF,
    LocationTransported,

    ItemPlanePackages,
    ItemTruckPackages,
    Item4x4Parachute,
    ItemAPCParachute,
    ItemPlatformTrailer,
    ItemNetLauncher,
    /// <summary>
    /// Order matters: types up to ItemSatchel get the "ITEM" unlock heading through a "&lt;="
    /// comparison.
    /// </summary>
    ItemSatchel,
    ItemLivery,
    ItemAutoPilot,
    ItemAutoReturn,
    ItemSearchCamera,

    PresetWindStrength,
    PresetWindDirection,
    PresetLightningFrequency,
    PresetSeason
}

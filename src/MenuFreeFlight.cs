/*
 * Builds the setup for a free flight. The player chooses aircraft (one to start in and at most one
 * more parked), vehicles and how they travel, a start location with a coded runway choice, a time
 * and weather preset, and custom items, and each choice is stored as FFParam values on the
 * serializable item objects. OneTimeInit has to run before the first OnEnable, because OnEnable
 * and the usage handlers need the manager and the aircraft list it creates. The click and drag
 * handlers change the selections, the highlight transforms and usedAircraft, whose slot 0 is the
 * aircraft the flight starts in. PrepareFreeFlightMission turns those choices into spawn
 * positions, decides which vehicles ride in the cargo and passes everything to the mission.
 */
using UnityEngine;
using System;

public class MenuFreeFlight : MenuBaseMain
{
	public UICheckbox MenuCheckbox;

	[Space(5)]
	public UILabel ParamsCrtName;
	public ParamsContainer[] ParamsContainers;

	[Space(5)]
	public AircraftItem[] AircraftItems;
	[Space(3)]
	public UIButton AircraftStartWith;
	public UIButton AircraftParked;
	public UILabel AircraftParkedLabel;
	public UIButton AircraftNotUsed;
	public Transform HighlightAircraftUsage;
	public Transform MarkerStartAircraft;

	[Space(5)]
	public VehicleItem[] VehicleItems;
	[Space(3)]
	public UIButton VehicleInsideAircraft;
	public UIButton VehicleParked;
	public UILabel VehicleParkedLabel;
	public UIButton VehicleNotUsed;
	public Transform HighlightVehicleUsage;

	[Space(5)]
	public StartLocItem[] StartLocItems;
	[Space(3)]
	public Transform HighlightStartLoc;
	public Transform FirstRunwayBttnsContainer;

	[Space(5)]
	public TimeOfDayItem[] TimeOfDayItems;
	[Space(3)]
	public Transform HighlightTimeOfDay;
	public UISprite WindVectors;
	public float WindVectorsBaseY;
	public float WindVectorsRegularLenInv;
	public float WindVectorsMaxLen;

	[Space(5)]
	public ConfigurableItem[] SystemItems;

	[Space(5)]
	public CustomItem[] CustomItems;

	[Space(5)]
	public GameObject InPersonNote;
	public GameObject EpilepsyNote;

	/// <summary>
	/// Height added above the first point of the approach path when the chosen runway code asks for
	/// an approach start.
	/// </summary>
	public float ApproachAddedAltitude = 400f;
	/// <summary>
	/// Height above the airport's TarmacHeight used for the "HighAbove" start.
	/// </summary>
	public float HighAboveDistGnd = 2900f;

	/// <summary>
	/// Positions in VehicleItems that PrepareFreeFlightMission relies on, so the inspector array
	/// must keep this order and hold at least TotalNumVehicles entries.
	/// </summary>
	private const int Idx4x4      = 0;
	private const int IdxFlatbed  = 1;
	private const int IdxAPC      = 2;
	private const int Idx8x8      = 3;
	/// <summary>
	/// Also halved by UseAircraft (4 &gt;&gt; 1 = 2) to cap how many aircraft can be used at once.
	/// </summary>
	private const int TotalNumVehicles		= 4;

	/// <summary>
	/// Special non-numeric PValues for a start location's first param. Any other non-numeric value
	/// means the aircraft stands with the engine off.
	/// </summary>
	static readonly string StartLocStandsEngON = "StandsEngON";
	static readonly string StartLocHighAbove   = "HighAbove";

	///<summary>
	/// Keeps the references to the most important components in this menu.
	///</summary>
	private bool dataFilled = false;
	/// <summary>
	/// Set by OneTimeInit and used by every unlock check in this menu.
	/// </summary>
	private MissionsManager missionsMng;
	private UIManager uiManager;

	///<summary>
	/// Unified data which describes all the elements from this menu.
	///</summary>
	private AircraftItem selectedAircraft;
	/// <summary>
	/// UseAircraft keeps this list at no more than two entries.
	/// </summary>
	private ArrayR<AircraftItem> usedAircraft; // 0: starting a/c, the others parked ones
	private VehicleItem selectedVehicle;
	private StartLocItem selectedStartLocation;
	private TimeOfDayItem selectedTimeOfDay;
	/// <summary>
	/// The item whose parameter panel is open, or null when the panel is hidden. OnSelectCustomItem
	/// writes the chosen custom item into this item's params.
	/// </summary>
	private ConfigurableItem selectedConfigurable;

	///<summary>
	/// Backup for initial local values in the visible components belonging to this menu.
	///</summary>
	private object crtItemForUnlock;
	/// <summary>
	/// Prefab name of the vehicle last set to ride inside the aircraft. PrepareFreeFlightMission
	/// loads the flatbed or the 8x8 only when its name matches this.
	/// </summary>
	private string vehicleInCargo;
	/// <summary>
	/// Original scales taken in OneTimeInit. SetHighlight and UseAircraft reapply them after
	/// reparenting, because Unity keeps world scale when a transform changes parent, which changes
	/// the local scale.
	/// </summary>
	private Vector3 highlightAircraftUsageLocalScale;
	private Vector3 highlightVehicleUsageLocalScale;
	private Vector3 highlightStartLocLocalScale;
	private Vector3 highlightTimeOfDayLocalScale;
	private Vector3 markerStartAircraftLocalPos;
	private Vector3 markerStartAircraftLocalScale;

	/// <summary>
	/// Set while a select handler calls a usage handler itself. The usage handler then plays no
	/// click sound, does not cycle the parked location, and clears the flag.
	/// </summary>
	private bool programmaticUsageCallback;
	/// <summary>
	/// Original X of the runway button container. OnSelectStartLoc restores it for airports with
	/// more than one runway.
	/// </summary>
	private float firstRnwBttnsContXOffset;

	/// <summary>
	/// Stores the manager references, creates the aircraft list and records the starting local
	/// transforms of the highlights, the marker and the runway container so later reparenting can
	/// restore them.
	/// </summary>
	public void OneTimeInit(UIManager manager)
	{
		missionsMng = manager.MissionsMng;
		uiManager = manager;
		usedAircraft = new ArrayR<AircraftItem>(0, 3);

		this.highlightAircraftUsageLocalScale = HighlightAircraftUsage.localScale;
		this.highlightVehicleUsageLocalScale = HighlightVehicleUsage.localScale;
		this.highlightStartLocLocalScale = HighlightStartLoc.localScale;
		this.highlightTimeOfDayLocalScale = HighlightTimeOfDay.localScale;

		this.markerStartAircraftLocalPos = MarkerStartAircraft.localPosition;
		this.markerStartAircraftLocalScale = MarkerStartAircraft.localScale;

		this.firstRnwBttnsContXOffset = FirstRunwayBttnsContainer.localPosition.x;
	}

	/// <summary>
	/// The heavy data setup runs only on the first activation, guarded by dataFilled. The note
	/// check, the aircraft param refresh and the panel reset run on every activation.
	/// </summary>
	void OnEnable()
	{
		if (!dataFilled)
		{
			// Collects every configurable item so that default custom items further down can write
			// their id into each matching param.
			ArrayR<ConfigurableItem> cfgItems = new ArrayR<ConfigurableItem>(0, 64);

			// aircraft
			foreach (AircraftItem aircraftItem in this.AircraftItems)
			{
				if ( (aircraftItem.Lock != null) &&
					 (missionsMng.CheckSavedUnlockStatus(aircraftItem.UnlockId) == ActionUnlock.Unlocked) ) // ignore WaitingUnlock
				{
					aircraftItem.RemoveLock();
				}
				cfgItems.Add(aircraftItem);
			}

			// Makes the first aircraft the starting one. UseAircraft inserts it at slot 0 of
			// usedAircraft, marks it used and moves the start marker onto its button.
			this.selectedAircraft = AircraftItems[0];
			UseAircraft(FFParamType.LocationInFlight);

			// vehicles
			foreach (VehicleItem vehicleItem in this.VehicleItems)
			{
				if ( (vehicleItem.Lock != null) &&
					 (missionsMng.CheckSavedUnlockStatus(vehicleItem.UnlockId) == ActionUnlock.Unlocked) ) // ignore WaitingUnlock
				{
					vehicleItem.RemoveLock();
				}
				cfgItems.Add(vehicleItem);
			}

			// starting locations
			// first, fetch all the available airports
			Airport[] allAirports = Useful.UseWorldContainer.Airports;

			foreach (StartLocItem slItem in this.StartLocItems)
			{
				// Each start location is linked to the airport that shares its UnlockId.
				// Array.Find leaves Airport null when no airport matches.
				StartLocItem slTemp = slItem;
				slTemp.Airport = Array.Find(allAirports, (Airport a) => {
					return a.UnlockId == slTemp.UnlockId;
				});

				if ( (slItem.Lock != null) &&
					 (missionsMng.CheckSavedUnlockStatus(slItem.UnlockId) == ActionUnlock.Unlocked) ) // ignore WaitingUnlock
				{
					slItem.RemoveLock();
				}
				cfgItems.Add(slItem);
			}
			this.selectedStartLocation = StartLocItems[0];
			SetHighlight(this.selectedStartLocation.Button.transform, HighlightStartLoc, highlightStartLocLocalScale);

			// time and weather
			TimeWeatherManager twMng = Useful.UseTimeWeatherMng;

			foreach (TimeOfDayItem todItem in this.TimeOfDayItems)
			{
				// The wind params get the preset's values as four-decimal strings, the same format
				// OnWeatherSlider writes, so later parsing and sliders start from the preset.
				TimeWeatherManager.WeatherPreset wp = twMng.GetWeatherPreset(todItem.WeatherUniqueId);
				foreach (FFParam prm in todItem.Params)
				{
					if (prm.PType == FFParamType.PresetWindStrength)
					{
						prm.PValue = wp.GetWindStrengthNormalized().ToString("F4");
					}
					else if (prm.PType == FFParamType.PresetWindDirection)
					{
						prm.PValue = wp.GetWindHeading().ToString("F4");
					}
				}

				if ( (todItem.Lock != null) &&
					 (missionsMng.CheckSavedUnlockStatus(todItem.UnlockId) == ActionUnlock.Unlocked) ) // ignore WaitingUnlock
				{
					todItem.RemoveLock();
				}
				cfgItems.Add(todItem);
			}
			this.selectedTimeOfDay = TimeOfDayItems[0];
			SetHighlight(this.selectedTimeOfDay.Button.transform, HighlightTimeOfDay, highlightTimeOfDayLocalScale);

			// configurable system items
			foreach (ConfigurableItem sysItem in this.SystemItems)
			{
				cfgItems.Add(sysItem);
			}

			// customizable additional items
			foreach (CustomItem cItem in this.CustomItems)
			{
				if ( (cItem.Lock != null) &&
					 (missionsMng.CheckSavedUnlockStatus(cItem.UnlockId) == ActionUnlock.Unlocked) ) // ignore WaitingUnlock
				{
					cItem.RemoveLock();
				}

				// An unlocked default custom item is ticked, and its UnlockId goes into the param
				// of the same type on every item collected so far, which includes all aircraft,
				// vehicles, start locations, presets and system items.
				if (cItem.Lock == null && cItem.ToUseByDefault)
				{
					cItem.IsUsed = 1;
					// change local demands for relevant params
					foreach (ConfigurableItem cfgItem in cfgItems)
					{
						FFParam relvtPrm = Array.Find(cfgItem.Params, (FFParam p) => {
							return p.PType == cItem.ItemType;
						});
						if (relvtPrm != null)
						{
							relvtPrm.PValue = cItem.UnlockId;
						}
					}
				}
				else
				{
					cItem.IsUsed = 0;
				}
			}

			this.dataFilled = true;
		}

		// check if to remove the 'In Person' note
		if ( (this.InPersonNote != null) &&
			 ((int)missionsMng.CheckSavedUnlockStatus(missionsMng.InPersonUnlockId) >= (int)MissionsManager.UnlockState.WaitingUnlock) )
		{
			Destroy(this.InPersonNote); // save a little time & energy when the panel wakes up
			this.InPersonNote = null;
		}

		// start aircraft may be controlled, which leads to some param types to always change => update
		this.usedAircraft[0].Params[0].PType = FFParamType.LocationInFlight;
		// the others are parked
		for (int pos = 1; pos < this.usedAircraft.Count; pos++)
		{
			// Re-marks the parked aircraft so that only slot 0 carries LocationInFlight.
			this.usedAircraft[pos].Params[0].PType = FFParamType.LocationAirport;
		}

		// show nothing when first activating this panel
		ShowConfigurableParams (null);
		// Drops any pending unlock left from a previous visit to the panel.
		this.crtItemForUnlock = null;
	}

	/// <summary>
	/// Works from the current selections. It picks the starting location type, position and
	/// rotation, stores them on the aircraft, sorts vehicles into cargo or stands, resets the
	/// airports' special-location indices and customises the mission. The runway index,
	/// usedAircraft slot 0 and the first four VehicleItems are read without bounds checks.
	/// </summary>
	public void PrepareFreeFlightMission(Mission freeFlight)
	{
		Airport startAirport = selectedStartLocation.Airport;

		Vector3 targetPos, targetRot;
		FFParamType targetFFPType;
		// A numeric code selects a runway, its direction and whether the start is an approach, as
		// decoded by ExtractRunwayIndex. Anything else is one of the stand or high-above strings.
		string codedRunwayStr = this.selectedStartLocation.Params[0].PValue;
		bool isBackDir, isApproach;
		int crtRunwayIdx = ExtractRunwayIndex(codedRunwayStr, out isBackDir, out isApproach);
		if (crtRunwayIdx >= 0)
		{
			if (isApproach)
			{
				targetFFPType = FFParamType.LocationInFlight;

				Runway rnw = startAirport.Runways[crtRunwayIdx];
				Path rnwPath = isBackDir ? rnw.BackDir : rnw.MainDir;

				// The runway entry is the first outgoing segment from the first point of the
				// chosen direction's path, and its rotation sets the heading.
				PathSegment rnwEntry = rnwPath.FirstPoint.SegmentsOut[0];
				targetRot = rnwEntry.transform.eulerAngles;

				// Among the segments entering the entry segment's end point, the first one that is
				// not the entry itself is followed backwards through SegmentsIn[0] to a point with
				// no incoming segments. If there is no such segment, the entry segment itself is
				// used.
				PathSegment aproachEntry = rnwEntry;
				foreach (PathSegment seg in rnwEntry.PointEnd.SegmentsIn)
				{
					if (seg != rnwEntry)
					{
						aproachEntry = seg;
						for (; aproachEntry.PointStart.SegmentsIn.Length > 0; )
						{
							aproachEntry = aproachEntry.PointStart.SegmentsIn[0];
						}
						break;
					}
				}

				// Spawns above the start of the approach chain, raised by ApproachAddedAltitude.
				targetPos = aproachEntry.PointStart.Position + (Vector3.up * ApproachAddedAltitude);
			}
			else // on runway
			{
				targetFFPType = FFParamType.LocationRunway;

				Runway rnw = startAirport.Runways[crtRunwayIdx];
				Path rnwPath = isBackDir ? rnw.BackDir : rnw.MainDir;
				PathSegment rnwEntry = rnwPath.FirstPoint.SegmentsOut[0];

				targetRot = rnwEntry.transform.eulerAngles;
				// Places the aircraft at GetPosition(0.1f) on the entry segment, lowered by 0.8
				// units.
				targetPos = rnwEntry.GetPosition(0.1f) + (Vector3.down * 0.8f);
			}
		}
		else if (codedRunwayStr == StartLocHighAbove)
		{
			targetFFPType = FFParamType.LocationInFlight;

			// Centres the aircraft above the airport at TarmacHeight plus HighAboveDistGnd.
			targetPos = startAirport.transform.position;
			targetPos.y = startAirport.TarmacHeight + HighAboveDistGnd;
			// This is the planar direction from the airport's local position back towards its
			// parent's origin.
			Vector3 line2Airprt = -Useful.GetPlanarVector(startAirport.transform.localPosition);
			float angleToForward = Vector3.Angle(Vector3.forward, line2Airprt);
			// Vector3.Angle gives only 0 to 180 degrees, so a negative x mirrors it to 360 minus
			// the angle. For example, a direction of (-1, 0, 0) gives 90, which becomes 270 before
			// Useful.ClampAngle180.
			angleToForward = Useful.ClampAngle180(line2Airprt.x >= 0 ? angleToForward : 360.0f - angleToForward);
			// The integer overload of Random.Range excludes its maximum, so the heading gets a
			// whole-degree offset from -90 to 89.
			targetRot = new Vector3(0.0f, angleToForward + UnityEngine.Random.Range(-90, 90), 0.0f);
		}
		else // aircraft stands
		{
			startAirport.GetSpecialLocation(Airport.SpecialLoc.AircraftStands, out targetPos, out targetRot);

			if (codedRunwayStr == StartLocStandsEngON)
			{
				targetFFPType = FFParamType.LocationEngON;
				// With the engine running, the aircraft is turned 180 degrees around Y from the
				// stand rotation.
				targetRot = new Vector3(targetRot.x, targetRot.y + 180.0f, targetRot.z);
			}
			else
			{
				targetFFPType = FFParamType.LocationEngOFF;
			}
		}

		// start aircraft
		for (int a = 0; a < this.usedAircraft.Count; a++)
		{
			AircraftItem crtAcft = this.usedAircraft[a];
			if (a > 0)
			{
				targetFFPType = FFParamType.LocationAirport;
				// ParkedLocationIndex indexes StartLocItems, and -1 means the start airport.
				int usedIdx = crtAcft.ParkedLocationIndex; // -1 => start airport
				Airport crtAirport = (usedIdx < 0) ? startAirport : (this.StartLocItems[usedIdx].Airport);
				// retrieve the stand
				crtAirport.GetSpecialLocation(Airport.SpecialLoc.AircraftStands, out targetPos, out targetRot);
			}
			crtAcft.Params[0].StoreLocation(targetFFPType, targetPos, targetRot);
		}

		// vehicles...
		// ... inside cargo?
		int insideRes = 0;
		// Cargo limits come from the starting aircraft's prefab. Only vehicles marked used and set
		// to LocationTransported are considered, and one longer than CargoSpace is skipped.
		MissionsManager.VehiclePrepPrms cargoPrms = missionsMng.FindVehiclePrep(
			this.usedAircraft[0].ReliablePrefabName);
		for (int i = 0; i < TotalNumVehicles; i++)
		{
			VehicleItem vhItem = this.VehicleItems[i];
			FFParam transpPrm = vhItem.Params[0];
			if ( (vhItem.IsUsed == true) &&
			     (transpPrm.PType == FFParamType.LocationTransported) )
			{
				string vehPrefab = vhItem.ReliablePrefabName;
				MissionsManager.VehiclePrepPrms vehPrms = missionsMng.FindVehiclePrep(vehPrefab);
				// Half the vehicle's length plus a 0.8 margin. For example, a length of 4.2 gives
				// 2.5, which offsets the vehicle from the cargo edge.
				float halfVhLongitude = (vehPrms.Length + 0.8f) * 0.5f;

				// can it possibly fit into cargo?
				if (cargoPrms.CargoSpace < vehPrms.Length)
				{
					continue;
				}

				// 4x4 & parachuting
				if (i == Idx4x4)
				{
					// A 4x4 with a parachute value sits at the cargo's minimum end (-4). Without
					// one it sits at the maximum end (-3).
					FFParam chutePrm = Array.Find(vhItem.Params, (FFParam p) => {
						return p.PType == FFParamType.Item4x4Parachute;
					});
					if ( (chutePrm != null) && chutePrm.HasValue )
					{
						insideRes = -4;
						transpPrm.PValue = (cargoPrms.CargoMinLongitude + halfVhLongitude).ToString("F1");
					}
					else
					{
						insideRes = -3;
						transpPrm.PValue = (cargoPrms.CargoMaxLongitude - halfVhLongitude).ToString("F1");
					}
					continue;
				}

				// flatbed
				if (i == IdxFlatbed)
				{
					// The flatbed takes the cargo only when it was the last vehicle sent inside,
					// and then it ends the scan. Otherwise the scan goes on for the vehicles after
					// it.
					if (vehicleInCargo == vehPrefab)
					{
						insideRes = 2;
						break;
					}
					else // allow other vehicles to be inside together with flatbed
					{
						continue;
					}
				}

				// APC
				if (i == IdxAPC)
				{
					// When a 4x4 is already loaded, the sign flips to 3 or 4 and the APC takes the
					// opposite end. After -3 (4x4 at the maximum end), the APC is placed at the
					// minimum end.
					if (insideRes < 0) // 4x4 already in
					{
						insideRes = -insideRes;
						// we don't go into details about which parachute
						if (insideRes == 3)
						{
							transpPrm.PValue = (cargoPrms.CargoMinLongitude + halfVhLongitude).ToString("F1");
						}
						else
						{
							transpPrm.PValue = (cargoPrms.CargoMaxLongitude - halfVhLongitude).ToString("F1");
						}
					}
					else
					{
						insideRes = 1;
					}
					continue;
				}

				// 8x8
				if (vehicleInCargo == vehPrefab)
				{
					// The 8x8 takes the cargo only if it was the last vehicle sent inside, and it
					// ends the scan.
					insideRes = 5;
					break;
				}
			}
		}

		// .. if not, nullify the cargo, and use everything as source location
		if (insideRes < 0)
		{
			// A 4x4 loaded alone ends as state 1.
			insideRes = 1;
		}
		// Grows by 5 for each vehicle placed at a stand, across all airports. The first gets no
		// offset, the second 5 units, the third 10.
		float accStandSpacing = 0.0f;
		for (int i = 0; i < TotalNumVehicles; i++)
		{
			VehicleItem vhItem = this.VehicleItems[i];
			if (!vhItem.IsUsed)
			{
				continue;
			}
			FFParam vhTransport = vhItem.Params[0];

			// send vehicle where it belongs
			if (vhTransport.PType == FFParamType.LocationTransported)
			{
				// Turns the cargo state into each vehicle's final mode. Vehicles that stay inside
				// get an empty PValue, except the 4x4 and APC in states 3 and 4, which keep their
				// longitudes. The rest fall back to LocationAirport.
				if (insideRes == 0)
				{
					vhTransport.PType = FFParamType.LocationAirport;
				}
				else if ( (i == Idx4x4) || (i == IdxAPC) )
				{
					if (insideRes == 1)
					{
						vhTransport.PValue = string.Empty;
					}
					else if ( (insideRes == 2) || (insideRes == 5) )
					{
						vhTransport.PType = FFParamType.LocationAirport;
					}
				}
				else if (i == IdxFlatbed)
				{
					if (insideRes == 2)
					{
						vhTransport.PValue = string.Empty;
					}
					else
					{
						vhTransport.PType = FFParamType.LocationAirport;
					}
				}
				else if (i == Idx8x8)
				{
					if (insideRes == 5)
					{
						vhTransport.PValue = string.Empty;
					}
					else
					{
						vhTransport.PType = FFParamType.LocationAirport;
					}
				}
			}

			// The 8x8 always gets a stand location stored, whatever its cargo state.
			if ( (vhTransport.PType == FFParamType.LocationAirport) ||
			     (i == Idx8x8) )
			{
				int usedIdx = vhItem.ParkedLocationIndex; // -1 => start airport
				Airport crtAirport = (usedIdx < 0) ? startAirport : (this.StartLocItems[usedIdx].Airport);
				crtAirport.GetSpecialLocation(Airport.SpecialLoc.VehiclesStands, out targetPos, out targetRot);

				// Shifts sideways, at the stand heading plus 90 degrees, so that vehicles at one
				// stand line up instead of overlapping.
				Vector2 move2side = Useful.RotateVector2D(Vector2.up, targetRot.y + 90.0f);
				targetPos.x += (move2side.x * accStandSpacing);
				targetPos.z += (move2side.y * accStandSpacing);
				accStandSpacing += 5.0f;

				vhTransport.StoreLocation(targetPos, targetRot);
			}
		}

		// finally, take back to the default state the starting runway indices which were
		// interfered by the starting location selection
		foreach (StartLocItem stLoc in StartLocItems)
		{
			stLoc.Airport.ResetSpecialLocationsIndices();
		}

		// The mission gets the time preset, the used aircraft in slot order and all vehicle items.
		freeFlight.CustomizeFreeFlightMission(selectedTimeOfDay, usedAircraft, VehicleItems);
	}

	/// <summary>
	/// Finds the first custom item of the given type. Without a controllable name, it reports the
	/// item's own state, and slider items (IsUsed 2) count as in use. With a name, it looks through
	/// the aircraft and then the vehicles by ReliablePrefabName and checks whether that item's
	/// param of this type holds the custom item's UnlockId.
	/// </summary>
	public bool IsCustomItemInUse(FFParamType itemType, string controllableName)
	{
		CustomItem cItem = Array.Find (this.CustomItems, (CustomItem c) => {
			return (c.ItemType == itemType);
		});
		if (cItem == null)
		{
			return false;
		}

		if (!(string.IsNullOrEmpty(controllableName)))
		{
			ControllableItem itemTest = Array.Find (this.AircraftItems, (ControllableItem c) => {
				return (c.ReliablePrefabName == controllableName);
			});
			if (itemTest == null)
			{
				itemTest = Array.Find (this.VehicleItems, (ControllableItem c) => {
					return (c.ReliablePrefabName == controllableName);
				});
				if (itemTest == null)
				{
					return false;
				}
			}
			FFParam pPrm = Array.Find(itemTest.Params, (FFParam p) => {
				return (p.PType == itemType);
			});
			bool res = ((pPrm != null) && (pPrm.PValue == cItem.UnlockId));
			return res;
		}

		return (cItem.IsUsed > 0);
	}

	/// <summary>
	/// Returns true when there is nothing to unlock, when the pending object is not a BaseItem, or
	/// after a successful unlock. Returns false when the saved status is below WaitingUnlock. The
	/// pending item is cleared in every case.
	/// </summary>
	public bool UnlockCurrentItem()
	{
		if (this.crtItemForUnlock == null)
		{
			Debug.LogWarning ("No item to unlock!?");
			return true;
		}

		bool res = false;
		BaseItem unlockItem = this.crtItemForUnlock as BaseItem;
		if (unlockItem != null)
		{
			// After the lock is removed, the item's own click handler runs, so the item ends up
			// selected as if the player had clicked it, click sound included.
			if ((int)missionsMng.CheckSavedUnlockStatus(unlockItem.UnlockId, true) >= (int)MissionsManager.UnlockState.WaitingUnlock)
			{
				unlockItem.RemoveLock();

				GameObject panelGo = unlockItem.Button.gameObject;

				if (unlockItem is AircraftItem)
				{
					OnSelectAircraft(panelGo);
				}
				else if (unlockItem is VehicleItem)
				{
					OnSelectVehicle(panelGo);
				}
				else if (unlockItem is StartLocItem)
				{
					OnSelectStartLoc(panelGo);
				}
				else if (unlockItem is TimeOfDayItem)
				{
					OnSelectTimeOfDay(panelGo);
				}
				else if (unlockItem is CustomItem)
				{
					OnSelectCustomItem(panelGo);
				}

				res = true;
			}
		}
		else
		{
			Debug.LogWarning("Unlock item not valid!");
			res = true;
		}

		this.crtItemForUnlock = null;
		return res;
	}

	///<<summary>
	/// Aircraft button clicked.
	///</summary>
	void OnSelectAircraft(GameObject sender)
	{
		// Buttons are matched to items through their UIButtonMessage, and clicks on buttons that
		// are not in AircraftItems are ignored.
		UIButtonMessage testButton = sender.GetComponent<UIButtonMessage>();
		AircraftItem ai = Array.Find (this.AircraftItems, (AircraftItem a) => {
			return (a.Button == testButton);
		});
		if (ai != null)
		{
			if (ai.Lock != null)
			{
				int numUnlockPnts;
				missionsMng.FindUnlock(ai.UnlockId, out numUnlockPnts);
				uiManager.ShowMessageUnlock("AIRCRAFT", ai.Name, numUnlockPnts);
				this.crtItemForUnlock = ai;
				ShowConfigurableParams(null);
			}
			else
			{
				this.selectedAircraft = ai;
				// An unused aircraft is made the starting one by calling the usage handler with
				// the programmatic flag. A used one only shows its current mode and its parked
				// label.
				if (!ai.IsUsed)
				{
					this.programmaticUsageCallback = true;
					this.OnAircraftUsage(this.AircraftStartWith.gameObject);
				}
				else
				{
					FFParam aircraftUsagePrm = selectedAircraft.Params[0];
					Transform buttonUsage;
					if (aircraftUsagePrm.PType == FFParamType.LocationInFlight)
					{
						buttonUsage = this.AircraftStartWith.transform;
					}
					else if (aircraftUsagePrm.PType == FFParamType.LocationAirport)
					{
						buttonUsage = this.AircraftParked.transform;
					}
					else
					{
						buttonUsage = this.AircraftNotUsed.transform;
					}
					SetHighlight(buttonUsage, HighlightAircraftUsage, highlightAircraftUsageLocalScale);

					ProcessLocationIndex(ref selectedAircraft.ParkedLocationIndex, AircraftParkedLabel, cycleThrough:false);
				}

				ShowConfigurableParams(ai);
			}

			Useful.PlayClickButtonSound();
		}
	}

	/// <summary>
	/// Handles the start, parked and not-used buttons for the selected aircraft. The highlight
	/// moves to the pressed button even when the mode did not change.
	/// </summary>
	void OnAircraftUsage(GameObject sender)
	{
		if (sender == this.AircraftStartWith.gameObject)
		{
			this.UseAircraft(FFParamType.LocationInFlight);
			ProcessLocationIndex (ref selectedAircraft.ParkedLocationIndex, AircraftParkedLabel, cycleThrough:false);
		}
		else if (sender == this.AircraftParked.gameObject)
		{
			// Pressing Parked again on an aircraft that is already parked makes UseAircraft return
			// false. The press then cycles ParkedLocationIndex to the next start location.
			bool usageChanged = this.UseAircraft(FFParamType.LocationAirport);
			ProcessLocationIndex (ref selectedAircraft.ParkedLocationIndex, AircraftParkedLabel, 
			                      cycleThrough:(usageChanged || programmaticUsageCallback) ? false : true);
		}
		else if (this.UseAircraft(FFParamType.LocationDefault))
		{
			this.ShowConfigurableParams(null);
		}

		// highlight selected usage
		SetHighlight(sender.transform, HighlightAircraftUsage, highlightAircraftUsageLocalScale);
		if (this.programmaticUsageCallback)
		{
			this.programmaticUsageCallback = false;
		}
		else
		{
			Useful.PlayClickButtonSound();
		}
	}

	/// <summary>
	/// Returns false when the aircraft already has the requested mode. Otherwise it updates
	/// usedAircraft, keeping the starting aircraft at slot 0 with LocationInFlight, and returns
	/// true.
	/// </summary>
	bool UseAircraft(FFParamType usage)
	{
		AircraftItem readyAircraft = this.selectedAircraft;
		FFParam acUsagePrm = readyAircraft.Params[0];
		if (acUsagePrm.PType == usage)
		{
			return false;
		}

		// Removing an aircraft promotes whichever entry is now first to the starting one. This
		// relies on at least one aircraft staying in the list.
		if (usage == FFParamType.LocationDefault)
		{
			acUsagePrm.PType = FFParamType.LocationDefault;
			if (readyAircraft.IsUsed)
			{
				readyAircraft.IsUsed = false;
				this.usedAircraft.RemByValue(readyAircraft, ArrayR<AircraftItem>.Occurence.FirstOnly);
				this.usedAircraft[0].Params[0].PType = FFParamType.LocationInFlight;
			}
		}
		else
		{
			if (usage == FFParamType.LocationInFlight)
			{
				// The previous starting aircraft is demoted to parked.
				if (this.usedAircraft.Count > 0)
				{
					this.usedAircraft[0].Params[0].PType = FFParamType.LocationAirport;
				}
				this.usedAircraft.Insert(readyAircraft, 0);
			}
			else
			{
				// Parking the starting aircraft swaps the roles. For example, [A start, B parked]
				// with A parked becomes [B start, A parked].
				this.usedAircraft.RemByValue(readyAircraft, ArrayR<AircraftItem>.Occurence.FirstOnly);
				this.usedAircraft[0].Params[0].PType = FFParamType.LocationInFlight;
				this.usedAircraft.Insert(readyAircraft, 1);
			}

			// honour the limit of aircraft to be flown
			while (usedAircraft.Count > (TotalNumVehicles >> 1))
			{
				// Enforces the cap of two. For example, [A, B] with C started becomes [C, A, B],
				// and B, at index 2, is marked unused and dropped.
				AircraftItem remAc = this.usedAircraft[2];
				remAc.IsUsed = false;
				remAc.Params[0].PType = FFParamType.LocationDefault;
				this.usedAircraft.RemAt(2);
			}

			acUsagePrm.PType = usage;
			readyAircraft.IsUsed = true;
		}

		// show 'NOW PARKED AT' marker
		this.MarkerStartAircraft.parent = this.usedAircraft[0].Button.transform;
		// Restores the marker's own local position and scale after moving it under the starting
		// aircraft's button.
		this.MarkerStartAircraft.localPosition = this.markerStartAircraftLocalPos;
		this.MarkerStartAircraft.localScale = this.markerStartAircraftLocalScale;

		// decide on multi-aircraft operations availability
		if (this.usedAircraft.Count > 1)
		{
			// Parking or dropping aircraft is offered only when more than one aircraft is in use.
			AircraftParked.isEnabled = true;
			AircraftNotUsed.isEnabled = true;
		}
		else
		{
			AircraftParked.isEnabled = false;
			AircraftNotUsed.isEnabled = false;
		}

		// done
		return true;
	}

	///<<summary>
	/// Vehicle button clicked.
	///</summary>
	void OnSelectVehicle(GameObject sender)
	{
		// This mirrors OnSelectAircraft, except that a locked vehicle cannot be unlocked while the
		// in-person note still exists.
		UIButtonMessage testButton = sender.GetComponent<UIButtonMessage>();
		VehicleItem vi = Array.Find (this.VehicleItems, (VehicleItem v) => {
			return (v.Button == testButton);
		});
		if (vi != null)
		{
			if (vi.Lock != null)
			{
				// if InPersonNote is active => inform unlock is not possible for the moment
				if (this.InPersonNote == null)
				{
					int numUnlockPnts;
					missionsMng.FindUnlock(vi.UnlockId, out numUnlockPnts);
					uiManager.ShowMessageUnlock("VEHICLE", vi.Name, numUnlockPnts);
					this.crtItemForUnlock = vi;
					ShowConfigurableParams(null);
				}
				else
				{
					uiManager.ShowMessageCantUnlock();
				}
			}
			else
			{
				this.selectedVehicle = vi;
				if (!vi.IsUsed)
				{
					// An unused vehicle is marked used and sent to the parked mode through the
					// usage handler with the programmatic flag set.
					vi.IsUsed = true;
					this.programmaticUsageCallback = true;
					this.OnVehicleUsage(this.VehicleParked.gameObject);
				}
				else
				{
					FFParam vehicleUsagePrm = selectedVehicle.Params[0];
					Transform buttonUsage;
					if (vehicleUsagePrm.PType == FFParamType.LocationTransported)
					{
						buttonUsage = this.VehicleInsideAircraft.transform;
					}
					else if (vehicleUsagePrm.PType == FFParamType.LocationAirport)
					{
						buttonUsage = this.VehicleParked.transform;
					}
					else
					{
						buttonUsage = this.VehicleNotUsed.transform;
					}
					SetHighlight(buttonUsage, HighlightVehicleUsage, highlightVehicleUsageLocalScale);

					ProcessLocationIndex (ref selectedVehicle.ParkedLocationIndex, VehicleParkedLabel, cycleThrough:false);
				}

				ShowConfigurableParams(vi);
			}

			Useful.PlayClickButtonSound();
		}
	}

	void OnVehicleUsage(GameObject sender)
	{
		// Handles the inside-aircraft, parked and not-used buttons for the selected vehicle.
		FFParam vehicleUsagePrm = selectedVehicle.Params[0];
		if (sender == this.VehicleInsideAircraft.gameObject)
		{
			// Putting a vehicle inside records it as vehicleInCargo and clears any package load
			// from the starting aircraft.
			vehicleUsagePrm.PType = FFParamType.LocationTransported;
			this.ClearCargoForItem(this.selectedVehicle);
		}
		else if (sender == this.VehicleParked.gameObject)
		{
			if (vehicleUsagePrm.PType != FFParamType.LocationAirport)
			{
				vehicleUsagePrm.PType = FFParamType.LocationAirport;
				ProcessLocationIndex (ref selectedVehicle.ParkedLocationIndex, VehicleParkedLabel, cycleThrough:false);
			}
			else
			{
				// A second Parked press on a vehicle that is already parked cycles its parked
				// location. A programmatic call does not.
				ProcessLocationIndex (ref selectedVehicle.ParkedLocationIndex, VehicleParkedLabel, 
				                      cycleThrough:programmaticUsageCallback ? false : true);
			}
		}
		else
		{
			vehicleUsagePrm.PType = FFParamType.LocationDefault;
			selectedVehicle.IsUsed = false;
			ShowConfigurableParams(null);
		}

		// highlight selected usage
		SetHighlight(sender.transform, HighlightVehicleUsage, highlightVehicleUsageLocalScale);
		if (this.programmaticUsageCallback)
		{
			this.programmaticUsageCallback = false;
		}
		else
		{
			Useful.PlayClickButtonSound();
		}
	}

	/// <summary>
	/// Cycles through -1, 0, …, n-1 and back to -1, where -1 means the start airport. With three
	/// start locations, index 2 goes to -1. The label then shows the matching name.
	/// </summary>
	void ProcessLocationIndex(ref int locIdx, UILabel label, bool cycleThrough)
	{
		if (cycleThrough)
		{
			locIdx++;
			if (locIdx >= this.StartLocItems.Length)
			{
				locIdx = -1;
			}
		}

		if (locIdx >= 0)
		{
			label.text = this.StartLocItems[locIdx].Name;
		}
		else
		{
			label.text = "START LOC. AIRPORT";
		}
	}

	///<<summary>
	/// Starting location button clicked.
	///</summary>
	void OnSelectStartLoc(GameObject sender)
	{
		UIButtonMessage testButton = sender.GetComponent<UIButtonMessage>();
		StartLocItem sl = Array.Find (this.StartLocItems, (StartLocItem s) => {
			return (s.Button == testButton);
		});
		if (sl != null)
		{
			if (sl.Lock != null)
			{
				int numUnlockPnts;
				missionsMng.FindUnlock(sl.UnlockId, out numUnlockPnts);
				uiManager.ShowMessageUnlock("START LOCATION", sl.Name, numUnlockPnts);
				this.crtItemForUnlock = sl;
				ShowConfigurableParams(null);
			}
			else
			{
				// The previous location's coded runway is read before switching, so the new
				// location keeps the same runway choice.
				bool isBackDir, isApproach;
				// store 'landing' pos/rot in selectedStartLocation
				string codedRunwayStr = this.selectedStartLocation.Params[0].PValue;
				int crtRunwayIdx = ExtractRunwayIndex(codedRunwayStr, out isBackDir, out isApproach);

				selectedStartLocation = sl;

				Airport newAirport = sl.Airport;

				// if only 1 runway, adjust the container
				if (newAirport.Runways.Length == 1)
				{
					// ensure first button to lead to the only airport runway
					if (crtRunwayIdx >= 0)
					{
						// With a single runway, a numeric code is re-encoded to runway 0 with the
						// same direction and approach flags. For example, "-20" becomes "-10".
						// With more runways, the code is copied unchanged.
						codedRunwayStr = EncodeRunway(0, isBackDir, isApproach);
					}

					Useful.ChangeTransformLocalPos(this.FirstRunwayBttnsContainer, Useful.ElemName.X,
					                               new float[]{0.0f});
				}
				else
				{
					Useful.ChangeTransformLocalPos(this.FirstRunwayBttnsContainer, Useful.ElemName.X,
					                               new float[]{this.firstRnwBttnsContXOffset});
				}

				// apply the necessary param record
				selectedStartLocation.Params[0].PValue = codedRunwayStr;

				// show the change by repositioning the highlight box
				SetHighlight(sender.transform, HighlightStartLoc, highlightStartLocLocalScale);

				ShowConfigurableParams(sl);
			}

			Useful.PlayClickButtonSound();
		}
	}

	/// <summary>
	/// Decodes runway codes. The sign means the back direction, a magnitude of 10 or more means an
	/// approach and is divided by 10, and the index is the magnitude minus 1. For example, "2"
	/// gives index 1, main direction, on the runway, and "-20" gives index 1, back direction,
	/// approach. Text, and "0", give -1.
	/// </summary>
	int ExtractRunwayIndex(string prmValue, out bool isBackDir, out bool isApproach)
	{
		int runwayCode;
		if (int.TryParse(prmValue, out runwayCode))
		{
			if (runwayCode < 0)
			{
				isBackDir = true;
				runwayCode = -runwayCode;
			}
			else
			{
				isBackDir = false;
			}
			if (runwayCode >= 10)
			{
				isApproach = true;
				runwayCode /= 10;
			}
			else
			{
				isApproach = false;
			}
			return (runwayCode - 1);
		}
		isBackDir = isApproach = false;
		return -1;
	}

	/// <summary>
	/// The inverse of ExtractRunwayIndex. Index 0, back direction, approach gives (0 + 1) * 10 =
	/// 10, negated to "-10".
	/// </summary>
	string EncodeRunway(int indexRunway, bool isBackDir, bool isApproach)
	{
		indexRunway++;
		if (isApproach)
		{
			indexRunway *= 10;
		}
		if (isBackDir)
		{
			indexRunway = -indexRunway;
		}
		return indexRunway.ToString();
	}

	///<<summary>
	/// Time of day button clicked.
	///</summary>
	void OnSelectTimeOfDay(GameObject sender)
	{
		// A locked preset shows the unlock message. An unlocked one becomes the selected time of
		// day, and its panel opens.
		UIButtonMessage testButton = sender.GetComponent<UIButtonMessage>();
		TimeOfDayItem to = Array.Find (this.TimeOfDayItems, (TimeOfDayItem t) => {
			return (t.Button == testButton);
		});
		if (to != null)
		{
			if (to.Lock != null)
			{
				int numUnlockPnts;
				missionsMng.FindUnlock(to.UnlockId, out numUnlockPnts);
				uiManager.ShowMessageUnlock("PRESET", to.Name, numUnlockPnts);
				this.crtItemForUnlock = to;
				ShowConfigurableParams(null);
			}
			else
			{
				this.selectedTimeOfDay = to;
				SetHighlight(sender.transform, HighlightTimeOfDay, highlightTimeOfDayLocalScale);

				ShowConfigurableParams(to);
			}

			Useful.PlayClickButtonSound();
		}
	}

	///<<summary>
	/// A custom article was selected (nor vehicle, neither aircraft).
	///</summary>
	void OnSelectCustomItem(GameObject sender)
	{
		// A locked item shows its unlock message, labelled "ITEM" only when ItemType is at most
		// ItemSatchel in the enum order. Unlocked toggle items switch between 0 and 1. Slider
		// items (2) and PreventUncheck items that are already ticked do nothing, not even play a
		// sound.
		UIButtonMessage testButton = sender.GetComponent<UIButtonMessage>();
		CustomItem cItem = Array.Find (this.CustomItems, (CustomItem c) => {
			return (c.Button == testButton);
		});
		if (cItem != null)
		{
			if (cItem.Lock != null)
			{
				int numUnlockPnts;
				missionsMng.FindUnlock(cItem.UnlockId, out numUnlockPnts);
				
				uiManager.ShowMessageUnlock((cItem.ItemType <= FFParamType.ItemSatchel) ? "ITEM" : string.Empty, 
				                            cItem.Name, numUnlockPnts);
				this.crtItemForUnlock = cItem;

				Useful.PlayClickButtonSound();
			}
			else
			{
				int itemUsed = cItem.IsUsed;
				if (itemUsed < 2)
				{
					if (cItem.PreventUncheck && (itemUsed == 1))
					{
						return;
					}

					itemUsed = (itemUsed == 0) ? 1 : 0;
					cItem.IsUsed = itemUsed;

					// The toggle writes into the matching param of the item whose panel is open.
					// Ticking stores the UnlockId and lets ClearCargoForItem settle cargo
					// conflicts, and unticking stores an empty value.
					FFParam relvtPrm = Array.Find(this.selectedConfigurable.Params, (FFParam p) => {
						return (p.PType == cItem.ItemType);
					});
					if (itemUsed == 1)
					{
						relvtPrm.PValue = cItem.UnlockId;
						this.ClearCargoForItem(cItem);
					}
					else
					{
						relvtPrm.PValue = string.Empty;
					}
					
					Useful.PlayClickButtonSound();
				}
			}
		}
	}

	///<<summary>
	/// A config system was selected.
	///</summary>
	void OnSelectAutoSys(GameObject sender)
	{
		// System items only open their panel. Their param changes happen through custom items.
		UIButtonMessage testButton = sender.GetComponent<UIButtonMessage>();
		ConfigurableItem cItem = Array.Find (this.SystemItems, (ConfigurableItem c) => {
			return (c.Button == testButton);
		});
		if (cItem != null)
		{
			this.ShowConfigurableParams(cItem);
			Useful.PlayClickButtonSound();
		}
	}

	/// <summary>
	/// Reparents the highlight while keeping its current local offset, so it sits in the same place
	/// on the new button. A zero scale, the default, leaves the scale as it is.
	/// </summary>
	void SetHighlight(Transform itemTransform, Transform highlight, Vector3 highlightLocalScale = default(Vector3))
	{
		Vector3 localPos = highlight.localPosition;
		highlight.parent = itemTransform;
		highlight.localPosition = localPos;
		if (highlightLocalScale != default(Vector3))
		{
			highlight.localScale = highlightLocalScale;
		}
	}

	/// <summary>
	/// A null item hides the parameter window, which is ParamsCrtName's parent, and shows the
	/// in-person note. Any other item hides the note and rebuilds the window's custom items and its
	/// container.
	/// </summary>
	private void ShowConfigurableParams(ConfigurableItem item)
	{
		if (this.InPersonNote != null)
		{
			this.InPersonNote.SetActive(item == null);
		}

		GameObject mainPanelWindow = ParamsCrtName.transform.parent.gameObject;

		this.selectedConfigurable = item;
		if (item != null)
		{
			mainPanelWindow.SetActive(true);

			// Selects the container: 0 aircraft, 1 vehicle, 2 start location, 3 preset, 4 and up
			// the item's index in SystemItems. The subclasses are tested first because each of
			// them is also a ConfigurableItem.
			int typeIdx = -1;
			string showName = null;
			string stats = null; // stats to show in place of controllable's name (planes/vehicles)
			// needed to fill the params container
			if (item is AircraftItem)
			{
				typeIdx = 0;
				showName = "AIRCRAFT";
				stats = Useful.ReplaceSpeedAndFarDist(((AircraftItem)item).Stats);
			}
			else if (item is VehicleItem)
			{
				typeIdx = 1;
				showName = "VEHICLE";
				stats = Useful.ReplaceSpeedAndFarDist(((VehicleItem)item).Stats);
			}
			else if (item is StartLocItem)
			{
				typeIdx = 2;
				showName = "START LOCATION";
			}
			else if (item is TimeOfDayItem)
			{
				typeIdx = 3;
				showName = "CONDITIONS PRESET";
				this.RefreshWindVectors();
				this.RefreshEpilepsyNote();
			}
			else if (item is ConfigurableItem)
			{
				typeIdx = 4 + Array.FindIndex<ConfigurableItem> (this.SystemItems, (ConfigurableItem c) => {
					return (c == item);
				});
			}

			// All custom items are hidden first. Only those whose ItemType matches one of this
			// item's params are shown again.
			foreach (CustomItem cItem in this.CustomItems)
			{
				cItem.Show(false);
			}

			foreach (FFParam param in item.Params)
			{
				FFParam tempRef = param; // needed, since FindAll uses a lambda expression which is based on a param which actually changes!!!!!
				CustomItem[] items = Array.FindAll(CustomItems, (CustomItem c) => {
					return (c.ItemType == tempRef.PType);
				});
				
				// A single match is shown without an id check.
				if (items.Length > 0)
				{
					if (items.Length == 1)
					{
						items[0].Show(true);
						items[0].DisplayParametricValue(param, checkId:false);
						continue;
					}
					// With several matches on an aircraft or vehicle, only custom items whose Name
					// contains the item's name are shown.
					if (typeIdx <= 1) // plane/vehicle => search for the right item to show
					{
						foreach (CustomItem ri in items)
						{
							if (ri.Name.Contains(item.Name))
							{
								ri.Show(true);
								ri.DisplayParametricValue(param, checkId:true);
							}
						}
						continue;
					}
					if (typeIdx == 2) // starting location => show set of items according to runway quantity and possible mode
					{
						Airport slA = (item as StartLocItem).Airport;
						int rnwMxCnt = slA.Runways.Length;
						foreach (CustomItem rl in items)
						{
							bool isBackDir;
							bool isApproach;
							// Runway buttons whose coded UnlockId points past the airport's runway
							// count stay hidden. Non-numeric ids decode to -1 and are always
							// shown.
							int rnwIdx = ExtractRunwayIndex(rl.UnlockId, out isBackDir, out isApproach);
							if (rnwIdx >= rnwMxCnt)
							{
								continue;
							}

							rl.Show(true);
							rl.DisplayParametricValue(param, checkId:true);
							if (rnwIdx >= 0)
							{
								string useStr = isApproach ? "APPROACH\n" : "ON\n";

								string rnwName = isBackDir ? slA.Runways[rnwIdx].BackName : 
									slA.Runways[rnwIdx].MainName;

								// The first UILabel under the button, inactive ones included, gets
								// the mode and runway name, for example "APPROACH\n" followed by
								// the back-direction name.
								UILabel[] auxLabels = rl.Button.GetComponentsInChildren<UILabel>(true);
								auxLabels[0].text = useStr + rnwName;
							}
						}
						continue;
					}
					else // time & weather
					{
						foreach (CustomItem rl in items)
						{
							rl.Show(true);
							rl.DisplayParametricValue(param, checkId:true);
						}
					}
				}
			}
			
			// Show appropriate params element for current selected location type.
			if (showName != null)
			{
				ParamsCrtName.text = string.Format("'{0}' {1}", item.Name, showName);
			}
			else
			{
				ParamsCrtName.text = item.Name;
			}
			// Only the container at typeIdx is shown. Stats stay null for start locations, presets
			// and system items.
			for (int i = 0; i < ParamsContainers.Length; i++)
			{
				ParamsContainers[i].Show(i == typeIdx, stats);
			}
		}
		else
		{
			mainPanelWindow.SetActive(false);
		}
	}

	/// <summary>
	/// Keeps the cargo to either packages or vehicles. A vehicle sent inside clears the packages
	/// param on the starting aircraft and unticks the packages item. Ticking packages sends every
	/// transported vehicle to a stand.
	/// </summary>
	private void ClearCargoForItem(BaseItem item)
	{
		if (item is VehicleItem)
		{
			FFParam cargoPrm = Array.Find(usedAircraft[0].Params, (FFParam p) => {
				return p.PType == FFParamType.ItemPlanePackages;
			});
			if (cargoPrm != null)
			{
				cargoPrm.PValue = string.Empty;
				CustomItem custom = Array.Find (CustomItems, (CustomItem c) => {
					return c.ItemType == FFParamType.ItemPlanePackages;
				});
				custom.IsUsed = 0;
			}
			vehicleInCargo = item.ReliablePrefabName;
		}
		else if ( (item is CustomItem) && ((CustomItem)item).ItemType == FFParamType.ItemPlanePackages )
		{
			foreach (VehicleItem vhItem in VehicleItems)
			{
				FFParam vhPrm = vhItem.Params[0];
				if (vhPrm.PType == FFParamType.LocationTransported)
				{
					vhPrm.PType = FFParamType.LocationAirport;
				}
			}
		}
	}

	/// <summary>
	/// The horizontal drag changes the wind strength, and the arrow graphic is redrawn from the new
	/// value.
	/// </summary>
	void OnWindStrength(AxSimpleDrag.DragData dragData)
	{
		FFParam prm = this.OnWeatherSlider(FFParamType.PresetWindStrength, dragData.DeltaX);
		this.RefreshWindVectors(prm.PValue);
	}

	/// <summary>
	/// Without an argument, reads the strength from the selected preset. For example, strength 0.5
	/// with WindVectorsMaxLen 2 gives a length of 1, so the sprite moves to WindVectorsBaseY + 1
	/// and its fill becomes 1 × WindVectorsRegularLenInv.
	/// </summary>
	private void RefreshWindVectors(string windStrengthParam = null)
	{
		if (windStrengthParam == null)
		{
			FFParam prm = Array.Find(selectedTimeOfDay.Params, (FFParam p) => {
				return ( p.PType == FFParamType.PresetWindStrength );
			});
			windStrengthParam = prm.PValue;
		}
		float newLen = Useful.TryParseFloat(windStrengthParam) * WindVectorsMaxLen;
		Useful.ChangeTransformLocalPos(WindVectors.transform, Useful.ElemName.Y, 
		                               new float[]{WindVectorsBaseY + newLen});
		WindVectors.fillAmount = newLen * WindVectorsRegularLenInv;
	}

	/// <summary>
	/// The vertical drag turns the wind direction, which is treated as a circular value.
	/// </summary>
	void OnWindDirection(AxSimpleDrag.DragData dragData)
	{
		this.OnWeatherSlider(FFParamType.PresetWindDirection, dragData.DeltaY, circular:true);
	}

	void OnLightningFreq(AxSimpleDrag.DragData dragData)
	{
		FFParam prm = this.OnWeatherSlider(FFParamType.PresetLightningFrequency, dragData.DeltaX);
		RefreshEpilepsyNote(prm);
	}

	/// <summary>
	/// Shows the epilepsy note when the lightning frequency is above zero. Presets without a
	/// lightning param leave the note as it is.
	/// </summary>
	void RefreshEpilepsyNote(FFParam lightningParam = null)
	{
		if (lightningParam == null)
		{
			lightningParam = Array.Find(selectedTimeOfDay.Params, (FFParam p) => {
				return ( p.PType == FFParamType.PresetLightningFrequency );
			});
			if (lightningParam == null)
			{
				return;
			}
		}

		float lVal = Useful.TryParseFloat(lightningParam.PValue);
		EpilepsyNote.SetActive(lVal > 0.0f);
	}

	/// <summary>
	/// Adds the drag delta to the selected preset's param and stores it as a four-decimal string.
	/// Linear values move 3 per unit of delta, clamped to 0 to 1 (0.2 + 0.1 × 3 = 0.5). Circular
	/// values move 360 degrees per unit and pass through Useful.ClampAngle. The first custom item
	/// of that type then shows the new value.
	/// </summary>
	FFParam OnWeatherSlider(FFParamType prmType, float delta, bool circular = false)
	{
		FFParam prm = Array.Find(selectedTimeOfDay.Params, (FFParam p) => {
			return ( p.PType == prmType );
		});
		float value = Useful.TryParseFloat(prm.PValue);
		value = circular ? Useful.ClampAngle(value + (delta * 360.0f)) : Mathf.Clamp01(value + (delta * 3.0f));
		prm.PValue = value.ToString("F4");
		
		CustomItem cItem = Array.Find (CustomItems, (CustomItem c) => {
			return (c.ItemType == prmType);
		});
		cItem.DisplayParametricValue (prm, checkId:false);

		return prm;
	}


	void OnCloseConfigurableParams()
	{
		this.ShowConfigurableParams(null);
	}

	#region MenuBaseMain
	/// <summary>
	/// Hands the base menu the checkbox that belongs to this menu.
	/// </summary>
	public override UICheckbox GetMenuCheckbox()
	{
		return this.MenuCheckbox;
	}
	#endregion

	#region NestedClasses

	// BASE ITEM

	[Serializable]
	public class BaseItem
	{
		public UIButtonMessage Button;
		/// <summary>
		/// A non-null Lock marks the item as locked throughout this menu. RemoveLock destroys the
		/// object and sets the field to null.
		/// </summary>
		public GameObject Lock;
		public string Name;
		public string UnlockId;

		/// <summary>
		/// Falls back to Name when UnlockId is null or empty. This is the key used for prefab
		/// lookups and for vehicleInCargo.
		/// </summary>
		public string ReliablePrefabName
		{
			get {
				return (!string.IsNullOrEmpty(this.UnlockId)) ? this.UnlockId : this.Name;
			}
		}

		public virtual void RemoveLock()
		{
			if (this.Lock != null)
			{
				UnityEngine.Object.Destroy(this.Lock);
				this.Lock = null;
			}
		}
	}

	// CONFIGURABLE ITEM

	[Serializable]
	public class ConfigurableItem : BaseItem
	{
		public FFParam[] Params;
	}

	// CONTROLLABLE ITEM

	[Serializable]
	public class ControllableItem : ConfigurableItem
	{
		[Space(5)]
		public GameObject Highlight;
		[TextArea(2, 7)]
		public string Stats;

		/// <summary>
		/// Index into StartLocItems of the airport where the item is parked, with -1 meaning the
		/// start airport.
		/// </summary>
		[Space(5)]
		public int ParkedLocationIndex = -1;

		/// <summary>
		/// There is no separate flag. Whether the item is used is the active state of its Highlight
		/// object.
		/// </summary>
		public bool IsUsed
		{
			get {
				return this.Highlight.activeSelf;
			}
			set {
				this.Highlight.SetActive (value);
			}
		}
	}

	// AIRCRAFT ITEM

	[Serializable]
	public sealed class AircraftItem : ControllableItem
	{
	}

	// VEHICLE ITEM

	[Serializable]
	public sealed class VehicleItem : ControllableItem
	{}

	// STARTING LOCATION

	[Serializable]
	public sealed class StartLocItem : ConfigurableItem
	{
		/// <summary>
		/// Filled in OnEnable from the world's airports by matching UnlockId.
		/// </summary>
		[HideInInspector]
		public Airport Airport;
	}

	// TIME OF DAY

	[Serializable]
	public sealed class TimeOfDayItem : ConfigurableItem
	{
		public int TimeOfDayUniqueId;
		/// <summary>
		/// Selects the weather preset whose wind values seed this item's params.
		/// </summary>
		public int WeatherUniqueId;
	}

	// CUSTOM ITEM

	[Serializable]
	public sealed class CustomItem : BaseItem
	{
		public GameObject Highlight;
		public FFParamType ItemType;
		/// <summary>
		/// When set, a ticked item cannot be unticked by clicking it.
		/// </summary>
		public bool PreventUncheck;
		/// <summary>
		/// A slider item shows a value instead of a tick. It reports IsUsed 2 and its button is
		/// replaced by a drag component.
		/// </summary>
		public bool ValueSlider;
		/// <summary>
		/// Ticked and applied to matching params in OnEnable when the item is unlocked.
		/// </summary>
		public bool ToUseByDefault;

		/// <summary>
		/// For toggle items, returns 1 only when the highlight is active and parented to this
		/// item's own button, otherwise 0. Setting 1 activates the highlight and moves it under
		/// this button at zero offset, keeping its local scale. Setting any value on a slider item
		/// has no effect.
		/// </summary>
		public int IsUsed
		{
			get {
				return !ValueSlider ?
					( (this.Highlight.activeSelf && (this.Highlight.transform.parent == this.Button.transform)) ? 1 : 0 ) :
					2;
			}
			set {
				if (!ValueSlider)
				{
					this.Highlight.SetActive (value == 1);
					if (value == 1)
					{
						Transform highlightTransform = this.Highlight.transform;
						Vector3 localScale = highlightTransform.localScale;
						highlightTransform.parent = this.Button.transform;
						highlightTransform.localPosition = Vector3.zero;
						highlightTransform.localScale = localScale;
					}
				}
			}
		}

		/// <summary>
		/// For slider items, after the lock is gone, the button is disabled and any AxSimpleDrag on
		/// it is enabled, so input goes to the drag handlers.
		/// </summary>
		public override void RemoveLock()
		{
			base.RemoveLock ();
			if (ValueSlider)
			{
				AxSimpleDrag drag = this.Button.GetComponent<AxSimpleDrag>();
				this.Button.enabled = false;
				if (drag != null)
				{
					drag.enabled = true;
				}
			}
		}
		
		public void Show(bool show)
		{
			this.Button.gameObject.SetActive(show);
		}
		
		/// <summary>
		/// For toggles, an empty param unticks, and a value ticks when the id check is off or
		/// matches. A value that does not match leaves the state as it is. For sliders, the wind
		/// direction rotates the highlight by the negated angle about Z, and other values set the
		/// highlight sprite's fill.
		/// </summary>
		public void DisplayParametricValue(FFParam param, bool checkId = false)
		{
			if (!ValueSlider)
			{
				if (!param.HasValue)
				{
					this.IsUsed = 0;
				}
				else if (!checkId || (this.UnlockId == param.PValue))
				{
					this.IsUsed = 1;
				}
			}
			else
			{
				float value = Useful.TryParseFloat(param.PValue);
				if (this.ItemType == FFParamType.PresetWindDirection)
				{
					Highlight.transform.localEulerAngles = new Vector3(0.0f, 0.0f, -value);
				}
				else
				{
					UISprite windBar = Highlight.GetComponent<UISprite>();
					windBar.fillAmount = value;
				}
			}
		}
	}

	// PARAM CONTAINER
	
	[Serializable]
	public sealed class ParamsContainer
	{
		public GameObject Container;
		public UILabel StatsValues;
		
		/// <summary>
		/// Text is written only when the container is shown and stats exist, so containers without
		/// stats keep whatever text they had.
		/// </summary>
		public void Show(bool show, string stats)
		{
			this.Container.SetActive(show);
			if (show && (this.StatsValues != null) && (stats != null))
			{
				this.StatsValues.text = stats;
			}
		}
	}

	#endregion
}

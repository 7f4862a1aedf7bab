/*
 * Describes one camera placement by flavour, category and a parameter array, and in Awake derives
 * flags for nearness, floating, zoom, vector icon and clip-plane handling. Params holds field of
 * view first, then distance and height when present. GetPositionWithDistHeight turns distance and
 * height into an offset along the pivot's own axes. CanShowHUD decides, per HUD index, whether
 * that HUD may appear from this pivot.
 */
using UnityEngine;

public class CamPivot : MonoBehaviour {

    // Public Instance
    public Flavour Flavo;
    public Category Categ;
    /// <summary>
    /// Index 0 is field of view, 1 distance and 2 height; FieldOfView, PrmDistance and PrmHeight
    /// index directly, so the array needs that many entries.
    /// </summary>
    public float[] Params;

    // Constants
    public const float DefaultFieldOfView = 60.0f;

    // Attribution of Construction
    [System.Serializable]
    public enum Flavour { 
            Forward_Floating = 0, Rearward_Floating = 1, Downward_Floating = 2, 
            Forward_Attached_Wide = 10, Forward_Attached = 11, Rearward_Attached = 12, Downward_Attached = 13, Front_HUD = 20, Front_Top_Attached = 21, Tail_Attached = 22, 
            Left_Attached = 30, Right_Attached = 31, Left_Top_Attached = 32, Right_Top_Attached = 33, Left_Rear_Attached = 34, Right_Rear_Attached = 35, 
            Underside_Front = 50, Underside_Rear = 51, Tail_Near = 59, 
            Cockpit_Captain = 60, Cockpit_Copilot = 61, Cockpit_Close_Captain = 62, Cockpit_Close_Copilot = 63, Cockpit_Instruments = 64, Cockpit_Center = 65, 
            Cinematic_Static = 80, Cinematic_Follow = 81, Free_Orbit = 99, 
            Special = 100, 
            Search_Outside_Far = 110, Search_Outside_Close = 111, Search_Underside = 112, Search_Camera = 113, 
            Gunship_Outside_Far = 120, Gunship_Outside_Close = 121, Gunship_Gun_View = 122, Gunship_Cannon1_View = 123, Gunship_Cannon2_View = 124, Gunship_Underside = 125, Gunship_Camera = 126, 
            Weapon_Top = 140, Weapon_Near = 141, Weapon_Behind = 142, 
            Cargo_Load = 160, Cargo_Drop_Behind = 164, 
            Person_Attached = 250, 
            Invalid = 255
    }
    public enum Category { 
            Undefined = 0, Floating = 1, Attached = 2, Near = 3, Interior = 4, Cinematic = 5, Special = 6, 
            Track = 7, Gunship = 8, Weapon = 9, Search = 10, CargoTransfer = 11, CargoAirdrop = 12
    }

    // Accessor
    public float FieldOfView { get { return Params[0]; } }
    public float PrmDistance { get { return Params[1]; } }
    public float PrmHeight { get { return Params[2]; } }
    /// <summary>
    /// Reads the same slots as PrmDistance and PrmHeight, but returns 0 when the array is too
    /// short.
    /// </summary>
    public float PrmElasticity { get { return Params.Length > 1 ? Params[1] : 0.0f; } }
    public float PrmLateralTurnDev { get { return Params.Length > 2 ? Params[2] : 0.0f; } }
    public Vector3 Position { get { return transform.position; } }
    public Quaternion Rotation { get { return transform.rotation; } }
    public Vector3 EulerAngles { get { return transform.eulerAngles; } }
    public Quaternion ParentRotation { get { return transform.parent.rotation; } }
    public Vector3 ForwardAxis { get { return transform.forward; } }
    public Vector3 LateralAxis { get { return transform.right; } }
    public Vector3 UpwardAxis { get { return transform.up; } }
    /// <summary>
    /// Set once in Awake and false before it; for Search and Gunship, flavours numbered above
    /// Search_Outside_Close (112, 113) and above Gunship_Outside_Close (122 to 126) count as near,
    /// compared by enum value.
    /// </summary>
    public bool IsNear { get; private set; }
    public bool IsFloating { get; private set; }
    public bool IsAttached { get; private set; }
    public bool IsZoomable { get; private set; }
    public bool CanShowVectorIcon { get; private set; }
    public bool VariableClipPlanes { get; private set; }

    // Setup    (venerable Awake ;)
    void Awake()
    {
        // Default Params
        if (Params.Length == 0) {
            // An empty array becomes a single default field of view of 60, so FieldOfView always
            // has an entry.
            Params = new float[1];
            Params[0] = DefaultFieldOfView;
        }

        // Pre Calculated
        IsNear = Categ == Category.Near || Categ == Category.Interior || Flavo == Flavour.Front_HUD || 
                 (Categ == Category.Search && Flavo > Flavour.Search_Outside_Close) || 
                 (Categ == Category.Gunship && Flavo > Flavour.Gunship_Outside_Close) || 
                 Flavo == Flavour.Weapon_Near;
        IsFloating = Categ == Category.Floating || Flavo == Flavour.Cargo_Load || Flavo == Flavour.Cargo_Drop_Behind;
        IsAttached = Categ == Category.Attached;
        // && binds before ||, so this means (category Undefined, Floating, Attached or Near and
        // not Front_HUD) or Free_Orbit or any Weapon pivot.
        CanShowVectorIcon = Categ <= Category.Near && Flavo != Flavour.Front_HUD || Flavo == Flavour.Free_Orbit || Categ == Category.Weapon;
        // Front_HUD is never zoomable, even when its category is Attached.
        IsZoomable = Flavo != Flavour.Front_HUD && (Categ == Category.Floating || IsAttached || 
                Flavo == Flavour.Cockpit_Captain || Flavo == Flavour.Cockpit_Copilot ||
                Flavo == Flavour.Cockpit_Center || Flavo == Flavour.Person_Attached);
        VariableClipPlanes = Flavo == Flavour.Search_Underside || Flavo == Flavour.Search_Camera || Flavo == Flavour.Person_Attached;
    }

    // Support
    public Vector3 GetPositionWithDistHeight (bool useDist = true)
    {
        // Example: Params {60, 8, 2} give position - 8*forward + 2*up with useDist, or position +
        // 2*up without it; fewer than three entries give the plain position.
        if (Params.Length >= 3) {
            if (useDist)
                return transform.position - Params[1] * transform.forward + Params[2] * transform.up;
            return transform.position + Params[2] * transform.up;
        }
        return transform.position;
    }
    // Called Externally
    public bool CanShowHUD (int idxHUD)
    {
        // Interior and CargoTransfer pivots hide every HUD index; Front_HUD hides only index 0.
        if (Categ == Category.Interior || Categ == Category.CargoTransfer)
            return false;
        if (Flavo == Flavour.Front_HUD && idxHUD == 0)  // 1st is Cockpit HUD, then Outside HUD 
            return false;
        return true;
    }
}

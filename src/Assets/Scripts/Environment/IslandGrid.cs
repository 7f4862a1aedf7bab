using System;
using UnityEngine;
using System.Collections.Generic;

// places different LODs of an object depending on distance to camera, given a grid of tuneable cells


public class IslandGrid : MonoBehaviour
{

    // -----------------------------------------------------------
    // MANDATORY INSPECTOR ASSIGNMENTS

    // this has to do with the grid
    public float SizeGridCell = 5000f;
    [HideInInspector]
    public double SizeGridCellInv;
    /// <summary>
    /// Forced even in Awake. Cells span -N/2..N/2-1 on each axis around this transform; e.g. 6
    /// divisions of 5000 cover -15000..15000.
    /// </summary>
    public int NumDivGrid = 6;
    [HideInInspector]
    public int NumDivGridOver2;


    /// <summary>
    /// Fraction of a cell. A camera this close to a cell edge also pulls the neighbour cell into
    /// the LOD0 set. Example: relX 2.2 with 0.3 gives cells floor(1.9)=1 to floor(2.5)=2.
    /// </summary>
    [Range(0.1f, 0.45f)]
    public float AreaFactor = 0.3f;

    [Space(5)]
    public Camera MainCamera;
    /// <summary>
    /// Camera travel accumulated without a cell or altitude change that forces a 3x3 refresh. The
    /// low value applies only in altitude bands 0 and 1.
    /// </summary>
    public float DistForceUpdateLowAlt = 500f;
    public float DistForceUpdateHighAlt = 1000f;

    // this has to do with objects to set on the grid
    [Space(5)]
    public float LOD0BelowAltitude = 3000f; // Below this altitude, high-quality terrain LOD
    public float LOD1BelowAltitude = 5000f; // Medium-quality terrain LOD between LOD0 and LOD1
    // above LOD1, low-quality terrain LOD
    [Space(5)]
    public GridObject[] GridObjects;

    // this has to do with terrain quality settings
    [Space(5)]
    public string NameBaseTerrainMaterial;    // material will have we appended "_%-material quality level%"

    // has to do with objects that change the material
    public GameObject[] TerrainObjects;

    // this is for easier visualization while in editor
    [Space(8)]
    [Range(0, 3)]
    public int EditorShowDistSpheres;

    // -----------------------------------------------------------
    // PRIVATES

    private GridCell[] gridCells;
    private int numGridCells;
    private CoordsCell crtCoordsCell;
    private int crtLODAltitude;
    private float crtDistPile;
    private int crtUpdateMarker;

    private int toSetNumSplats;
    private bool toSetBump;
    private int toSetSeason;

    private static readonly string BumpSuffix = "Bump";
    private static readonly string DiffuseSuffix = "Diffuse";
    // ------------------------------------------------------
    // COLORS
    // for gizmos only, visible only in editor, not at all in build
    private static readonly Color[] GizmoDistColors =
        { new Color(1f, 0.1f, 0.1f, 0.2f),
      new Color(1f, 1f, 0.1f, 0.2f),
      new Color(0.1f, 1f, 0.3f, 0.2f)};


    // ------------------------------------------------------
    // PRIVATE TYPES

    [Serializable]
    public sealed class GridObject
    {
        /// <summary>
        /// First item is the name matched by FindGridObject; the rest are LOD radii in LOD order.
        /// With only a name, sqDistances stays null and the object uses the plain per-level
        /// switching.
        /// </summary>
        public string Params;   // parameters used for determining LOD changes

        public GameObject[] LODVersions;
        public Vector3 CenterLocalPos;




        // calculated - KEEP THESE CONTIGUOUSLY ONE AFTER THE OTHER
        float[] sqDistances;

        public float LastSqDist { get; private set; }

        public Vector3 Init(Transform gridTransform)
        {
            // Zero means "not set". The center is then taken from the first LOD with a
            // MeshRenderer, or the world origin if none has one. A center really at local zero is
            // therefore always recomputed.
            if (CenterLocalPos == Vector3.zero)
            {
                Vector3 pos = Vector3.zero;
                foreach (GameObject go in LODVersions)
                {
                    MeshRenderer mr = go.GetComponent<MeshRenderer>();
                    if (mr != null)
                    {
                        pos = mr.bounds.center;
                        break;
                    }
                }

                CenterLocalPos = gridTransform.InverseTransformPoint(pos);
            }



            string[] items = Params.Split(Useful.SeparatorChars, StringSplitOptions.RemoveEmptyEntries);
            int numDists = items.Length - 1;
            if (numDists > 0)
            {
                // At least one slot per LOD; LODs without a radius get MaxValue so they never fall
                // out of range. Example: "Hill 1000 3000" with 3 LODs gives 1e6, 9e6, MaxValue.
                sqDistances = new float[Mathf.Max(numDists, LODVersions.Length)];
                int ind = 0;
                for (; ind < numDists; ind++)
                {
                    float f = Useful.TryParseFloat(items[ind + 1]);
                    sqDistances[ind] = f * f;
                }

                for (; ind <LODVersions.Length; ind++)
                {
                    sqDistances[ind] = float.MaxValue;
                }
            }

            return CenterLocalPos;
        }

        public string ExtractName()
        {
            string[] items = Params.Split(Useful.SeparatorChars, StringSplitOptions.RemoveEmptyEntries);


            return items[0];
        }

        public void UseLOD(int levelLOD)
        {
            int num = LODVersions.Length;

            // maintain compatibility mode - works for any number of LODs
            if (sqDistances == null)
            {
                // In this mode only cell or altitude changes switch LODs; distance-forced
                // refreshes are ignored.
                if (!IsDistForceUpdated)
                {
                    for (int ind = 0; ind < num; ind++)
                    {
                        LODVersions[ind].SetActive(ind == levelLOD);
                    }
                }

            }
            else
            {
                // we can apply fine-tuning of LOD versions
                GameObject go = null;



                // Uses the 3D distance to the shared camera position from Update, while LastSqDist
                // below keeps only XZ.
                Vector3 v = CenterLocalPos - LocalCamPos;
                float sqDist = Vector3.SqrMagnitude(v);

                // At the far level only LOD2 can stay visible, and only while inside its radius;
                // otherwise every version is hidden.
                if (levelLOD == 2)
                {
                    if (num > 2)
                    {
                        // we want farther LOD, so this is too close
                        if (sqDist < sqDistances[2])
                        {
                            // keep medium closer than medium index
                            go = LODVersions[2];
                            go.SetActive(true);
                        }
                        else
                        {
                            LODVersions[2].SetActive(false);
                        }
                    }

                    if (num > 1 && LODVersions[1] != go)
                    {
                        LODVersions[1].SetActive(false);
                    }

                    LODVersions[0].SetActive(false);
                }
                else
                {
                    // Levels 0 and 1 behave alike: the first LOD whose radius exceeds the distance
                    // is shown. If none does, all are hidden.
                    if (sqDist < sqDistances[0])
                    {
                        go = LODVersions[0];
                        go.SetActive(true);
                    }
                    else if (num > 1)
                    {
                        if (sqDist < sqDistances[1])
                        {
                            go = LODVersions[1];
                            go.SetActive(true);
                        }
                        else if (num > 2)
                        {
                            if (sqDist < sqDistances[2])
                            {
                                // keep medium closer than medium index
                                go = LODVersions[2];
                                go.SetActive(true);
                            }

                        }

                    }

                    // clean everything that is not necessary
                    foreach (GameObject goClean in LODVersions)
                    {
                        if (goClean != go)
                        {
                            goClean.SetActive(false);
                        }
                    }
                }

              Vector2 vv = new Vector2(v.x, v.z);
              // Only set in this branch; objects without LOD distances keep 0.
              LastSqDist = vv.sqrMagnitude;
            }

        }

        /// <summary>
        /// needed for displaying editor gizmos marking the range of levels of detail
        /// </summary>
        /// <param name="gridTransform">transform of the grid, used to convert the local center to world coordinates</param>
        /// <param name="levelLOD">index of level of detail</param>
        /// <param name="center">return assumed center coordinates for gizmo</param>
        public float EditorGetGizmoPrms(Transform gridTransform, int levelLOD, ref Vector3 center)
        {
            // keep this disconnected from  LOD levels. actually there is no reason for numDists to be lower than the number of LOD
            string[] items = Params.Split(Useful.SeparatorChars, StringSplitOptions.RemoveEmptyEntries);
            int numDists = items.Length - 1;
            // 0 means there is no radius for this level, and the caller skips the sphere.
            if (levelLOD >= numDists)
            {
                return 0;
            }

            float distLOD = Useful.TryParseFloat(items[levelLOD + 1]);

            // Before Init has run, the renderer's world-space center is used directly, so no
            // transform is applied.
            if (CenterLocalPos == default(Vector3))
            {
                // used before that bit of code where CenterLocalPos is calculated
                center = Vector3.zero;
                foreach (GameObject go in LODVersions)
                {
                    MeshRenderer mr = go.GetComponent<MeshRenderer>();
                    if (mr != null)
                    {
                        center = mr.bounds.center;
                        break;
                    }
                }
            }
            else
            {
                center = gridTransform.TransformPoint(CenterLocalPos);
            }

            return distLOD;
        }
    }

    [Serializable]
    public sealed class GridCell
    {
        public int Ix, Iz;
        public Vector3 LocalCenter;
        public List<GridObject> GridObjects;

        private int updateMarker;
        private int crtLevelLOD;

        public GridCell(int ix, int iz, float size)
        {
            Ix = ix; Iz = iz;
            // Center of the cell in grid-local space; with ix = -1 and size 5000, x is -2500.
            LocalCenter = new Vector3(size * 0.5f + ix * size, 0.0f, size * 0.5f + iz * size);
            GridObjects = new List<GridObject>();
        }

        public void UseLOD(int levelLOD, int updateMarker)
        {
            // Within one Update pass a cell keeps the first level it receives. This is what stops
            // the later LOD1 and LOD2 loops from downgrading cells set finer earlier.
            if (this.updateMarker == updateMarker)
                return;

            // Negative keeps the last level, so a forced refresh only re-evaluates per-object
            // distances.
            if (levelLOD >= 0)
            {
                crtLevelLOD = levelLOD;
            }

            foreach (var item in GridObjects)
            {
                item.UseLOD(crtLevelLOD);
            }

            this.updateMarker = updateMarker;
        }
    }

    struct CoordsCell
    {
        /// <summary>
        /// Ix0/Iz0 is the camera's cell. Ix1..Ix2 and Iz1..Iz2 are the cell range after widening by
        /// AreaFactor on each side.
        /// </summary>
        public int Ix0, Iz0;
        public int Ix1, Iz1;
        public int Ix2, Iz2;

        public CoordsCell(int ix0, int iz0, int ix1, int iz1, int ix2, int iz2)
        {
            Ix0 = ix0; Iz0 = iz0;
            Ix1 = ix1; Iz1 = iz1;
            Ix2 = ix2; Iz2 = iz2;
        }

        public static bool operator ==(CoordsCell c1, CoordsCell c2)
        {
            return c1.Ix0 == c2.Ix0 && c1.Iz0 == c2.Iz0 &&
                c1.Ix1 == c2.Ix1 && c1.Iz1 == c2.Iz1 &&
                c1.Ix2 == c2.Ix2 && c1.Iz2 == c2.Iz2;
        }

        public static bool operator !=(CoordsCell c1, CoordsCell c2)
        {
            return c1.Ix0 != c2.Ix0 || c1.Iz0 != c2.Iz0 ||
                c1.Ix1 != c2.Ix1 || c1.Iz1 != c2.Iz1 ||
                c1.Ix2 != c2.Ix2 || c1.Iz2 != c2.Iz2;
        }
    }

    // ------------------------------------------------------
    // PROPERTIES

    public bool IsInitialized { get { return gridCells != null; } }

    /// <summary>
    /// Static and shared by every grid instance; the last Update to run sets it.
    /// </summary>
    public static Vector3 LocalCamPos { get; private set; }
    public static bool IsDistForceUpdated { get; private set; }

    // ------------------------------------------------------
    // MONOBEHAVIOUR METHODS

    void Awake()
    {
        // initialization must be done only once - don't re-do maps, etc
        if (Useful.IsOdd(NumDivGrid)) NumDivGrid++;

        SizeGridCellInv = 1.0 / SizeGridCell;
        NumDivGridOver2 = NumDivGrid / 2;
        numGridCells = NumDivGrid * NumDivGrid;
        // int.MinValue never matches a real cell, so the first Update always runs the full pass.
        crtCoordsCell = new CoordsCell(int.MinValue, int.MinValue, 0, 0, 0, 0);
        // Cells start with marker 0, so starting at 1 keeps the first pass from being skipped.
        crtUpdateMarker = 1;
    }

    void OneTimeInit()
    {
        if (IsInitialized) return;   // this instance was already initialized
        // Filled row-major from -N/2, matching the index formula in GetGridCellIndex.
        gridCells = new GridCell[numGridCells];

        int ind = 0;
        for (int ihz = -NumDivGridOver2; ihz < NumDivGridOver2; ihz++)
        {
            for (int ihx = -NumDivGridOver2; ihx < NumDivGridOver2; ihx++)
            {
                gridCells[ind++] = new GridCell(ihx, ihz, SizeGridCell);
            }
        }

        // place each GridObject in one grid cell
        foreach (GridObject go in GridObjects)
        {
            // Each object goes into the cell of its center. Centers outside the grid area give an
            // index out of range.
            int cellIndex = GetGridCellIndex(go.Init(transform));
            gridCells[cellIndex].GridObjects.Add(go);
        }

        // Applies the quality requested before the grid existed.
        SetMaterialsQuality(toSetBump, toSetNumSplats, toSetSeason);
    }


    // -----------------------------------------------------
    // OTHER STUFF FOR MANAGING LODs

    // called once per update

    // if camera switches to another grid cell, or switches to another quality level
    // refresh the other cells as well as current cell
    void Update()
    {
        OneTimeInit();

        Vector3 localCamPos = transform.InverseTransformPoint(MainCamera.transform.position);

        CoordsCell crtCC = GetRelativeCoords(localCamPos);


        // Altitude band: 0 below LOD0BelowAltitude, 1 below LOD1BelowAltitude, otherwise 2.
        int crtLODAlt = localCamPos.y < LOD0BelowAltitude ? 0 : (localCamPos.y < LOD1BelowAltitude ? 1 : 2);
        // Distance since the last refresh, measured from last frame's shared position (zero on the
        // first frame).
        crtDistPile += Vector3.Distance(LocalCamPos, localCamPos);
        LocalCamPos = localCamPos;

        if (crtCC != crtCoordsCell || crtLODAlt != crtLODAltitude)
        {
            IsDistForceUpdated = false;

            // Order matters: finest cells first, then the 3x3 ring, then all cells. Thanks to the
            // update marker, each cell keeps the first level it gets.
            if (crtLODAlt == 0)
            {
                // set maximum grid in high-definition
                for (int iz = crtCC.Iz1; iz <= crtCC.Iz2; iz++)
                {
                    for (int ix = crtCC.Ix1; ix <= crtCC.Ix2; ix++)
                    {
                        if (AreRelativeCoordsValid(ix, iz))
                        {
                            var idx = GetGridCellIndex(ix, iz);
                            gridCells[idx].UseLOD(0,crtUpdateMarker);
                        }
                    }
                }
            }


            if (crtLODAlt <= 1)
            {
                // set 3x3 cells around in medium-definition
                for (int izDt = -1; izDt <= 1; izDt++)
                {
                    for (int ixDt = -1; ixDt <= 1; ixDt++)
                    {
                        int ix = crtCC.Ix0 + ixDt;
                        int iz = crtCC.Iz0 + izDt;
                        if (AreRelativeCoordsValid(ix, iz))
                        {
                            var idx = GetGridCellIndex(ix, iz);
                            gridCells[idx].UseLOD(1,crtUpdateMarker);
                        }
                    }
                }
            }

            // set the full grid in low-definition
            foreach (GridCell cell in gridCells)
            {
                cell.UseLOD(2,crtUpdateMarker);
            }


            // restart valid grid cell
            crtCoordsCell = crtCC;
            crtLODAltitude = crtLODAlt;
            crtDistPile = 0;
            // A new marker lets the next pass touch every cell again.
            crtUpdateMarker++;
        } else if (crtDistPile > DistForceUpdateHighAlt || (crtDistPile > DistForceUpdateLowAlt && crtLODAlt < 2))
        {
            IsDistForceUpdated = true;
            for (int izDt = -1; izDt <= 1; izDt++)
            {
                for (int ixDt = -1; ixDt <= 1; ixDt++)
                {
                    int ix = crtCC.Ix0 + ixDt;
                    int iz = crtCC.Iz0 + izDt;
                    if (AreRelativeCoordsValid(ix, iz))
                    {
                        var idx = GetGridCellIndex(ix, iz);
                        // -1 keeps each cell's level and only re-checks per-object distances
                        // against the moved camera.
                        gridCells[idx].UseLOD(-1,crtUpdateMarker);
                    }
                }
            }

            // restart valid grid cell
            crtDistPile = 0;
            crtUpdateMarker++;
        }

    }

    int GetGridCellIndex(Vector3 localPos)
    {
        int ix, iz;
        GetRelativeCoords(localPos, out ix, out iz);
        return GetGridCellIndex(ix, iz);
    }

    int GetGridCellIndex(int ix, int iz)
    {
        ix += NumDivGridOver2;
        iz += NumDivGridOver2;
        // Example with 6 divisions: (-3,-3) maps to 0 and (2,2) to 5 + 5*6 = 35.
        return ix + iz * NumDivGrid;
    }

    void GetRelativeCoords(Vector3 localPos, out int ix, out int iz)
    {
    // Floor, not truncation, so -0.5 maps to cell -1 rather than 0.
    ix = (int)Mathf.Floor((float)(localPos.x * SizeGridCellInv));
    iz = (int)Mathf.Floor((float)(localPos.z * SizeGridCellInv));
    }

    // multiple grid cells may be required, because of boundaries between grid cells
    CoordsCell GetRelativeCoords(Vector3 localPos)
  {
    float relX = (float)(localPos.x * SizeGridCellInv);
    float relZ = (float)(localPos.z * SizeGridCellInv);
    CoordsCell cc = new CoordsCell((int)Mathf.Floor(relX),
        (int)Mathf.Floor(relZ),
        (int)Mathf.Floor(relX - AreaFactor),
        (int)Mathf.Floor(relZ - AreaFactor),
        (int)Mathf.Floor(relX + AreaFactor),
        (int)Mathf.Floor(relZ + AreaFactor));

    return cc;
  }

    bool AreRelativeCoordsValid(int ix, int iz)
    {
        return ix >= -NumDivGridOver2 && ix < NumDivGridOver2 &&
            iz >= -NumDivGridOver2 && iz < NumDivGridOver2;
    }

    bool IsCellIndexValid(int cellIdx)
    {
        return cellIdx >= 0 && cellIdx < numGridCells;
    }

    public void SetMaterialsQuality(bool bump, int numSplats, int season)
    {
        // materials can not be set before objects have been placed
        if (!IsInitialized)
        {
            toSetBump = bump;
            toSetNumSplats = numSplats;
            toSetSeason = season;
            return;
        }

        // season: 0 for spring & summer, 1 for autumn, 2 for winter
        string name = string.Format("{0}_{1}_{2}_{3}", NameBaseTerrainMaterial, season, numSplats, bump ? BumpSuffix : DiffuseSuffix);
        // Only the first terrain object's material is checked, so TerrainObjects must not be
        // empty. The name looks like Base_1_4_Bump.
        if (TerrainObjects[0].GetComponent<Renderer>().sharedMaterial.name != name)
        {
            // If no material with that name exists, the current materials are left unchanged.
            Material mat = Resources.Load<Material>("Materials/" + name);
            if (mat != null)
            {
                foreach (GameObject terrainObj in TerrainObjects)
                {

                    // A terrain object that is LOD0 of a grid object has all its LOD versions
                    // switched.
                    GridObject gridOb = Array.Find(GridObjects, go => go.LODVersions[0] == terrainObj);
                    if (gridOb != null)
                    {
                        foreach (GameObject lodMember in gridOb.LODVersions)
                        {
                            lodMember.GetComponent<Renderer>().sharedMaterial = mat;
                        }
                    }
                    else
                    {
                        terrainObj.GetComponent<Renderer>().sharedMaterial = mat;
                    }
                }
            }
        }
    }

    // on the grid must be unique for time being - just for long-distance terrain for now
    public GridObject FindGridObject(string nameGridObj)
    {
        // Returns the first match, or null if no name matches.
        return Array.Find(GridObjects, gridObj => (gridObj.ExtractName() == nameGridObj));
    }

    // for editor only

    public void OnDrawGizmos()
    {
        if (EditorShowDistSpheres == 0) return;

        // Values 1..3 select LOD index 0..2 and the matching gizmo color.
        int showRange = EditorShowDistSpheres - 1;


        Gizmos.color = GizmoDistColors[showRange];
        Vector3 center = Vector3.zero;

        foreach (GridObject go in GridObjects)
        {
            float distLOD = go.EditorGetGizmoPrms(transform, showRange, ref center);

            if (distLOD > 0)
            {
                Gizmos.DrawSphere(center, distLOD);
            }
        }
    }
}

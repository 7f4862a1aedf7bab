/*
 * Tracks wreck parts under a lazily created parent object and registers itself as
 * Useful.UseDamagedPartsMng in Awake. Update refreshes each part's status every UpdateInterval
 * seconds, removing dead parts from the ammo targets and deactivating them, and adding surviving
 * ones as targets. A fixed-step callback registered with the follow cameras forwards physics
 * refreshes to every part.
 */
using UnityEngine;

public class DamagedPartsManager:MonoBehaviour
{
    public float PartsDefaultTimeAlive = 120;
    public float PartsRandomAddedTimeAlive = 20;
    public float UpdateInterval = 0.5f;

    public Transform WrecksParent;
    [Space(5)]
    public GameObject PrefabWreckHitCollider;

    ArrayR<DamagedPart> parts;
    float dtPile;

    /// <summary>
    /// Height passed to RefreshStatus as too low, 100 units under Useful.UseOriginY.
    /// </summary>
    public float YBelowTheMap { get { return Useful.UseOriginY - 100; } }

    //**************************************************************************

    void Awake()
    {
        Useful.UseDamagedPartsMng=this;
        parts = new ArrayR<DamagedPart>(0, 64);
    }

    void Start()
    {
        Useful.UseFollowCams.AddFixedUpdateCallback(FixedUpdateCallback);
    }

    void Update()
    {
        float dt = Time.deltaTime;

        // dtPile counts down so statuses refresh once per UpdateInterval, not every frame.
        dtPile -= dt;
        if (dtPile > 0) return;

        float yTooLow = YBelowTheMap;
        // Iterates backwards so RemAt does not skip the next part.
        for (int k = parts.Count - 1; k >= 0 ; k--) {
            DamagedPart part = parts[k];
            int status = part.RefreshStatus(UpdateInterval, yTooLow);
            if (status < 0) 
            {
                //-1 mort
                Useful.UseAmmoTargetsMng.RemTarget(part.IdxTarget);
                part.IdxTarget = -1;
                part.gameObject.SetActive(false);
                parts.RemAt(k);
            }
            else if (status == 1)
            { //1 resiste
                part.IdxTarget = Useful.UseAmmoTargetsMng.AddTarget(part.gameObject, 0.1f);
            }
        }

        dtPile = UpdateInterval;
    }

    public void FixedUpdateCallback()
    {
        for(int k=parts.Count-1;k>=0;k--)
        {
            parts[k].RefreshOnFixedUpdate();
        }
    }

    public void Clear()
    {
        // Acts only when the parent exists; CreateWrecksParent rebuilds it on the next addition.
        if (WrecksParent != null)
        {
            parts.Clear(true, true);
            Destroy(WrecksParent.gameObject);
            WrecksParent = null;
        }
    }

    public DamagedPart AddDamagedPart(GameObject objPart)
    {
        DamagedPart part = objPart.AddComponent<DamagedPart>();

        part.TimeAlive = PartsDefaultTimeAlive;
        AddDamagedPart(part);

        return part;
    }

    public void AddDamagedPart(DamagedPart part)
    {
        CreateWrecksParent();

        parts.Add(part);

        // UpdateInterval - dtPile is the time since the last refresh: interval 0.5 with 0.2 left
        // gives 0.3.
        part.Register(WrecksParent, UpdateInterval - dtPile, Random.Range(0, PartsRandomAddedTimeAlive));
    }

    public void CreateWreckHitCollider(Vector3 position, Vector3 forward)
    {
        CreateWrecksParent();

        GameObject wreck = Instantiate(PrefabWreckHitCollider);
        Transform trans = wreck.transform;

        trans.position = position;
        trans.rotation = Quaternion.LookRotation(Useful.GetPlanarVector(forward, false));
        trans.parent = WrecksParent;
    }

    void CreateWrecksParent()
    {
        if(WrecksParent==null)
        {
            WrecksParent = new GameObject("WRECKS_TEMP_OBJECT").transform;
            WrecksParent.transform.parent = transform;
            WrecksParent.transform.localPosition = Vector3.zero;
        }
    }
}

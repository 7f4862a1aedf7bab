using UnityEngine;

/// <summary>
/// A mission checkpoint: a ring to fly through, a flag to pass by, a trigger zone, a landing strip (CheckpointLanding).
/// Collected by a controllable passing through it; chained to its Previous in the route. Silent ones are neither shown
/// nor counted, triggers are not shown.
/// </summary>
public class Checkpoint : MonoBehaviour
{
    public enum CheckType
    {
        Ring,
        Flag,
        Trigger,
        Landing
    }

    public enum Collected
    {
        TBD,
        Success,
        Fail
    }

    public CheckType TypeCheckpoint;
    public int Id;              // unique in its mission
    public bool IsSilent;       // persistent data, not a real checkpoint
    public Checkpoint Previous; // in the route chain

    [Space(5)]
    public float Size = 16f;    // radius of the ring, of the flag's or the trigger's zone
    public float Height = 60f;  // height of the flag's or the trigger's zone, above its foot
    public bool Visible = true; // its model drawn (its marker is, anyway)
    public GameObject Model;    // may be null

    public const float RingHalfDepth = 5f;  // a ring is passed within this distance of its plane

    private GameObject marker;  // the finish or stop indicator, on the current checkpoint only
    private bool isNext = true; // waiting its turn: shown as a sub-checkpoint after the current ones
    private bool shown;

    public Collected IsCollected { get; protected set; }


    protected static T Create<T>(int id, Vector3 pos, Quaternion rot, Checkpoint previous, Mission mission, float size, GameObject model) where T : Checkpoint
    {
        GameObject go = new GameObject("Checkpoint" + id);
        Transform tr = go.transform;
        tr.parent = mission.transform;
        tr.position = pos;
        tr.rotation = rot;

        T cp = go.AddComponent<T>();
        cp.Id = id;
        cp.Previous = previous;
        cp.Size = size;
        if (model != null)
        {
            cp.Model = Instantiate(model);
            cp.Model.transform.parent = tr;
            cp.Model.transform.localPosition = Vector3.zero;
            cp.Model.transform.localRotation = Quaternion.identity;
        }
        cp.SetNextState(true);
        return cp;
    }

    // rings, flags and triggers serve every kind of controllable
    public virtual bool IsUsableBy(PhysTypeSystem type)
    {
        return true;
    }

    public void SetMarkerObject(GameObject prefab)
    {
        if (marker != null)
            Destroy(marker);
        marker = Instantiate(prefab);
        marker.name = "Marker";
        marker.transform.parent = transform;
        marker.transform.localPosition = Vector3.zero;
        marker.transform.localRotation = Quaternion.identity;
        ChangeVisibility(shown);
    }

    // reset: not collected, waiting its turn; else its turn is over (or comes now): hidden until shown again
    public void SetNextState(bool reset)
    {
        if (reset)
            IsCollected = Collected.TBD;
        isNext = reset;
        ChangeVisibility(false);
    }

    public void ChangeVisibility(bool visible)
    {
        shown = visible;
        visible &= !IsSilent && TypeCheckpoint != CheckType.Trigger;
        if (Model != null)
            Model.SetActive(visible && Visible);
        if (marker != null)
            marker.SetActive(visible && !isNext);
    }

    // Success once a controllable (the current one first) of the mask's layers is inside it as asked
    public Collected CheckCollected(PhysSystem[] controllables, int layerMask)
    {
        foreach (PhysSystem ps in controllables)
        {
            if (ps == null || !ps.gameObject.activeInHierarchy || (layerMask & (1 << ps.gameObject.layer)) == 0 || !IsUsableBy(ps.TypeSystem))
                continue;

            if (IsInside(transform.InverseTransformPoint(ps.Position)) && CanCollect(ps))
            {
                IsCollected = Collected.Success;
                break;
            }
        }
        return IsCollected;
    }

    protected virtual bool IsInside(Vector3 local)
    {
        if (TypeCheckpoint == CheckType.Ring)
            return Mathf.Abs(local.z) <= RingHalfDepth && new Vector2(local.x, local.y).magnitude <= Size;

        return new Vector2(local.x, local.z).magnitude <= Size && local.y >= -Size && local.y <= Height;    // upright zone
    }

    protected virtual bool CanCollect(PhysSystem ps)
    {
        return true;
    }

    protected virtual float ApproxRadius
    {
        get { return Size; }
    }

    // the direction passes near enough, ahead, not beyond minDist (e.g. the ground): minDist becomes its distance
    public bool DirectionIntersectApprox(Vector3 origin, Vector3 dirNormal, ref float minDist)
    {
        if (IsSilent || TypeCheckpoint == CheckType.Trigger)
            return false;

        Vector3 toCheckpoint = transform.position - origin;
        float dist = Vector3.Dot(toCheckpoint, dirNormal);
        float radius = ApproxRadius;
        if (dist <= 0f || dist - radius > minDist || (toCheckpoint - dirNormal * dist).sqrMagnitude > radius * radius)
            return false;

        minDist = dist;
        return true;
    }
}

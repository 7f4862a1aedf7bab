/*
 * Finds where a taxiing aircraft rests on the ground and builds a small square of two triangles
 * there. Awake registers the component in Useful.UseHeightGrid and caches the layer mask.
 * GetTriangles casts a ray and, on a hit, fills the caller's reused vertex and index buffers.
 */
using UnityEngine;

// computes the triangles needed to represent where the airplane sits on the terrain when taxiing
public class HeightGrid : MonoBehaviour
{
    public LayerMask Layers;

    int layersMask;

    private void Awake()
    {
        Useful.UseHeightGrid = this;
        layersMask = Layers.value;
    }

    public bool GetTriangles(Vector3 pos, Vector3 dir, float dist, float radius, float yOffset, float yMin, ArrayR<Vector3> vertices, ArrayR<int> indices)
    {
        RaycastHit hit;
        // The ray starts half a unit behind pos along dir, so a point just inside the surface
        // still gets a hit.
        if(Physics.Raycast(pos - dir * 0.5f, dir, out hit, dist, layersMask))
        {
            Vector3 nr;
            // Normals with y below 0.1 (near-vertical faces) are replaced by straight up. This
            // also keeps the Cross with forward from being zero.
            if (hit.normal.y < 0.1f)
            {
                nr = Vector3.up;
            } else
            {
                nr = hit.normal;
            }

            pos = hit.point + nr * yOffset;
            if (pos.y < yMin)
            {
                pos.y = yMin;
            }

            // rightV and upV are perpendicular to the normal and each has length radius, giving a
            // square of side 2·radius.
            Vector3 rightV = radius * Vector3.Cross(nr, Vector3.forward).normalized;
            Vector3 upV = radius * Vector3.Cross(rightV, nr).normalized;

            // Buffers are cleared only on a hit, so a miss leaves the previous contents in place.
            vertices.ClearCount();
            vertices.Add(pos + upV - rightV);
            vertices.Add(pos - upV - rightV);
            vertices.Add(pos - upV + rightV);
            vertices.Add(pos + upV + rightV);

            indices.ClearCount();
            // Two triangles, 0-2-1 and 0-3-2, cover the four corners.
            indices.Add(0); indices.Add(2); indices.Add(1);
            indices.Add(0); indices.Add(3); indices.Add(2);

            return true;
        }

        return false;
    }
}

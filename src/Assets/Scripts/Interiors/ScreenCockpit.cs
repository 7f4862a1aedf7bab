/*
 * Base for cockpit display screens. CreateScreen loads the named prefab from Resources, parents it
 * under the pivot with a zeroed local transform, takes its ScreenCockpit component and calls
 * ExplicitInit. ExplicitInit stores the physics system and creates the static StringBuilder that
 * every screen shares, only the first time.
 */
#region Using Directives

using UnityEngine;
using System.Text;

#endregion

public class ScreenCockpit : MonoBehaviour
{
	#region Private Variables

	protected PhysSystem physSystem;

    protected static StringBuilder sb;   // Only one in the entire cockpit, shared around, to avoid garbage collect

	#endregion 

	#region Methods

    public virtual void ExplicitInit(PhysSystem physSystem)
    {
        this.physSystem = physSystem;
        if (sb == null)
            sb = new StringBuilder(256);
    }

    public static ScreenCockpit CreateScreen(string screenPrefabName, Transform pivot, PhysSystem physSystem)
    {
        if (physSystem != null)
        {
            var prefab = Resources.Load(screenPrefabName);
            GameObject screenGO = (GameObject)Instantiate(prefab);
            Transform t = screenGO.transform;
            t.parent = pivot;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            var screen = screenGO.GetComponent<ScreenCockpit>();
            screen.ExplicitInit(physSystem);
            return screen;
        }
        // A null physics system gives no screen, and no prefab is loaded or instantiated.
        return null;
    }

	#endregion
}

using UnityEngine;

/// <summary>
/// Derive a class from this to be your root object in scene.
/// </summary>
public class PanelMenus : MenuBase
{
	public UIRoot Root;

	public Transform[] ItemsLeftAnchor;
    public Transform[] ItemsRightAnchor;

	private float sideAnchorPos;
	

	private void Start()
	{
        InitSideAnchorPos();  
	}

	private void InitSideAnchorPos()
	{
        // Zero means not yet set, since SetActive can run before Start.
        if (sideAnchorPos == 0)
            sideAnchorPos = 0.5f * Root.activeHeight * 4.0f / 3.0f;    // area between aspects is "constant" (same area) and considered to be 4:3
	}

    /// <summary>
    /// Called by menu manager to enable/disable...
    /// </summary>
    public override void SetActive(bool value)
    {
        base.gameObject.SetActive(value);
        if (value)
        {
            InitSideAnchorPos();
            // Half-width in UI units: activeHeight 768 at 16:9 gives 682.7 versus 512 for 4:3,
            // delta 170.7.
            float aspect = 0.5f * Screen.width / Screen.height;
            float anchorSize = Root.activeHeight * aspect;
            float anchorDelta = anchorSize - sideAnchorPos;
            foreach (Transform anchor in ItemsLeftAnchor)
                Useful.ChangeTransformLocalPos(anchor, Useful.ElemName.X, anchor.localPosition.x - anchorDelta);
            foreach (Transform anchor in ItemsRightAnchor)
                Useful.ChangeTransformLocalPos(anchor, Useful.ElemName.X, anchor.localPosition.x + anchorDelta);
            // Stored so that later activations shift the anchors only by the change.
            sideAnchorPos = anchorSize;
        }
    }

	public override UICheckbox GetMenuCheckbox()
	{
		return null;
	}
}

// Stand-in for NGUI's widgets and panels: they hold what the scripts set and read.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public Color color = Color.white;
    public int depth;

    public float alpha
    {
        get { return color.a; }
        set { color.a = value; }
    }
}

public class UILabel : UIWidget
{
    public string text = "";
}

public class UISprite : UIWidget
{
    public float fillAmount = 1f;
}

public class UIPanel : MonoBehaviour
{
    public float alpha = 1f;

    public void SetAlphaRecursive(float alpha, bool rebuildList)
    {
        foreach (UIPanel panel in GetComponentsInChildren<UIPanel>(true))
            panel.alpha = alpha;
    }
}

public class UIRoot : MonoBehaviour
{
    public int activeHeight = 720;
}

// No clip region and no scroll bars in the stand-in: the content is never out of bounds and there is nothing to update.
public class UIDraggablePanel : MonoBehaviour
{
    public void Awake()
    {
    }

    public void UpdateScrollbars(bool recalculateBounds)
    {
    }

    public bool RestrictWithinBounds(bool instant)
    {
        return false;
    }
}

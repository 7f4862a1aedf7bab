using UnityEngine;

/// <summary>
/// Base of the menus and of the game panel.
/// </summary>
public abstract class MenuBase : MonoBehaviour
{
    /// <summary>
    /// This is the object's own flag and ignores whether its parents are active.
    /// </summary>
    public bool ActiveSelf { get { return gameObject.activeSelf; } }

    /// <summary>
    /// Called by menu manager to enable/disable...
    /// </summary>
    public virtual void SetActive(bool value)
    {
        // This only toggles the GameObject; derived menus override it to add their own work.
        gameObject.SetActive(value);
    }

    public abstract UICheckbox GetMenuCheckbox();
}

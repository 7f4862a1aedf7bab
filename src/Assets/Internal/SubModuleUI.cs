/*
 * Base for UI parts linked to a ModuleGameUI, with optional no-op UpdateUI.
 */
using UnityEngine;

public abstract class SubModuleUI : MonoBehaviour
{
	public abstract void SubLinkTo(ModuleGameUI module);

	public virtual void UpdateUI() { }
}

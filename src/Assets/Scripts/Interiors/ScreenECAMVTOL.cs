#region Using Directives

using UnityEngine;

#endregion

/// <summary>
/// Start and Update do nothing, and as it is not a ScreenCockpit, ExplicitInit never reaches it.
/// </summary>
public class ScreenECAMVTOL : MonoBehaviour
{
	#region Behaviour Methods

	// Use this for initialization
	void Start () 
	{
	
	}

	// Update is called once per frame
	void Update () 
	{
	
	}

	#endregion
}

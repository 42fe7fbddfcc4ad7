/*
 * Passes the showLog flag to DebugManager.EnableDebugMode each time this component is enabled.
 */
using UnityEngine;

public class DebugEnabler : MonoBehaviour 
{
	public bool showLog = false;

	void OnEnable()
    {
		DebugManager.EnableDebugMode (showLog);
    }

}

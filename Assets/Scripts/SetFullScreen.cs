using UnityEngine;

public class SetFullScreen : MonoBehaviour
{
	/// <summary>
	/// Unity calls this once, before the first frame.
	/// </summary>
	void Start()
	{
		// Forces windowed mode at startup.
		Screen.fullScreen = false;
	}
	
	void Update()
	{
	}
}

using UnityEngine;

/// <summary>
/// Bridge to the app or page that embeds the player.
/// </summary>
public class PluginsExternos
{
	public static void call(string @event)
	{
		Application.ExternalCall("hugoEvent", @event);
	}

	/// <summary>
	/// Android mode stored by the embedding app: 0 when none, 1 when it wants each sign's length, 2
	/// when it wants only its start.
	/// </summary>
	public static int isAndroid()
	{
		return PlayerPrefs.GetInt("android");
	}
}

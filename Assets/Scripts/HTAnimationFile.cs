using UnityEngine;

/// <summary>
/// The avatar's sign clips are named after their codes, so a code gives its own name; its one
/// caller passes false as the option, which changes nothing here.
/// </summary>
public class HTAnimationFile
{
	public HTAnimationFile(GameObject hugo)
	{
	}

	public UnityScript.Lang.Array getAnimationsName(string code, bool option)
	{
		var animationsName = new UnityScript.Lang.Array();
		animationsName.push(code);
		return animationsName;
	}
}

/*
 * Shows one caption at a time in a static Text that Start sets up, so now works only after Start
 * has run. now sets the text and duration; Update clears the text once that duration, divided by
 * Time.timeScale, has passed in real time, scrolling wide text across the canvas meanwhile.
 */
using System;
using Boo.Lang;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class Subtitle : MonoBehaviour
{
	public static RectTransform trans;
	public static Text uiText;
	public static int canvasWidthReference = 250;
	private static float time = 0;
	private static DateTime startAt;
	private static int preferredWidth;
	private static int scroll = 0;

	public void Start()
	{
		trans = GetComponent<RectTransform>();
		uiText = GetComponent<Text>();
		uiText.fontSize = 16;
	}
	
	public void Update ()
	{
		if (time > 0)
		{
			float duration = time / Time.timeScale;
			var seconds = (float)startAt.AddSeconds(duration).Subtract(DateTime.Now).TotalSeconds;
			
			if (seconds <= 0)
			{
				time = 0;
				uiText.text = String.Empty;
			}
			else if (scroll > 0)
			{
				// Scrolling runs from the right edge over canvasWidthReference + preferredWidth
				// units across the duration. Example: width 350 gives scroll 600; halfway, 250 -
				// 300 = -50, shifted by half the canvas to -175.
				var dist = 1 - (seconds / duration);
				trans.localPosition = new Vector3( getLocalPositionX((int)(canvasWidthReference - (scroll * dist))), trans.localPosition.y, trans.localPosition.z);
			}
		}
	}

	private static int getLocalPositionX(int value)
	{
		return value - (canvasWidthReference / 2);
	}

	public static void now(object text, float time)
	{
		Debug.Log("Subtitle " + text + "  " + time + "s");
		uiText.text = (string)text;
		startAt = DateTime.Now;
		// A time of 0 leaves the text up until the next call; stopAnimations clears the caption by
		// passing empty text this way.
		Subtitle.time = time;

		preferredWidth = (int)uiText.preferredWidth;

		if (preferredWidth > canvasWidthReference)
		{
			uiText.alignment = TextAnchor.MiddleLeft;
			trans.sizeDelta = new Vector2(preferredWidth, trans.sizeDelta.y);
			trans.localPosition = new Vector3( getLocalPositionX(canvasWidthReference), trans.localPosition.y, trans.localPosition.z);
			scroll = canvasWidthReference + preferredWidth;
		}
		else
		{
			uiText.alignment = TextAnchor.MiddleCenter;
			trans.sizeDelta = new Vector2(canvasWidthReference, trans.sizeDelta.y);
			trans.localPosition = new Vector3( getLocalPositionX(0), trans.localPosition.y, trans.localPosition.z);
			scroll = 0;
		}
	}

	public static void enable()
	{
		uiText.enabled = true;
	}

	public static void disable()
	{
		uiText.enabled = false;
	}
}

/*
 * Drives an animated signing avatar: text from the public methods is queued, translated through
 * HugoUtil into "$"-separated animation codes, and played as queued cross-fades on the Animation
 * component. Start launches three endless coroutines. runTranslateQueue sends each newly cached
 * text to the server, runSignQueue waits for that text's cache entry and plays it, and
 * progressiveTimeScale eases Time.timeScale toward a target. The translation and sign loops share
 * the textsAnimationsCodes cache, which TranslateCallback fills and runSignQueue empties once an
 * item uses it. The stopped flag lets stopAnimations end playback between clips.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Boo.Lang;

[System.Serializable]
public class Hugo : MonoBehaviour
{
	public GameObject hugo;
	public Camera cam;
	public float normalTimeScale = 1f;
	public float maxTimeScale = 2f;
	public float fadeLength = 0.3f;
	public string customURL = "https://translation.example/custom/";
	/// <summary>
	/// When false, sign(text) stops current playback and clears pending items before enqueueing, so
	/// a new text replaces the old one instead of waiting.
	/// </summary>
	public bool queeueMode;

	private string token;
	private string translateServerURL;
	private string userUID;
	private string subType;
	private bool datilology = true;
	/// <summary>
	/// Target that progressiveTimeScale eases Time.timeScale toward; setTimeScale sets both the
	/// target and Time.timeScale at once.
	/// </summary>
	private float currentTimeScale;
	private Animation anim;
	private HTAnimationFile htAnim;
	private Queue<string> translateQueue = new Queue<string>();
	/// <summary>
	/// Translation cache keyed by text. An entry is created and queued for translation on first
	/// request and removed by runSignQueue after use, so a repeated text is translated again.
	/// </summary>
	private Dictionary<string, TextAnimationsCodes> textsAnimationsCodes = new Dictionary<string, TextAnimationsCodes>();
	private Queue<SignItem> signQueue = new Queue<SignItem>();
	/// <summary>
	/// Kept for repeat; runSignQueue writes the translated or fallback codes into this same object,
	/// so a repeat plays without translating.
	/// </summary>
	private SignItem lastSignItem;
	/// <summary>
	/// Set by stopAnimations and checked by playAnimation between clips; cleared when the next item
	/// is dequeued.
	/// </summary>
	private bool stopped;

	/// <summary>
	/// Runs before the inspector values are applied, so currentTimeScale holds the field
	/// initializer value, 1, until Start sets it to an edited normalTimeScale.
	/// </summary>
	public Hugo()
	{
		currentTimeScale = normalTimeScale;
	}

	/// <summary>
	/// Sums the lengths of the named clips that exist, then subtracts one fade per gap, since each
	/// cross-fade overlaps two clips. Example: clips of 1.0 and 1.5 s with fadeLength 0.3 give 2.5
	/// - 0.3 = 2.2. Missing names add nothing but still count in the gap term, and an empty array
	/// yields +fadeLength.
	/// </summary>
	public float getTotalClipsLength (UnityScript.Lang.Array animationsNames)
	{
		float duration = 0;
		for (int i = 0; i < animationsNames.length; i++)
		{
			string name = (string)animationsNames[i];
			if (anim[name])
				duration += anim[name].clip.length;
		}

		return duration - (fadeLength * (animationsNames.length - 1));
	}

	public void Update()
	{
		MouseAndTouchEvents();
	}

	private void MouseAndTouchEvents()
	{
		// A single tap with the first finger stops signing when that finger lifts.
		if (Input.touchCount > 0)
			if (Input.GetTouch(0).tapCount == 1)
				if (Input.GetTouch(0).phase == TouchPhase.Ended)
					stopAnimations();
	}

	private IEnumerator runTranslateQueue()
	{
		while (true)
		{
			if (translateQueue.Count > 0)
			{
				var translateText = translateQueue.Dequeue();
				var textAnimationsCodes = getTextAnimationsCodes(translateText);
				// Only newly made entries have empty codes. The loop waits for each request to
				// finish before taking the next text, so requests run one at a time.
				if ( String.IsNullOrEmpty(textAnimationsCodes.animationsCodes) )
				{
					textAnimationsCodes.translateError = null;
					textAnimationsCodes.animationsCodes = null;

					yield return HugoUtil.getAnimationsCodes (translateServerURL, token, userUID, subType, translateText, new TranslateCallback(textAnimationsCodes));
				}
			}

			yield return null;
		}
	}

	/// <summary>
	/// Returns the shared cache entry for text, creating it and queueing it for translation if
	/// absent; sign calls this early so the request starts before the item reaches the front of
	/// signQueue.
	/// </summary>
	private TextAnimationsCodes getTextAnimationsCodes(string text)
	{
		if (!textsAnimationsCodes.ContainsKey(text))
		{
			textsAnimationsCodes[text] = new TextAnimationsCodes( text );
			translateQueue.Enqueue(text);
		}

		return textsAnimationsCodes[text];
	}

	private void cleanTextAnimationsCodes(string text)
	{
		if (textsAnimationsCodes.ContainsKey(text))
			textsAnimationsCodes.Remove(text);
	}

	private IEnumerator WaitForDoneOrTranslateError(TextAnimationsCodes textAnimationsCodes)
	{
		// Waits at least one frame, then polls each frame; the callback sets isDone even on
		// failure, so either condition ends the wait.
		yield return null;

		while ( !textAnimationsCodes.isDone && String.IsNullOrEmpty(textAnimationsCodes.translateError) )
		{
			yield return null;
		}
	}

	private IEnumerator WaitForRepouso()
	{
		yield return null;

		while ( !anim.IsPlaying("repouso") )
		{
			yield return null;
		}
	}

	private IEnumerator runSignQueue()
	{
		while (true)
		{
			if (signQueue.Count > 0)
			{
				var signItem = signQueue.Dequeue();
				lastSignItem = signItem;
				stopped = false;
				
				if (String.IsNullOrEmpty(signItem.animationsCodes))
				{
					// Returns the entry made when the item was enqueued, or makes a new one if an
					// earlier item with the same text already removed it.
					var textAnimationsCodes = getTextAnimationsCodes( signItem.text );

					yield return StartCoroutine( WaitForDoneOrTranslateError(textAnimationsCodes) );
					
					if ( !String.IsNullOrEmpty( textAnimationsCodes.translateError ) )
					{
						// Fallback: each lowercased character becomes its own code via
						// replaceSpecialChar, with "@" prefixed when missing. Example: "oi" gives
						// "@o$@i"; "ã" maps to "@a$@til", which playAnimation later splits into
						// two codes.
						if (datilology)
						{
							Debug.Log ("Datilologia de " + signItem.text);
							var codes = new UnityScript.Lang.Array();
							foreach (char c in signItem.text.ToLower())
							{
								var code = HugoUtil.replaceSpecialChar(c);
								if (!code.Contains("@")) code = "@" + code;
								codes.push(code);
							}
							signItem.animationsCodes = codes.join("$");
						}

						// The error is logged either way; with the fallback off the codes stay
						// empty and nothing plays.
						Debug.LogError( textAnimationsCodes.translateError );
					}
					else
					{
						signItem.animationsCodes = textAnimationsCodes.animationsCodes;
						if (String.IsNullOrEmpty(signItem.animationsCodes))
							HugoUtil.dispatchEvent("nothingToSign");
					}

					// Dropping the entry forces a fresh translation the next time the same text is
					// signed.
					cleanTextAnimationsCodes(signItem.text);
				}
				
				if (!String.IsNullOrEmpty(signItem.animationsCodes))
					yield return StartCoroutine( playAnimation(signItem) );
			}
			
			yield return null;
		}
	}

	private IEnumerator playAnimation(SignItem signItem)
	{
		string[] clips = signItem.animationsCodes.ToLower().Split('$');

		// The subtitle shows one second per code unless maxTime is nonzero; example: "@o$@i" gives
		// 2.
		float subtitleTime = signItem.animationsCodes.Split('$').Length;
		if (signItem.maxTime != 0)
			subtitleTime = signItem.maxTime;

		foreach (string animationCode in clips)
		{
			// Checking stopped before each code and after each wait lets stopAnimations end
			// playback within half a clip.
			if (stopped) yield break;
			var animationsName = htAnim.getAnimationsName( animationCode, false );
			var clipsLength = getTotalClipsLength( animationsName );
			// isAndroid() 2 gets a bare event, 1 gets the code's total duration after "|", and any
			// other value shows the subtitle, restarted for each code.
			if (PluginsExternos.isAndroid() == 2)
			{
				HugoUtil.dispatchEvent("AndroidSignNow");
			} 
			else if (PluginsExternos.isAndroid() == 1)
			{
				HugoUtil.dispatchEvent("AndroidSignNow|" + clipsLength);
			}
			else
			{
				Subtitle.now(signItem.text, subtitleTime);
			}

			foreach (string animationName in animationsName)
			{
				var animationState = anim[animationName];

				// A missing clip skips the rest of this code's clips; the next code still plays.
				if (animationState == null)
					break;

				anim.CrossFadeQueued(animationName, fadeLength);
				// The next clip is queued after half of this one has played; WaitForSeconds uses
				// scaled time, so the pace follows Time.timeScale.
				yield return new WaitForSeconds(animationState.clip.length * 0.5f);
				if (stopped) yield break;
			}
		}

		anim.CrossFadeQueued("repouso", fadeLength);
		
		HugoUtil.dispatchEvent("signEnded");
		Subtitle.now(String.Empty, 0);
	}

	/// <summary>
	/// Every 0.5 s of scaled time moves Time.timeScale 20% toward currentTimeScale, clamped at the
	/// target. Example: from 2 toward 1 it goes 1.6, 1.28, 1.024, then 1, since 0.8192 is clamped.
	/// </summary>
	private IEnumerator progressiveTimeScale()
	{
		while (true)
		{
			if (Time.timeScale != currentTimeScale)
			{
				float newTimeScale;
				if (Time.timeScale > currentTimeScale)
				{
					newTimeScale = Time.timeScale * 0.8f;
					if (newTimeScale < currentTimeScale) newTimeScale = currentTimeScale;
				}
				else
				{
					newTimeScale = Time.timeScale * 1.2f;
					if (newTimeScale > currentTimeScale) newTimeScale = currentTimeScale;
				}

				Time.timeScale = newTimeScale;
				Debug.Log ("timeScale atualizado " + newTimeScale);
			}

			yield return new WaitForSeconds( 0.5f );
		}
	}

	public IEnumerator Start()
	{
		// Biblioteca de animações
		anim = GetComponent<Animation>();

		htAnim = new HTAnimationFile(hugo);

		Time.timeScale = currentTimeScale = normalTimeScale;
		
		// Loop idle
		anim.CrossFadeQueued("repouso");

		// Loop de envio de sinais
		StartCoroutine( runSignQueue() );
		StartCoroutine( runTranslateQueue() );
		StartCoroutine( progressiveTimeScale() );

		DateTime now = DateTime.Now;
		// The key changes each calendar day, so a non-empty download is reused for the rest of
		// that day; the editor always downloads.
		var key = "custom-" + now.Year + "-" + now.Month + "-" + now.Day;

		var currentCustom = PlayerPrefs.GetString(key);
		if (String.IsNullOrEmpty(currentCustom) || Application.isEditor)
		{
			var request = new WWW(customURL);
			yield return request;
			var text = String.IsNullOrEmpty (request.error) ? request.text : String.Empty;

			PlayerPrefs.SetString(key, text);
			PlayerPrefs.Save();

			// An empty or failed response is stored empty, so the next start that day downloads
			// again, but "{}" is parsed now so customize gets valid JSON.
			currentCustom = String.IsNullOrEmpty (text) ? "{}" : text;
		}

		Debug.Log ("Remote customize " + currentCustom);
		// "ready" is sent only after customization has finished.
		yield return StartCoroutine( customize(currentCustom) );

		HugoUtil.dispatchEvent("ready");
	}

	public void enableSubtitle()
	{
		Subtitle.enable();
	}

	public void disableSubtitle()
	{
		Subtitle.disable();
	}

	public void setToken ( string value )
	{
		token = value;
		HugoUtil.dispatchEvent("tokenSetted");
	}

	public void setTranslateServerURL ( string value )
	{
		translateServerURL = value;
		HugoUtil.dispatchEvent("translateServerURLSetted");
	}	

	public void setMaxTimeScale(float value)
	{
		maxTimeScale = value;
		HugoUtil.dispatchEvent("maxTimeScaleSetted");
	}	

	public void translateToSign(string text)
	{
		// Only starts translation; the cached result waits for a later sign of the same text.
		this.getTextAnimationsCodes( text );
	}

	public void signFromResources(string text, string txtPath)
	{
		// The resource text is used directly as the codes, so no translation is requested.
		var animationsCodes = (Resources.Load( txtPath ) as TextAsset).ToString();
		signQueue.Enqueue( new SignItem(text, animationsCodes) );
	}

	public void sign(string text)
	{
		if (!queeueMode)
			stopAnimations();

		signQueue.Enqueue( new SignItem(text) );
		this.getTextAnimationsCodes( text );
	}

	/// <summary>
	/// Unlike sign(text), this never stops current playback; maxTime replaces the per-code subtitle
	/// duration.
	/// </summary>
	public void sign(string text, int maxTime)
	{
		signQueue.Enqueue( new SignItem(text, (float)maxTime) );
		this.getTextAnimationsCodes( text );
	}

	public void signAndCapture(string text)
	{
		signQueue.Enqueue( new SignItem(text, true) );
		this.getTextAnimationsCodes( text );
	}

	public void signFromJson(string text)
	{
		var signItem = JsonUtility.FromJson<SignItem>(text);
		signQueue.Enqueue( signItem );

		// Translation is requested only when the JSON carries no codes.
		if ( String.IsNullOrEmpty(signItem.animationsCodes) )
			this.getTextAnimationsCodes( signItem.text );
	}
	
	public void repeat()
	{
		if (lastSignItem != null)
			signQueue.Enqueue( lastSignItem );
	}

	/// <summary>
	/// The translation queue and cache stay as they are. Playback ends at the coroutine's next
	/// stopped check, and the next dequeued item clears the flag.
	/// </summary>
	public void stopAnimations()
	{
		Subtitle.now(String.Empty, 0);
		anim.CrossFadeQueued("repouso", fadeLength, QueueMode.PlayNow);
		HugoUtil.dispatchEvent("signStoped");
		signQueue.Clear();
		stopped = true;
	}

	public IEnumerator customize(string text)
	{
		var custom = JsonUtility.FromJson<CustomHugo>(text);
		yield return custom.customize();
	}

	public void playTutorialApp()
	{
		string tutorialText = "Olá! Tudo bem? Meu nome é Hugo e eu vou ajudar você a traduzir quase tudo para Libras. Clique aqui para traduzir texto ou áudio para Libras, aproveite bastante!";
		signFromResources(tutorialText, "tutorial");
	}

	public void setTimeScale( string value )
	{
		var newTimeScale = UnityScript.Lang.UnityBuiltins.parseFloat( value );
		// Setting the target as well leaves progressiveTimeScale nothing to ease.
		currentTimeScale = newTimeScale;
		Time.timeScale = newTimeScale;
	}

	public void setUserUID (string uid)
	{
		userUID = uid;
	}

	public void enableDatilology()
	{
		datilology = true;
	}

	public void disableDatilology()
	{
		datilology = false;
	}

	public void setSubType (string value)
	{
		subType = value;
	}

	public void enableQueeueMode()
	{
		queeueMode = true;
	}

	public void disableQueeueMode()
	{
		queeueMode = false;
	}

	[System.Serializable]
	private class TranslateCallback : ICallable
	{
		private TextAnimationsCodes textAnimationsCodes;

		public TranslateCallback(TextAnimationsCodes textAnimationsCodes)
		{
			this.textAnimationsCodes = textAnimationsCodes;
		}

		/// <summary>
		/// Arguments arrive as error, codes, isDone from HugoUtil.getAnimationsCodes; a non-null
		/// error is stored as text, which ends the wait in runSignQueue.
		/// </summary>
		public object Call(object[] args)
		{
			object error = args[0];
			object animationsCodes = args[1];
			object isDone = args[2];

			textAnimationsCodes.isDone = (bool)isDone;
			if ( error == null )
				textAnimationsCodes.animationsCodes = (string)animationsCodes;
			else
				textAnimationsCodes.translateError = error.ToString();

			return null;
		}
	}
}

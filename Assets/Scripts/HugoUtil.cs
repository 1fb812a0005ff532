/*
 * Helpers for the avatar: they forward named events to PluginsExternos, post text to a translation
 * server with a callback, and map single characters to animation codes.
 */
using System;
using System.Collections;
using UnityEngine;
using Boo.Lang;

[System.Serializable]
public class HugoUtil
{
	public static void dispatchEvent(string @event)
	{
		PluginsExternos.call( @event );
	}

	/// <summary>
	/// Posts q with legacy=true, adding token, uid and subtype only when non-empty, then reports to
	/// callback as (error, codes, isDone), with the "translating" and result events dispatched
	/// around it.
	/// </summary>
	public static IEnumerator getAnimationsCodes(string translateServerURL, string token, string userUID, string subtype, string q, ICallable callback)
	{
		dispatchEvent("translating");

		WWWForm form = new WWWForm();
		form.AddField("q", q);
		form.AddField("legacy", "true");

		if (!String.IsNullOrEmpty( token ))
			form.AddField("token", token);

		if (!String.IsNullOrEmpty( userUID ))
			form.AddField("uid", userUID);

		if (!String.IsNullOrEmpty( subtype ))
			form.AddField("subtype", subtype);

		WWW request = new WWW(translateServerURL, form);

		yield return request;

		if (request != null && request.isDone)
		{
			if (!String.IsNullOrEmpty( request.error ))
			{
				dispatchEvent("errorOnTranslate");
				yield return callback.Call(new object[] { request.error, null, request.isDone });
			}
			else
			{
				dispatchEvent("translated");
				yield return callback.Call(new object[] { null, request.text, request.isDone });
			}
		}
		else
		{
			yield return callback.Call(new object[] { "Erro na requisição da tradução" });
		}
	}

	public static string replaceSpecialChar(char text)
	{
		return text.ToString ()
			.Replace("ç", "@ced" )
			.Replace("ã", "@a$@til" )
			.Replace("á", "@a$@agu" )
			.Replace("à", "@a$@cra" )
			.Replace("â", "@a$@cir" )
			.Replace("é", "@e$@agu" )
			.Replace("ê", "@e$@cir" )
			.Replace("í", "@i$@agu" )
			.Replace("õ", "@o$@til" )
			.Replace("ó", "@o$@agu" )
			.Replace("ô", "@o$@cir" )
			.Replace("ú", "@u$@agu" )
			.Replace("!", "@exclamacao")
			.Replace("?", "@interrogacao")
			.Replace(".", "@ponto")
			.Replace(" ", "@espaco");
	}
}

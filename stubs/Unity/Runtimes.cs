// Stand-in for Unity's script runtimes, Boo.Lang and UnityScript.Lang: the members the scripts call.
using System.Collections;
using System.Globalization;

namespace Boo.Lang
{
	public class Hash : Hashtable
	{
	}

	public interface ICallable
	{
		object Call(object[] args);
	}
}

namespace UnityScript.Lang
{
	public class Array : ArrayList
	{
		public int length => Count;

		public void push(object value)
		{
			Add(value);
		}

		public string join(string separator)
		{
			return string.Join(separator, ToArray());
		}
	}

	public static class UnityBuiltins
	{
		public static float parseFloat(string value)
		{
			return float.Parse(value, CultureInfo.InvariantCulture);
		}
	}
}

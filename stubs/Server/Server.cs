// Stand-in for the translation and customization server, on 127.0.0.1 at the port given. A POST
// translates the form's q: a code a word, lower-cased, punctuation dropped, joined by "$". A GET
// serves the file at that path from the folder given; a missing file answers 404 with a short text.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

public class Server
{
	private HttpListener listener = new HttpListener();
	private string folder;

	public Server(int port, string folder)
	{
		this.folder = folder;
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		Task.Run(serve);
	}

	public static void Main(string[] args)
	{
		new Server(int.Parse(args[0]), args[1]);
		Thread.Sleep(Timeout.Infinite);
	}

	private void serve()
	{
		while (true)
		{
			var context = listener.GetContext();
			var request = context.Request;
			var answer = new byte[0];
			if (request.HttpMethod == "POST")
			{
				var form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());
				Console.WriteLine("POST " + string.Join(" ", form.AllKeys.Select(key => key + "=" + form[key])));
				answer = Encoding.UTF8.GetBytes(string.Join("$", Regex.Matches(form["q"] ?? "", @"\w+").Select(word => word.Value.ToLower())));
			}
			else
			{
				var file = Path.Combine(folder, request.Url.LocalPath.TrimStart('/'));
				Console.WriteLine("GET " + request.Url.LocalPath);
				if (File.Exists(file))
					answer = File.ReadAllBytes(file);
				else
				{
					context.Response.StatusCode = 404;
					answer = Encoding.UTF8.GetBytes("Not found");
				}
			}

			context.Response.OutputStream.Write(answer);
			context.Response.Close();
		}
	}
}

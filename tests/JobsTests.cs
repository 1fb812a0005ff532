using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The jobs of ../shared/JOBS.md, on the scene the example builds, its commands and the stand-in's
// player loop with simulated frame times; the stand-in server runs in-process.
public class JobsTests
{
	/// <summary>
	/// Picked once per run, so the static server and every test share one port.
	/// </summary>
	private static int port = freePort();
	private static Server server = new Server(port, Path.Combine(AppContext.BaseDirectory, "served"));
	private static string address = "http://127.0.0.1:" + port;
	private StringWriter output = new StringWriter();
	private GameObject avatar;

	public JobsTests()
	{
		// The server's task and the `WWW` tasks write from other threads, so the writer is
		// synchronized.
		Console.SetOut(TextWriter.Synchronized(output));
		// A new prefs file per test means the day's cached customization from an earlier test is
		// never found.
		PlayerPrefs.path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
	}

	/// <summary>
	/// Binding port 0 lets the system choose an unused port, and stopping the listener frees it
	/// again; a second call is also used as an address where nothing listens.
	/// </summary>
	private static int freePort()
	{
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		var free = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return free;
	}

	private string[] lines => output.ToString().Split('\n');

	/// <summary>
	/// 10 is the length of "hugoEvent ", so only the event name is kept.
	/// </summary>
	private string[] events => lines.Where(l => l.StartsWith("hugoEvent ")).Select(l => l.Substring(10)).ToArray();

	private string[] clips => lines.Where(l => l.StartsWith("Clip ")).Select(l => l.Substring(5)).ToArray();

	private string[] posts => lines.Where(l => l.StartsWith("POST ")).ToArray();

	private Hugo hugo => avatar.GetComponent<Hugo>();

	private void start(string at = null)
	{
		avatar = Program.buildScene(at ?? address);
		// `start` returns only once the scene has sent "ready".
		run(() => events.Contains("ready"));
	}

	private void run(Func<bool> until)
	{
		// Runs at most 3000 frames, which is 150 game seconds. The 1 ms sleep lets the HTTP tasks
		// finish between frames, and a condition still false afterwards fails the assertion.
		for (var i = 0; i < 3000 && !until(); i++)
		{
			PlayerLoop.frame(0.05f);
			Thread.Sleep(1);
		}
		Assert.True(until());
	}

	// Until the given number of signs has ended and the clips they queued have played.
	private void played(int signs = 1)
	{
		// Since every clip built by the example lasts 1 s, the extra 8 game seconds let the clips
		// queued after the last `signEnded` play out.
		run(() => events.Count(e => e == "signEnded") == signs);
		var rest = Time.time + 8;
		run(() => Time.time > rest);
	}

	private Renderer part(string name)
	{
		return GameObject.Find("Hugo/UNT-" + name).GetComponent<Renderer>();
	}

	[Fact]
	public void startDownloadsTheCustomizationOnceADay()
	{
		start();
		Assert.Equal(new[] { "translateServerURLSetted", "customizeReady", "ready" }, events);
		Assert.Equal("repouso", clips.Single());
		Assert.Equal("CHAPEU_NATAL_DEFAULT", part("CHAPEU_NATAL").material.mainTexture.name);
		var day = "custom-" + DateTime.Now.Year + "-" + DateTime.Now.Month + "-" + DateTime.Now.Day;
		Assert.Equal(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "served", "custom.json")), PlayerPrefs.GetString(day));

		// The second start falls on the same day and finds the stored customization, so the server
		// still logs one GET.
		start();
		Assert.Single(lines, l => l == "GET /custom.json");
		Assert.True(part("CHAPEU_NATAL").enabled);
	}

	[Fact]
	public void startWithoutTheServerAppliesTheDefaults()
	{
		start("http://127.0.0.1:" + freePort());
		Assert.Equal(new[] { "translateServerURLSetted", "customizeReady", "ready" }, events);
		Assert.Contains("Remote customize {}", lines);
		Assert.Equal("PELE_DEFAULT", part("CABECA").material.mainTexture.name);
		Assert.Equal("CAMISA_LONGA_DEFAULT", part("CAMISA_MLONGA").material.mainTexture.name);
		Assert.False(part("CHAPEU_NATAL").enabled);

		// An error answer's body is neither applied nor kept for the day.
		avatar = Program.buildScene(address);
		// `buildScene` runs no frame, so setting the URL here still comes before `Start`. The
		// count of 2 includes the first scene's "ready", which is still in the output.
		hugo.customURL = address + "/missing.json";
		run(() => events.Count(e => e == "ready") == 2);
		Assert.Equal("", PlayerPrefs.GetString("custom-" + DateTime.Now.Year + "-" + DateTime.Now.Month + "-" + DateTime.Now.Day));
	}

	[Fact]
	public void windowedStart()
	{
		Program.buildScene(address);
		// One frame is enough because `Start` runs in it, while `PlayerLoop.reset` had set full
		// screen back on.
		PlayerLoop.frame(0.05f);
		Assert.False(Screen.fullScreen);
	}

	[Fact]
	public void signTranslatesAndPlaysEachCode()
	{
		start();
		Program.run("Hugo sign Olá, tudo bem?");
		played();
		Assert.Contains("POST q=Olá, tudo bem? legacy=true", posts);
		// `Skip(3)` drops the three events of the start.
		Assert.Equal(new[] { "signStoped", "translating", "translated", "signEnded" }, events.Skip(3));
		Assert.Equal(new[] { "repouso", "repouso", "olá", "tudo", "bem", "repouso" }, clips);
		Assert.Equal(3, lines.Count(l => l == "Subtitle Olá, tudo bem?  3s"));
		Assert.Equal("", Subtitle.uiText.text);
	}

	[Fact]
	public void queueModeKeepsSignsWaitingTheirTurn()
	{
		start();
		Program.run("Hugo sign tudo");
		Program.run("Hugo sign bem");
		// Without queue mode the second sign replaces the first before "tudo" plays.
		played();
		Assert.DoesNotContain("tudo", clips);

		Program.run("Hugo enableQueeueMode");
		Program.run("Hugo sign tudo");
		Program.run("Hugo sign bem");
		played(3);
		Assert.Equal(new[] { "bem", "repouso", "tudo", "repouso", "bem", "repouso" }, clips.Skip(3));
		Assert.Equal(2, events.Count(e => e == "signStoped"));

		Program.run("Hugo disableQueeueMode");
		// The server drops punctuation, so "?!" translates to nothing.
		Program.run("Hugo sign ?!");
		run(() => events.Contains("nothingToSign"));
		Assert.Equal(3, events.Count(e => e == "signStoped"));
	}

	[Fact]
	public void settingsGoWithTheNextRequest()
	{
		start();
		Program.run("Hugo setToken abc");
		Program.run("Hugo setUserUID 7");
		Program.run("Hugo setSubType libras");
		Program.run("Hugo setMaxTimeScale 3");
		Program.run("Hugo translateToSign tudo");
		run(() => posts.Length == 1);
		Assert.Equal("POST q=tudo legacy=true token=abc uid=7 subtype=libras", posts[0]);
		Assert.Equal(new[] { "tokenSetted", "maxTimeScaleSetted" }, events.Skip(3).Take(2));
		Assert.Equal(3, hugo.maxTimeScale);

		// With the values emptied, the next POST carries only q and legacy.
		Program.run("Hugo setToken ");
		Program.run("Hugo setUserUID ");
		Program.run("Hugo setSubType ");
		Program.run("Hugo translateToSign bem");
		run(() => posts.Length == 2);
		Assert.Equal("POST q=bem legacy=true", posts[1]);
	}

	[Fact]
	public void failedTranslationIsFingerspelled()
	{
		// With no server at this port the translation fails and the text is fingerspelled: "é"
		// plays "@e" then "@agu", and the space plays "@espaco".
		start("http://127.0.0.1:" + freePort());
		Program.run("Hugo sign é b");
		played();
		Assert.Contains("errorOnTranslate", events);
		Assert.Contains("Datilologia de é b", lines);
		Assert.Equal(new[] { "@e", "@agu", "@espaco", "@b", "repouso" }, clips.Skip(2));

		Program.run("Hugo disableDatilology");
		Program.run("Hugo sign b");
		// With fingerspelling off, the failed sign logs an error instead of playing letters.
		run(() => lines.Count(l => l.StartsWith("Error: ")) == 2);
		Program.run("Hugo enableDatilology");
		Program.run("Hugo sign b");
		played(2);
		// The single "Datilologia de b" line shows that the sign made while fingerspelling was off
		// was never spelled.
		Assert.Equal(1, lines.Count(l => l == "Datilologia de b"));
	}

	[Fact]
	public void preTranslatedTextIsNotAskedAgain()
	{
		start();
		Program.run("Hugo translateToSign tudo bem");
		run(() => events.Contains("translated"));
		Program.run("Hugo sign tudo bem");
		played();
		// The second sign reuses the translation of the same text, so only one request is made.
		Assert.Single(posts);
		Assert.Equal(new[] { "tudo", "bem", "repouso" }, clips.Skip(2));
	}

	[Fact]
	public void signFromJsonPlaysItsCodesOrTranslatesItsText()
	{
		start();
		// Given codes are played without a request, and maxTime 5 shows in the subtitle line.
		Program.run("Hugo signFromJson {\"text\":\"ab\",\"animationsCodes\":\"@a$@b\",\"maxTime\":5}");
		played();
		Assert.Empty(posts);
		Assert.Contains("Subtitle ab  5s", lines);

		Program.run("Hugo signFromJson {\"text\":\"tudo\"}");
		played(2);
		Assert.Single(posts);
		Assert.Equal(new[] { "@a", "@b", "repouso", "tudo", "repouso" }, clips.Skip(1));
	}

	[Fact]
	public void tutorialPlaysTheCodesOfItsResource()
	{
		start();
		Program.run("Hugo playTutorialApp");
		played();
		Assert.Empty(posts);
		// The first clip is the start's rest and the last is the rest after the tutorial.
		Assert.Equal(Resources.Load("tutorial").ToString().Split('$'), clips.Skip(1).SkipLast(1));
		Assert.Contains(lines, l => l.StartsWith("Subtitle Olá! Tudo bem? Meu nome é Hugo") && l.EndsWith("29s"));
	}

	[Fact]
	public void repeatPlaysTheLastItemAgain()
	{
		start();
		// With nothing played yet, `repeat` plays no clip for 5 game seconds.
		Program.run("Hugo repeat");
		run(() => Time.time > 5);
		Assert.Single(clips);

		Program.run("Hugo sign bem");
		played();
		Program.run("Hugo repeat");
		played(2);
		Assert.Single(posts);
		Assert.Equal(new[] { "bem", "repouso", "bem", "repouso" }, clips.Skip(2));
	}

	[Fact]
	public void stopRestsTheAvatarAndEmptiesTheQueue()
	{
		start();
		// A sign waiting for its translation is not played after the stop.
		Program.run("Hugo sign tudo");
		// One frame sends the translation request, and the stop comes before its answer.
		PlayerLoop.frame(0.05f);
		Program.run("Hugo stopAnimations");

		Program.run("Hugo signFromJson {\"text\":\"ac\",\"animationsCodes\":\"@a$@c\"}");
		Program.run("Hugo signFromJson {\"text\":\"b\",\"animationsCodes\":\"@b\"}");
		run(() => clips.Contains("@a"));
		Program.run("Hugo stopAnimations");
		Assert.Equal("", Subtitle.uiText.text);
		Assert.Equal("repouso", clips.Last());
		Assert.Equal("signStoped", events.Last());
		played(0);
		// Of the two JSON signs only "@a" started; the stop cut off "@c" and "@b".
		Assert.Equal(new[] { "repouso", "repouso", "repouso", "@a", "repouso" }, clips);
		Assert.DoesNotContain("signEnded", events);

		// A tap after the stop sends a fourth "signStoped".
		Program.run("tap");
		PlayerLoop.frame(0.05f);
		Assert.Equal(4, events.Count(e => e == "signStoped"));
	}

	[Fact]
	public void timeScaleMovesTowardItsTarget()
	{
		start();
		Program.run("Hugo setTimeScale 1.5");
		Assert.Equal(1.5f, Time.timeScale);

		Program.run("Hugo setTimeScale 1");
		Time.timeScale = 2;
		run(() => Time.timeScale == 1);
		// Starting from 2, each logged step is 0.8 of the last (1.6, 1.28, 1.024) until it settles
		// on 1.
		Assert.Equal(new[] { 1.6, 1.28, 1.024, 1 }, lines.Where(l => l.StartsWith("timeScale atualizado ")).Select(l => Math.Round(float.Parse(l.Substring(21)), 3)));
	}

	[Fact]
	public void subtitleScrollsWhenWideAndClearsAfterItsTime()
	{
		Program.buildScene(address);
		PlayerLoop.frame(0.05f);
		// A short text is centred at x -125, while a wide one is left-aligned and starts at 125.
		Subtitle.now("Olá", 1);
		Assert.Equal(TextAnchor.MiddleCenter, Subtitle.uiText.alignment);
		Assert.Equal(-125, Subtitle.trans.localPosition.x);

		Subtitle.now("Meu nome é Hugo e eu vou ajudar você", 0.4f);
		Assert.Equal(TextAnchor.MiddleLeft, Subtitle.uiText.alignment);
		Assert.Equal(125, Subtitle.trans.localPosition.x);
		// The real sleeps of 200 and 250 ms carry the text past its 0.4 s, while the frames add
		// only 0.1 game seconds.
		Thread.Sleep(200);
		PlayerLoop.frame(0.05f);
		Assert.InRange(Subtitle.trans.localPosition.x, -125 - 288, 0);
		Thread.Sleep(250);
		PlayerLoop.frame(0.05f);
		Assert.Equal("", Subtitle.uiText.text);

		Program.run("Hugo disableSubtitle");
		Assert.False(Subtitle.uiText.enabled);
		Program.run("Hugo enableSubtitle");
		Assert.True(Subtitle.uiText.enabled);
	}

	[Fact]
	public void customizeLoadsEachAttributesTexture()
	{
		start();
		// "pele" reaches the arms through a resource path, "manga_curta" is fetched from the
		// server, and an empty "cinto" hides the belt.
		Program.run("Hugo customize {\"pele\":\"Hugo/Textures/CHAPEU_PALHA_DEFAULT\",\"manga_curta\":\"" + address + "/camisa.png\",\"cinto\":\"\"}");
		run(() => events.Count(e => e == "customizeReady") == 2);
		Assert.Equal("CHAPEU_PALHA_DEFAULT", part("BRACOS").material.mainTexture.name);
		Assert.Equal("CALCA_DEFAULT", part("SAPATO").material.mainTexture.name);
		Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "served", "camisa.png")), part("CAMISA_MCURTA").material.mainTexture.bytes);
		Assert.True(part("CAMISA_MCURTA").enabled);
		Assert.False(part("CINTO").enabled);
	}

	[Fact]
	public void androidModesSendTheSignsStartInsteadOfTheSubtitle()
	{
		start();
		PlayerPrefs.SetInt("android", 1);
		Program.run("Hugo signFromJson {\"text\":\"a\",\"animationsCodes\":\"@a\"}");
		played();
		PlayerPrefs.SetInt("android", 2);
		Program.run("Hugo repeat");
		played(2);
		PlayerPrefs.SetInt("android", 0);
		Program.run("Hugo repeat");
		played(3);
		// Mode 1 sends the sign's start with its length of 1 s, mode 2 sends the start alone, and
		// only mode 0 writes the subtitle.
		Assert.Equal(new[] { "AndroidSignNow|1", "signEnded", "AndroidSignNow", "signEnded", "signEnded" }, events.Skip(3));
		Assert.Single(lines, l => l == "Subtitle a  1s");
	}

	[Fact]
	public void cameraEasesToTheZoomPicked()
	{
		Program.buildScene(address);
		var camera = GameObject.Find("Camera").transform;
		PlayerLoop.frame(0.05f);
		Assert.Equal(-0.4f, camera.localPosition.z, 4);

		// After each command the test waits for frames until the camera's z is within 0.01 of the
		// zoom expected.
		foreach (var (command, z) in new[] { ("pinch -4", -4f), ("pinch -3", -2f), ("scroll -1", -4f), ("scroll 1", -2f), ("Camera zoomOut", -4f), ("Camera zoomIn", -2f) })
		{
			Program.run(command);
			run(() => Math.Abs(camera.localPosition.z - z) < 0.01f);
		}
	}

	[Fact]
	public void dragTurnsTheAvatar()
	{
		avatar = Program.buildScene(address);
		Program.run("drag 3");
		// A drag of 3 turns the avatar by -600 degrees, given in radians.
		Assert.Equal(-3 * 200 * Mathf.Deg2Rad, avatar.transform.eulerAngles.y, 4);
	}

	[Fact]
	public void totalClipsLengthTakesOffTheFades()
	{
		start();
		foreach (var name in new[] { "x", "y", "z" })
			avatar.GetComponent<Animation>().AddClip(new AnimationClip { name = name, length = 2 }, name);
		var names = new UnityScript.Lang.Array { "x", "y", "z" };
		// Three 2 s clips make 6 s; with the fades taken off that is 5.4, and a name with no clip
		// takes off a further 0.3.
		Assert.Equal(5.4f, hugo.getTotalClipsLength(names), 4);
		names.push("missing");
		Assert.Equal(5.1f, hugo.getTotalClipsLength(names), 4);
	}

	[Fact]
	public void signWithMaxTimeKeepsTheSubtitleThatLong()
	{
		start();
		// maxTime 7 replaces the length worked out from the clips in the subtitle.
		hugo.sign("tudo bem", 7);
		played();
		Assert.Equal(2, lines.Count(l => l == "Subtitle tudo bem  7s"));
	}
}

// The host stands in for the Unity player: Player builds the start scene from settings.json, runs frames in real
// time and carries out a player's commands (show, tap, type, key, wait) the same way for the console and the tests.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
	public class Player
	{
		public const double FrameSeconds = 1.0 / 30;
		public JsonElement Settings { get; private set; }

		// Builds the start scene (settings "startScene", or `scene`); frames run on RunFrame / RunFor.
		public static Player Start(string settingsPath = null, string dataFolder = null, string serverUrl = null, string scene = null)
		{
			settingsPath = SettingsPath(settingsPath);
			var settings = LoadSettings(settingsPath);
			EngineLoop.Reset();
			FreshStatics();
			Application.DataFolder = Path.GetFullPath(dataFolder ?? settings.GetProperty("dataFolder").GetString());
			Directory.CreateDirectory(Application.DataFolder);
			Facebook.Unity.FB.StandIn.Reset();
			if (settings.TryGetProperty("facebook", out var fb))
			{
				Facebook.Unity.FB.StandIn.UserId = Str(fb, "userId") ?? Facebook.Unity.FB.StandIn.UserId;
				Facebook.Unity.FB.StandIn.UserName = Str(fb, "userName") ?? Facebook.Unity.FB.StandIn.UserName;
				Facebook.Unity.FB.StandIn.AppLinkUrl = Str(fb, "appLink") ?? "";
			}
			OnePF.OpenIAB.StorePrices.Clear();
			if (settings.TryGetProperty("storePrices", out var prices))
				foreach (var sku in prices.EnumerateObject()) OnePF.OpenIAB.StorePrices[sku.Name] = sku.Value.GetString();
			serverUrl = serverUrl ?? "http://127.0.0.1:" + settings.GetProperty("server").GetProperty("port").GetInt32() + "/";
			WWW.Redirects.Clear();
			if (settings.TryGetProperty("redirects", out var redirects))
				foreach (var r in redirects.EnumerateObject()) WWW.Redirects[r.Name] = r.Value.GetString().Replace("{server}", serverUrl);
			var builder = new SceneBuilder(settings, serverUrl);
			SceneManager.SceneBuilder = builder.Build;
			builder.Build(scene ?? settings.GetProperty("startScene").GetString());
			return new Player { Settings = settings };
		}

		static List<(FieldInfo f, object v)> statics;

		// A new start in the same process (tests) gets the game's static fields as a fresh process has them:
		// taken at the first start, put back at every later one.
		static void FreshStatics()
		{
			if (statics != null) { foreach (var (f, v) in statics) f.SetValue(null, v); return; }
			statics = typeof(Quiz).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters)
				.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				.Where(f => !f.IsLiteral && !f.IsInitOnly).Select(f => (f, f.GetValue(null))).ToList();
		}

		public static string SettingsPath(string path) { return Path.GetFullPath(path ?? Path.Combine(AppContext.BaseDirectory, "settings.json")); }
		public static JsonElement LoadSettings(string path) { return JsonDocument.Parse(File.ReadAllText(SettingsPath(path))).RootElement; }

		static string Str(JsonElement e, string name)
		{
			return e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
		}

		public bool Quit { get { return EngineLoop.QuitRequested; } }

		public void RunFrame() { EngineLoop.RunFrame(); }

		// Runs frames in real time at 30 fps for the given seconds (stops early on Application.Quit).
		public void RunFor(double seconds)
		{
			var sw = Stopwatch.StartNew();
			do
			{
				var start = sw.Elapsed.TotalSeconds;
				RunFrame();
				var rest = FrameSeconds - (sw.Elapsed.TotalSeconds - start);
				if (rest > 0) Thread.Sleep(TimeSpan.FromSeconds(rest));
			} while (sw.Elapsed.TotalSeconds < seconds && !Quit);
		}

		// Runs frames until the condition holds; false on time-out.
		public bool RunUntil(Func<bool> done, double timeoutSeconds = 10)
		{
			var sw = Stopwatch.StartNew();
			while (!done())
			{
				if (sw.Elapsed.TotalSeconds > timeoutSeconds || Quit) return false;
				RunFor(FrameSeconds);
			}
			return true;
		}

		public string CurrentScreen
		{
			get { return Quiz.instance && Quiz.instance.currScreen ? Quiz.instance.currScreen.name : null; }
		}

		static IEnumerable<GameObject> Active(GameObject go)
		{
			if (!go || !go.activeSelf) yield break;
			yield return go;
			for (int i = 0; i < go.transform.childCount; i++)
				foreach (var c in Active(go.transform.GetChild(i).gameObject)) yield return c;
		}

		static IEnumerable<GameObject> ActiveObjects { get { return EngineLoop.RootObjects.ToList().SelectMany(Active); } }

		// Names an object by its path from its root; "[k]" tells same-named siblings apart.
		public static string PathOf(GameObject go)
		{
			var parts = new List<string>();
			for (var t = go.transform; t != null; t = t.parent)
			{
				string n = t.name;
				if (t.parent != null)
				{
					var same = Enumerable.Range(0, t.parent.childCount).Select(t.parent.GetChild).Where(x => x.name == n).ToList();
					if (same.Count > 1) n += "[" + same.IndexOf(t) + "]";
				}
				parts.Insert(0, n);
			}
			return string.Join("/", parts);
		}

		// The path without a last segment that only names the widget's type ("refCode/InputField" -> "refCode").
		static string Short(GameObject go)
		{
			var p = PathOf(go);
			return go.transform.parent && SceneBuilder.NameOf(go.transform) != go.name ? p.Substring(0, p.LastIndexOf('/')) : p;
		}

		static string Q(string s) { return "\"" + (s ?? "").Replace("\n", "\\n") + "\""; }

		// The current screen, then every active Text, InputField, Button, Toggle and the GUI controls of the last frame.
		public string Show()
		{
			var sb = new StringBuilder();
			sb.AppendLine("screen: " + (CurrentScreen ?? "-"));
			foreach (var go in ActiveObjects)
			{
				string path = PathOf(go);
				if (go.GetComponent<Button>() is Button b && b.enabled)
					sb.AppendLine("button " + path + " " + Q(LabelOf(go)?.text) + (b.IsInteractable() ? "" : " (disabled)"));
				if (go.GetComponent<Toggle>() is Toggle tg && tg.enabled)
					sb.AppendLine("toggle " + path + (tg.isOn ? " [x] " : " [ ] ") + Q(LabelOf(go)?.text));
				if (go.GetComponent<InputField>() is InputField f && f.enabled)
					sb.AppendLine("input  " + path + " " + Q(f.text));
				if (go.GetComponent<Text>() is Text t && t.enabled && !IsLabel(go))
					sb.AppendLine("text   " + path + " " + Q(t.text));
			}
			for (int i = 0; i < GUI.Controls.Count; i++)
			{
				var c = GUI.Controls[i];
				sb.AppendLine("gui #" + i + " " + c.Kind + " " + Q(c.Text) + (c.Options != null ? " [" + string.Join("|", c.Options) + "] selected " + c.Selected : ""));
			}
			return sb.ToString();
		}

		// A Button's or Toggle's label: the first active Text among its direct children (shown on its line).
		static Text LabelOf(GameObject go)
		{
			return Enumerable.Range(0, go.transform.childCount).Select(i => go.transform.GetChild(i).GetComponent<Text>()).FirstOrDefault(t => t && t.gameObject.activeInHierarchy);
		}

		static bool IsLabel(GameObject go)
		{
			var p = go.transform.parent;
			return p != null && (p.GetComponent<Button>() || p.GetComponent<Toggle>()) && LabelOf(p.gameObject) == go.GetComponent<Text>();
		}

		// A trailing " #n" picks the n-th of several matches.
		static int Nth(ref string what)
		{
			int n = 0, hash = what.LastIndexOf(" #");
			if (hash > 0 && int.TryParse(what.Substring(hash + 2), out n)) what = what.Substring(0, hash);
			return n;
		}

		// "name" or "name #n": the active objects with T whose path is `name` or ends with "/name".
		static T Pick<T>(string what) where T : Component
		{
			int n = Nth(ref what);
			var all = ActiveObjects.Select(g => g.GetComponent<T>()).Where(c => c).ToList();
			var hits = all.Where(c => PathOf(c.gameObject) == what).ToList();
			if (hits.Count == 0) hits = all.Where(c => PathOf(c.gameObject).EndsWith("/" + what) || Short(c.gameObject).EndsWith("/" + what)).ToList();
			return n < hits.Count ? hits[n] : null;
		}

		// Taps a Button (by path or label) or Toggle by path, a GUI control by index or label, or calls `Component.Method [arg] [#n]` on an active object.
		public void Tap(string what)
		{
			what = what.Trim();
			var words = what.Split(' ');
			if (int.TryParse(words[0], out int gi))
			{
				if (words.Length > 1) GUI.Select(gi, int.Parse(words[1])); else GUI.Click(gi);
				return;
			}
			var b = Pick<Button>(what) ?? ActiveObjects.Select(g => g.GetComponent<Button>())
				.FirstOrDefault(x => x && string.Equals(LabelOf(x.gameObject)?.text, what, StringComparison.OrdinalIgnoreCase));
			if (b)
			{
				EventSystem.current.currentSelectedGameObject = b.gameObject;
				if (!b.IsInteractable()) throw new InvalidOperationException(what + " is not interactable");
				b.onClick.Invoke();
				return;
			}
			if (Pick<Toggle>(what) is Toggle tg) { tg.isOn = !tg.isOn; return; }
			int g = GUI.Controls.FindIndex(c => c.Kind == "Button" && c.Text == what);
			if (g >= 0) { GUI.Click(g); return; }
			CallHandler(what);
		}

		void CallHandler(string what)
		{
			int n = Nth(ref what);
			var parts = what.Split(' ', 2);
			int dot = parts[0].LastIndexOf('.');
			var type = dot > 0 ? SceneBuilder.FindType(parts[0].Substring(0, dot)) : null;
			if (type == null) throw new ArgumentException("nothing to tap: " + what);
			var targets = ActiveObjects.Select(g => g.GetComponent(type)).Where(c => c && ((c as Behaviour)?.enabled ?? true)).ToList();
			if (n >= targets.Count) throw new ArgumentException("no active " + type.Name + (n > 0 ? " #" + n : ""));
			EventSystem.current.currentSelectedGameObject = targets[n].gameObject;
			Call(targets[n], parts[0].Substring(dot + 1), parts.Length > 1 ? parts[1] : null);
		}

		// Calls a public handler by name with an optional argument converted to its parameter type.
		public static void Call(Component target, string name, string arg)
		{
			var m = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(x => x.Name == name)
				.OrderBy(x => x.GetParameters().Count(p => !p.HasDefaultValue) == (arg != null ? 1 : 0) ? 0 : 1).FirstOrDefault()
				?? throw new ArgumentException("no public handler " + target.GetType().Name + "." + name);
			var args = m.GetParameters().Select((p, i) => i == 0 && arg != null
				? (p.ParameterType.IsEnum ? Enum.Parse(p.ParameterType, arg, true) : Convert.ChangeType(arg, p.ParameterType, System.Globalization.CultureInfo.InvariantCulture))
				: p.HasDefaultValue ? p.DefaultValue : null).ToArray();
			m.Invoke(target, args);
		}

		// Fills an InputField (by path) as a player types, or a GUI text field (by index).
		public void Type(string path, string text)
		{
			if (int.TryParse(path, out int gi)) { GUI.SetText(gi, text); return; }
			var f = Pick<InputField>(path) ?? throw new ArgumentException("no active input field " + path);
			f.text = text;
		}

		// Presses a key (Escape is the phone's back button) for the next frame, and runs that frame.
		public void Key(string name)
		{
			Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), name, true));
			RunFrame();
		}

		// One command line; returns what to print (show), or null.
		public string Execute(string line)
		{
			var parts = line.Trim().Split(' ', 2);
			string arg = parts.Length > 1 ? parts[1].Trim() : "";
			switch (parts[0].ToLowerInvariant())
			{
				case "": return null;
				case "show": return Show();
				case "tap": Tap(arg); return null;
				case "type":
					var p = arg.Split(' ', 2);
					Type(p[0], p.Length > 1 ? p[1] : "");
					return null;
				case "key": Key(arg); return null;
				case "wait": RunFor(double.Parse(arg, System.Globalization.CultureInfo.InvariantCulture)); return null;
				case "quit": Application.Quit(); return null;
				default: throw new ArgumentException("commands: show, tap X, type PATH TEXT, key NAME, wait SECONDS, quit");
			}
		}
	}
}

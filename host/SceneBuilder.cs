// The host stands in for the Unity player: this builds a scene the way Unity would load it, from host/settings.json
// (root objects, their components and inspector values, per-type shapes, resources), and links every serialized
// object field the settings leave empty the way a scene would: a child named after the field carrying the component,
// or an inactive prefab template when the code instantiates the field. A field the settings set to null stays unset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text.Json;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	/// <summary>
	/// Builds scenes from the settings JSON. Node and Shape create objects and components and queue
	/// each new component in work; Build then links every queued component's empty serialized
	/// fields through Link and Fill, running the deferred reference assignments in refs between
	/// steps, and finally labels texts and activates the roots. The templates, assets and work
	/// collections are kept across Build calls on the same instance.
	/// </summary>
	public class SceneBuilder
	{
		const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		/// <summary>
		/// Fill stops creating new components for a linked field at this nesting depth and leaves
		/// it null, so components whose fields demand further components cannot grow the scene
		/// without end.
		/// </summary>
		const int MaxDepth = 6;
		/// <summary>
		/// Filled once by FindType and keyed by both full and short name; the first type registered
		/// under a name keeps it.
		/// </summary>
		static Dictionary<string, Type> types;
		/// <summary>
		/// Holds "DeclaringType.field" keys that ScanIL found passed to Instantiate or a
		/// ComponentPool; computed once per process.
		/// </summary>
		static HashSet<string> prefabFields;

		readonly JsonElement settings;
		readonly string serverUrl;
		/// <summary>
		/// The length given to an array or list of object fields left null, so Link has slots to
		/// fill; 4 unless settings give "arrayLength".
		/// </summary>
		readonly int arrayLength;
		/// <summary>
		/// An inactive object that holds resources and prefab templates, so that they never wake as
		/// live scene objects.
		/// </summary>
		GameObject holder;
		/// <summary>
		/// Holds one template per prefab field. Fill stores null before creating the template, so a
		/// recursive request for the same field gets null rather than looping.
		/// </summary>
		readonly Dictionary<FieldInfo, UnityEngine.Object> templates = new Dictionary<FieldInfo, UnityEngine.Object>();
		/// <summary>
		/// Keyed by "Type.field" plus the slot name (which includes the index for arrays), so every
		/// component linking that field shares one asset.
		/// </summary>
		readonly Dictionary<string, UnityEngine.Object> assets = new Dictionary<string, UnityEngine.Object>();
		/// <summary>
		/// Holds components in creation order with their depth; linking one can append more, which
		/// Build then links too.
		/// </summary>
		readonly List<(Component c, int depth)> work = new List<(Component, int)>();
		/// <summary>
		/// Assignments that name other objects, and onClick wiring, run only once the objects they
		/// name exist.
		/// </summary>
		readonly List<Action> refs = new List<Action>();
		/// <summary>
		/// Holds (component, field) pairs the settings set to null; Link skips them so they stay
		/// empty.
		/// </summary>
		readonly HashSet<(Component, string)> unset = new HashSet<(Component, string)>();

		public SceneBuilder(JsonElement settings, string serverUrl)
		{
			this.settings = settings;
			this.serverUrl = serverUrl;
			arrayLength = settings.TryGetProperty("arrayLength", out var n) ? n.GetInt32() : 4;
		}

		static Assembly GameAssembly { get { return typeof(Quiz).Assembly; } }

		public static Type FindType(string name)
		{
			// The game assembly is listed first, so its types keep the short names ahead of
			// same-named types in referenced assemblies.
			if (types == null)
			{
				types = new Dictionary<string, Type>();
				var asms = new List<Assembly> { GameAssembly };
				foreach (var a in GameAssembly.GetReferencedAssemblies()) asms.Add(Assembly.Load(a));
				foreach (var a in asms) foreach (var t in a.GetTypes())
				{
					if (!types.ContainsKey(t.FullName)) types[t.FullName] = t;
					if (!types.ContainsKey(t.Name)) types[t.Name] = t;
				}
			}
			return types.TryGetValue(name, out var r) ? r : null;
		}

		// Builds one scene: its roots stay inactive until everything is linked, then wake in order.
		public void Build(string scene)
		{
			if (!settings.GetProperty("scenes").TryGetProperty(scene, out var nodes)) throw new ArgumentException("no scene " + scene + " in settings");
			holder = new GameObject("(prefabs)");
			holder.SetActive(false);
			if (settings.TryGetProperty("resources", out var res))
				foreach (var r in res.EnumerateObject()) Resources.Register(r.Name, Node(r.Value, holder.transform, 0));
			// Roots are created with no parent, so NewObject keeps them inactive until the last
			// step below.
			var roots = nodes.EnumerateArray().Select(n => (n, go: Node(n, null, 0))).ToList();
			for (int i = 0; i < work.Count; i++)
			{
				Flush();
				Link(work[i].c, work[i].depth);
			}
			Flush();
			// Labelling comes after linking, so Text objects created by Fill are named as well,
			// including those in prefab templates.
			foreach (var go in roots.Select(r => r.go).Append(holder))
				foreach (Text t in go.GetComponentsInChildren(typeof(Text), true)) Label(t);
			// A root is active unless its node says "active": false.
			foreach (var (n, go) in roots) go.SetActive(!n.TryGetProperty("active", out var a) || a.GetBoolean());
		}

		// Values naming other objects, and onClick wiring, wait until the declared objects exist.
		void Flush()
		{
			// Actions run first-in first-out; any that queue further actions are run by this same
			// loop.
			while (refs.Count > 0)
			{
				var r = refs[0];
				refs.RemoveAt(0);
				r();
			}
		}

		static GameObject NewObject(string name, Transform parent)
		{
			var go = new GameObject(name);
			if (parent == null) go.SetActive(false);
			else go.transform.SetParent(parent, false);
			// Every object carries a RectTransform, as UI objects in a scene do.
			if (!go.GetComponent<RectTransform>()) go.AddComponent<RectTransform>();
			return go;
		}

		GameObject Node(JsonElement n, Transform parent, int depth)
		{
			var go = NewObject(n.GetProperty("name").GetString(), parent);
			Shape(go, n, depth);
			return go;
		}

		// A node or shape: components, tag, active, children and values, applied to an existing object.
		void Shape(GameObject go, JsonElement n, int depth)
		{
			// Children are built before components and values come last, so SetValue finds the
			// components it targets. A root's "active" is left to Build, which activates roots
			// only after linking.
			if (n.TryGetProperty("tag", out var tag)) go.tag = tag.GetString();
			if (n.TryGetProperty("children", out var ch))
				foreach (var c in ch.EnumerateArray()) Node(c, go.transform, depth + 1);
			if (n.TryGetProperty("components", out var cs))
				foreach (var c in cs.EnumerateArray())
					Add(go, FindType(c.GetString()) ?? throw new ArgumentException("no type " + c.GetString()), depth);
			if (n.TryGetProperty("values", out var vs))
				foreach (var v in vs.EnumerateObject()) SetValue(go, v.Name, v.Value);
			if (n.TryGetProperty("onClick", out var call)) refs.Add(() => Wire(go, call.GetString()));
			if (go.transform.parent != null && n.TryGetProperty("active", out var a)) go.SetActive(a.GetBoolean());
		}

		Component Add(GameObject go, Type t, int depth)
		{
			// Adding a type already present returns it without reapplying its shape or queueing it
			// again.
			var c = go.GetComponent(t);
			if (c != null) return c;
			c = go.AddComponent(t);
			work.Add((c, depth));
			// The shape keyed by the type's short name applies to every object receiving that
			// type, for example shapes.Button to each Button.
			ApplyShape(go, t.Name, depth);
			// A Button with no Text gets a child "Text", so it has a label; Label later names that
			// label after the button through NameOf.
			if (c is Button && !go.GetComponentInChildren<Text>(true)) NewObject("Text", go.transform).AddComponent<Text>();
			return c;
		}

		void ApplyShape(GameObject go, string key, int depth)
		{
			if (settings.TryGetProperty("shapes", out var s) && s.TryGetProperty(key, out var shape)) Shape(go, shape, depth);
		}

		// "Type.field" or "field" on any component of the object; fields, then properties.
		void SetValue(GameObject go, string key, JsonElement v)
		{
			// "Text.text" gives tname "Text" and name "text"; "color" has no dot, so dot is -1 and
			// name is the whole key.
			int dot = key.LastIndexOf('.');
			string tname = dot < 0 ? null : key.Substring(0, dot), name = key.Substring(dot + 1);
			// This keeps only components on go itself, inactive ones included.
			foreach (var c in go.GetComponentsInChildren(typeof(Component), true).Where(x => x.gameObject == go))
			{
				if (tname != null && c.GetType().Name != tname) continue;
				// Base types are walked with DeclaredOnly so private fields of base classes are
				// found; at each level a field wins over a property, and the first component that
				// matches takes the value.
				for (var t = c.GetType(); t != null; t = t.BaseType)
				{
					var f = t.GetField(name, Inst | BindingFlags.DeclaredOnly);
					var p = f == null ? t.GetProperty(name, Inst | BindingFlags.DeclaredOnly) : null;
					if (f == null && (p == null || !p.CanWrite)) continue;
					var ft = f != null ? f.FieldType : p.PropertyType;
					Action<object> set = x => { if (f != null) f.SetValue(c, x); else p.SetValue(c, x); };
					if (v.ValueKind == JsonValueKind.Null) unset.Add((c, name)); // left unset in the scene: Link leaves it empty
					// A string for a component or GameObject field is a path, resolved later by
					// Flush once the scene's objects exist.
					if ((IsRef(ft) || ft == typeof(GameObject)) && v.ValueKind == JsonValueKind.String)
						refs.Add(() => set(Resolve(go, v.GetString(), ft)));
					else set(Convert(v, ft));
					return;
				}
			}
			throw new ArgumentException("no field " + key + " on " + go.name);
		}

		// A button's click wired in the scene to "Component.Method [arg]" on the nearest such component above it (or in the scene).
		void Wire(GameObject go, string call)
		{
			var parts = call.Split(' ', 2);
			int dot = parts[0].LastIndexOf('.');
			var t = FindType(parts[0].Substring(0, dot)) ?? throw new ArgumentException("no type in onClick " + call);
			Component target = null;
			// The search starts at the button itself and climbs to the root; failing that, any
			// object in the scene carrying the type is used.
			for (var tr = go.transform; tr != null && !target; tr = tr.parent) target = tr.GetComponent(t);
			if (!target) target = UnityEngine.EngineLoop.AllObjects.Select(g => g.GetComponent(t)).FirstOrDefault(c => c);
			var w = go.AddComponent<SceneCall>();
			w.Target = target;
			w.Method = parts[0].Substring(dot + 1);
			w.Arg = parts.Length > 1 ? parts[1] : null;
		}

		static bool IsRef(Type t) { return typeof(Component).IsAssignableFrom(t); }

		// A path: "/Root/Child" from the scene's roots, otherwise relative to the object.
		object Resolve(GameObject from, string path, Type t)
		{
			Transform tr = null;
			if (path.StartsWith("/"))
			{
				// "/Root/A/B" splits into "Root" and "A/B"; the root is matched by name, then
				// Transform.Find walks "A/B".
				var parts = path.Substring(1).Split('/', 2);
				var root = UnityEngine.EngineLoop.RootObjects.FirstOrDefault(g => g.name == parts[0]);
				tr = root == null ? null : parts.Length == 1 ? root.transform : root.transform.Find(parts[1]);
			}
			else
			{
				tr = from.transform;
				// Each segment steps one level to the first child with that name; a single miss
				// turns the whole path into an error.
				foreach (var part in path.Split('/')) tr = tr == null ? null : Enumerable.Range(0, tr.childCount).Select(tr.GetChild).FirstOrDefault(x => x.name == part);
			}
			if (tr == null) throw new ArgumentException("no object " + path + " from " + from.name);
			// If the target object lacks the requested component, one is added to it.
			return t == typeof(GameObject) ? tr.gameObject : (object)(tr.GetComponent(t) ?? tr.gameObject.AddComponent(t));
		}

		object Convert(JsonElement v, Type t)
		{
			if (v.ValueKind == JsonValueKind.Null) return null;
			// In strings "{server}" becomes the server URL; other kinds use their raw JSON, so 3
			// becomes "3" and true becomes "true" before conversion.
			string s = v.ValueKind == JsonValueKind.String ? v.GetString().Replace("{server}", serverUrl) : v.GetRawText();
			if (t == typeof(string)) return s;
			if (t.IsEnum) return Enum.Parse(t, s, true);
			if (t.IsPrimitive || t == typeof(decimal)) return System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
			if (t == typeof(TextAsset)) return new TextAsset(s);
			// A number given for an array or list makes that many empty slots, which Link then
			// fills.
			if (v.ValueKind == JsonValueKind.Number && (t.IsArray || IsList(t))) return NewList(t, v.GetInt32());
			// A JSON array for a struct feeds its numbers as floats to a constructor, for example
			// [0.1, 0.2, 0.3] for a Color.
			if (v.ValueKind == JsonValueKind.Array && t.IsValueType)
			{
				var args = v.EnumerateArray().Select(e => (object)e.GetSingle()).ToArray();
				return Activator.CreateInstance(t, args);
			}
			if (v.ValueKind == JsonValueKind.Array && (t.IsArray || IsList(t)))
			{
				var items = v.EnumerateArray().ToList();
				var list = NewList(t, items.Count);
				for (int i = 0; i < items.Count; i++) list[i] = Convert(items[i], Elem(t));
				return list;
			}
			return JsonSerializer.Deserialize(v.GetRawText(), t);
		}

		static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }
		static Type Elem(Type t) { return t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0]; }
		static IList NewList(Type t, int n)
		{
			if (t.IsArray) return Array.CreateInstance(t.GetElementType(), n);
			var l = (IList)Activator.CreateInstance(t);
			// The nulls give the list its slot count, so Link's indexed loop can fill each slot.
			for (int i = 0; i < n; i++) l.Add(null);
			return l;
		}

		static bool Linkable(Type t)
		{
			return t == typeof(GameObject) || typeof(UnityEngine.Object).IsAssignableFrom(t);
		}

		// Fills the serialized object fields of a game component that nothing has set.
		void Link(Component c, int depth)
		{
			var ct = c.GetType();
			// Engine components are skipped, and the walk stops at the first engine base type, so
			// only game-declared fields are linked.
			if (ct.Assembly == typeof(GameObject).Assembly) return;
			for (var t = ct; t != null && t.Assembly != typeof(GameObject).Assembly; t = t.BaseType)
				foreach (var f in t.GetFields(Inst | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || f.IsDefined(typeof(HideInInspector)) || unset.Contains((c, f.Name))) continue;
					if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
					var ft = f.FieldType;
					if (Linkable(ft))
					{
						// The Unity object test also counts a destroyed object as empty.
						if (!(f.GetValue(c) is UnityEngine.Object o) || !o) f.SetValue(c, Fill(c, f, ft, f.Name, depth));
					}
					else if ((ft.IsArray || IsList(ft)) && Linkable(Elem(ft)))
					{
						var list = f.GetValue(c) as IList;
						// A null list gets arrayLength slots while an existing list keeps its
						// count; slot i is named field plus i, for example "icons0".
						if (list == null) f.SetValue(c, list = NewList(ft, arrayLength));
						for (int i = 0; i < list.Count; i++)
							if (!(list[i] is UnityEngine.Object o) || !o) list[i] = Fill(c, f, Elem(ft), f.Name + i, depth);
					}
				}
		}

		object Fill(Component owner, FieldInfo f, Type t, string name, int depth)
		{
			var go = owner.gameObject;
			// All components that link a prefab field share one template under the holder, shaped
			// by the "DeclaringType.field" key.
			if (IsPrefab(f))
			{
				if (!templates.TryGetValue(f, out var tpl))
				{
					templates[f] = null;
					var tgo = NewObject(t == typeof(GameObject) ? name : t.Name, holder.transform);
					ApplyShape(tgo, Key(f), depth + 1);
					templates[f] = tpl = t == typeof(GameObject) ? tgo : (UnityEngine.Object)Add(tgo, t, depth + 1);
				}
				return tpl;
			}
			var found = Find(go.transform, name);
			// A descendant with the slot's name is reused, and the component is added there unless
			// the type is abstract.
			if (found != null) return t == typeof(GameObject) ? found.gameObject : (object)(found.GetComponent(t) ?? (t.IsAbstract ? null : Add(found.gameObject, t, depth + 1)));
			string key = Key(f);
			if (t == typeof(GameObject)) return Child(go, name, key, depth);
			// A non-component asset needs a parameterless constructor.
			if (!typeof(Component).IsAssignableFrom(t))
			{
				if (t.IsAbstract || t.GetConstructor(Inst, Type.EmptyTypes) == null) return null;
				// One asset per field (and index) for the whole scene, as every instance links the same asset file.
				if (assets.TryGetValue(key + name, out var asset)) return asset;
				asset = assets[key + name] = (UnityEngine.Object)Activator.CreateInstance(t, true);
				asset.name = name;
				return asset;
			}
			// A game component type is first sought on the owner and its ancestors, so a field of
			// the owner's own controller type links back to it.
			if (t.Assembly != typeof(GameObject).Assembly)
				for (var tr = go.transform; tr != null; tr = tr.parent)
					if (tr.GetComponent(t) is Component anc) return anc;
			if (t.IsAbstract || depth >= MaxDepth) return null;
			if (t == typeof(Transform) || t == typeof(RectTransform)) return Child(go, name, key, depth).transform;
			// Engine widgets sit in a panel named after the field (the widget object is named after its type), as a
			// scene would hold them, so code that hides `x.transform.parent` hides only that panel.
			if (t.Assembly != typeof(GameObject).Assembly) return Add(Child(go, name, key, depth), t, depth + 1);
			// An engine widget gets a panel named after the field holding an object named after
			// its type; an InputField in field "refCode" ends at refCode/InputField.
			return Add(Child(NewObject(name, go.transform), t.Name, key, depth), t, depth + 1);
		}

		GameObject Child(GameObject parent, string name, string shape, int depth)
		{
			var go = NewObject(name, parent.transform);
			ApplyShape(go, shape, depth + 1);
			return go;
		}

		static Transform Find(Transform t, string name)
		{
			// Direct children are checked before any deeper level, so a near match wins over a
			// nested one.
			for (int i = 0; i < t.childCount; i++)
				if (t.GetChild(i).name == name) return t.GetChild(i);
			for (int i = 0; i < t.childCount; i++)
				if (Find(t.GetChild(i), name) is Transform r) return r;
			return null;
		}

		// An object named after a component it carries (a widget, or a button's "Text" label) is named by its parent.
		public static string NameOf(Transform t)
		{
			while (t.parent != null && t.parent.parent != null && (t.name == "Text" || FindType(t.name) is Type ty && typeof(Component).IsAssignableFrom(ty) && t.GetComponent(ty))) t = t.parent;
			return t.name;
		}

		static void Label(Text t)
		{
			// A button "ok" with a generated "Text" child gets the label "ok"; NameOf never climbs
			// to the root itself.
			if (string.IsNullOrEmpty(t.text)) t.text = NameOf(t.transform);
		}

		// A prefab field is one the game's code passes to Object.Instantiate or to a ComponentPool (read from the IL).
		static bool IsPrefab(FieldInfo f)
		{
			if (prefabFields == null)
			{
				prefabFields = new HashSet<string>();
				// This maps each opcode's numeric value to its OpCode, so the raw IL bytes can be
				// decoded.
				var ops = typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static).Select(x => (OpCode)x.GetValue(null)).ToDictionary(o => (ushort)o.Value);
				foreach (var t in GameAssembly.GetTypes())
					foreach (var m in t.GetMethods(Inst | BindingFlags.Static | BindingFlags.DeclaredOnly).Cast<MethodBase>().Concat(t.GetConstructors(Inst | BindingFlags.Static)))
						ScanIL(m, ops);
			}
			return prefabFields.Contains(Key(f));
		}

		static string Key(FieldInfo f) { return f.DeclaringType.Name + "." + f.Name; }

		static void ScanIL(MethodBase m, Dictionary<ushort, OpCode> ops)
		{
			// Methods without a body, such as abstract ones, have nothing to scan.
			var il = m.GetMethodBody()?.GetILAsByteArray();
			if (il == null) return;
			FieldInfo last = null;
			// since counts instructions after the last field load; starting above 2 means no call
			// counts before a load has been seen.
			int since = 9;
			for (int i = 0; i < il.Length;)
			{
				ushort code = il[i] == 0xFE ? (ushort)(0xFE00 | il[i + 1]) : il[i];
				i += il[i] == 0xFE ? 2 : 1;
				var op = ops[code];
				// The operand is read as a 32-bit value where there is one, clamped so the read
				// stays inside the array; only tokens and the switch count use it.
				int tok = op.OperandType == OperandType.InlineNone ? 0 : BitConverter.ToInt32(il, Math.Min(i, il.Length - 4));
				switch (op.OperandType)
				{
					case OperandType.InlineNone: break;
					case OperandType.ShortInlineBrTarget: case OperandType.ShortInlineI: case OperandType.ShortInlineVar: i += 1; break;
					case OperandType.InlineVar: i += 2; break;
					case OperandType.InlineI8: case OperandType.InlineR: i += 8; break;
					// A switch operand is a target count followed by four bytes per target.
					case OperandType.InlineSwitch: i += 4 + 4 * tok; break;
					default: i += 4; break;
				}
				since++;
				try
				{
					// A field counts as a prefab when a call or constructor comes at most two
					// instructions after loading it, for example ldfld prefab; ldarg.1; call
					// Instantiate gives since 2. Tokens that fail to resolve are passed over.
					if (op == OpCodes.Ldfld) { last = m.Module.ResolveField(tok); since = 0; }
					else if ((op == OpCodes.Call || op == OpCodes.Newobj) && last != null && since <= 2)
					{
						var callee = m.Module.ResolveMethod(tok);
						if (callee.Name == "Instantiate" && callee.DeclaringType == typeof(UnityEngine.Object) || callee.IsConstructor && callee.DeclaringType.Name == "ComponentPool")
							prefabFields.Add(Key(last));
					}
				}
				catch (ArgumentException) { }
			}
		}
	}

	// Stands in for a Button's persistent onClick call (a Toggle's or InputField's onValueChanged, given its value) saved in a scene: calls Target.Method(Arg).
	public class SceneCall : MonoBehaviour
	{
		/// <summary>
		/// Set by Wire: the component to call, the public method's name and the fixed argument from
		/// the scene.
		/// </summary>
		public Component Target;
		public string Method, Arg;

		void Awake()
		{
			// A fixed Arg from the scene wins over the widget's value; a Toggle's value arrives as
			// text such as "True", which Call converts to the parameter's type.
			if (GetComponent<Button>() is Button b) b.onClick.AddListener(() => Player.Call(Target, Method, Arg));
			else if (GetComponent<InputField>() is InputField f) f.onValueChanged.AddListener(v => Player.Call(Target, Method, Arg ?? v));
			else GetComponent<Toggle>().onValueChanged.AddListener(v => Player.Call(Target, Method, Arg ?? v.ToString()));
		}
	}
}

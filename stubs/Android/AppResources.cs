// Stand-in of the Android host: the app's resources as the build leaves them next to its binaries
// (Resources/layout, menu, values; AndroidManifest.xml) and the ids of its generated ResourceConstant class.
// The inflaters build the exact classes the XML names.
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using Google.Android.Material.TextField;

namespace Android.Stub
{
	internal static class AppResources
	{
		private static readonly object _mLock = new();
		private static Dictionary<(string Kind, string Name), int>? _mIds;
		private static readonly Dictionary<int, (string Kind, string Name)> _mNames = new();
		private static Dictionary<(string Kind, string Name), string>? _mValues;
		private static (string Package, string? VersionName)? _mManifest;
		private static Dictionary<string, Type>? _mViewTypes;
		private static int _mNextId = 0x7f7f0000;

		internal static void Reset()
		{
			lock (_mLock)
			{
				_mValues = null;
				_mManifest = null;
			}
		}

		// _Microsoft.Android.Resource.Designer.ResourceConstant: nested Layout, Id, Menu, ... classes of const ints
		private static Dictionary<(string Kind, string Name), int> Ids
		{
			get
			{
				lock (_mLock)
				{
					if (_mIds != null) return _mIds;
					var table = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("_Microsoft.Android.Resource.Designer.ResourceConstant")).FirstOrDefault(t => t != null);
					var ids = new Dictionary<(string, string), int>();
					if (table == null) return ids;
					foreach (var kind in table.GetNestedTypes())
					foreach (var constant in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral && f.FieldType == typeof(int)))
					{
						var key = (kind.Name.ToLowerInvariant(), constant.Name);
						var id = (int)constant.GetRawConstantValue()!;
						ids[key] = id;
						_mNames.TryAdd(id, key);
					}
					return _mIds = ids;
				}
			}
		}

		// -1 when the app has no such resource
		internal static int Id(string kind, string name) => Ids.GetValueOrDefault((kind, name), -1);

		internal static string? Name(int id) => Key(id)?.Name;

		private static (string Kind, string Name)? Key(int id)
		{
			_ = Ids;
			lock (_mLock) return _mNames.TryGetValue(id, out var key) ? key : null;
		}

		private static string NameOf(string kind, int id) => Key(id) is { } key && key.Kind == kind ? key.Name : throw NotFound(id);

		private static Exception NotFound(int id) => new InvalidOperationException($"Resources.NotFoundException: Resource ID #0x{id:x}");

		private static XElement Xml(string folder, string name)
		{
			var dir = Path.Combine(Host.AppDirectory, "Resources", folder);
			var file = Directory.Exists(dir) ? Directory.EnumerateFiles(dir, "*.xml").FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Equals(name, StringComparison.OrdinalIgnoreCase)) : null;
			return XDocument.Load(file ?? throw new FileNotFoundException($"Resources/{folder}/{name}.xml not found under {Host.AppDirectory}")).Root!;
		}

		private static string? Attribute(XElement element, string name) => element.Attributes().FirstOrDefault(a => a.Name.LocalName == name)?.Value;

		#region layouts and menus

		internal static View InflateLayout(Context? context, int layoutId) => Build(context, Xml("layout", NameOf("layout", layoutId)));

		private static View Build(Context? context, XElement element)
		{
			// An include here yields the named layout as it is; Android also applies the include
			// tag's own id, visibility and layout attributes to that layout's root.
			if (element.Name.LocalName == "include") return InflateLayout(context, Id("layout", Reference(Attribute(element, "layout") ?? "")));
			var view = NewView(element.Name.LocalName, context);
			foreach (var attribute in element.Attributes()) Apply(view, attribute.Name.LocalName, attribute.Value);
			foreach (var child in element.Elements())
				(view as ViewGroup ?? throw new InvalidOperationException($"{element.Name.LocalName} cannot have children")).AddView(Build(context, child));
			return view;
		}

		// a tag names a class: fully (androidx..., com.google.android.material...) or by its android.widget / android.view name
		internal static View NewView(string tag, Context? context)
		{
			lock (_mLock)
				_mViewTypes ??= typeof(View).Assembly.GetTypes().Where(t => t.IsPublic && !t.IsAbstract && typeof(View).IsAssignableFrom(t)).ToDictionary(t => t.FullName!.ToLowerInvariant());
			var name = tag.ToLowerInvariant().Replace("com.google.android.", "google.android.").Replace("android.view.", "android.views.");
			var type = new[] { name, "android.widget." + name, "android.views." + name, "android.webkit." + name }.Select(n => _mViewTypes.GetValueOrDefault(n)).FirstOrDefault(t => t != null)
			           ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(tag, false, true)).FirstOrDefault(t => t != null && typeof(View).IsAssignableFrom(t))
			           ?? throw new InvalidOperationException($"Binary XML: Error inflating class {tag}");
			return (View)Activator.CreateInstance(type, context)!;
		}

		private static void Apply(View view, string attribute, string value)
		{
			// Attributes that no case below matches, such as layout sizes, margins or text size,
			// are dropped; on Android the views read them.
			switch (attribute, view)
			{
				case ("id", _):
					view.Id = IdOf(value);
					break;
				case ("text", TextView textView):
					textView.Text = Text(value);
					break;
				case ("hint", TextView textView):
					textView.Hint = Text(value);
					break;
				case ("hint", TextInputLayout layout):
					layout.Hint = Text(value);
					break;
				case ("title", Toolbar toolbar):
					toolbar.Title = Text(value);
					break;
				case ("visibility", _):
					view.Visibility = value == "gone" ? ViewStates.Gone : value == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
					break;
				case ("enabled", _):
					view.Enabled = value != "false";
					break;
				case ("checked", CompoundButton button):
					button.Checked = value == "true";
					break;
				case ("orientation", LinearLayout layout):
					layout.Orientation = value == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
					break;
				case ("max", ProgressBar bar):
					bar.Max = int.Parse(value);
					break;
				case ("progress", ProgressBar bar):
					bar.Progress = int.Parse(value);
					break;
				case ("src", ImageView image):
					image.SetImageResource(Id("drawable", Reference(value)));
					break;
			}
		}

		// @+id/name: the app's constant, or a new id for a name the constants lack
		private static int IdOf(string value)
		{
			var name = Reference(value);
			if (name.Length == 0) return 0;
			var id = Id("id", name);
			if (id != -1) return id;
			// Names missing from the constants get ids made up at run time, counting up from the
			// starting value; on Android the build gives every @+id name a constant.
			lock (_mLock)
			{
				id = _mNextId++;
				Ids[("id", name)] = id;
				_mNames[id] = ("id", name);
			}
			return id;
		}

		private static string Reference(string value) => value[(value.IndexOf('/') + 1)..];

		internal static void InflateMenu(Context context, int menuId, List<Views.MenuItem> items) => AddItems(context, Xml("menu", NameOf("menu", menuId)), items);

		// items in order; a group's items are the menu's own; an item's <menu> is its sub-menu
		private static void AddItems(Context context, XElement menu, List<Views.MenuItem> items)
		{
			foreach (var element in menu.Elements())
			{
				if (element.Name.LocalName == "group")
				{
					AddItems(context, element, items);
					continue;
				}
				if (element.Name.LocalName != "item") continue;
				var actionView = Attribute(element, "actionViewClass");
				var item = new Views.MenuItem(IdOf(Attribute(element, "id") ?? ""), actionView == null ? null : NewView(actionView, context));
				if (Attribute(element, "title") is { } title) item.Title = Text(title);
				if (element.Elements().FirstOrDefault(e => e.Name.LocalName == "menu") is { } subMenu) AddItems(context, subMenu, item.SubItems);
				items.Add(item);
			}
		}

		#endregion

		#region values

		// Resources/values/*.xml: <bool>, <color>, <string> and <item type="...">
		private static string? Value(string kind, string name)
		{
			lock (_mLock)
			{
				if (_mValues == null)
				{
					_mValues = new Dictionary<(string, string), string>();
					var dir = Path.Combine(Host.AppDirectory, "Resources", "values");
					if (Directory.Exists(dir))
						foreach (var element in Directory.EnumerateFiles(dir, "*.xml").SelectMany(f => XDocument.Load(f).Root!.Elements()))
							_mValues[(element.Name.LocalName == "item" ? (string?)element.Attribute("type") ?? "" : element.Name.LocalName, (string?)element.Attribute("name") ?? "")] = element.Value.Trim();
				}
				var value = _mValues.GetValueOrDefault((kind, name));
				return value != null && value.StartsWith('@') ? Value(kind, Reference(value)) : value;
			}
		}

		private static string Text(string value)
		{
			// A string resource comes back trimmed but otherwise as written; Android's resource
			// compiler also resolves escapes and collapses runs of whitespace.
			if (value.StartsWith("@string/")) return Value("string", Reference(value)) ?? value;
			return value.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"");
		}

		internal static bool GetBoolean(int id) => bool.Parse(Value("bool", NameOf("boolean", id)) ?? throw NotFound(id));

		// #RGB, #ARGB, #RRGGBB, #AARRGGBB
		internal static int GetColor(int id)
		{
			var hex = (Value("color", NameOf("color", id)) ?? throw NotFound(id)).TrimStart('#');
			if (hex.Length <= 4) hex = string.Concat(hex.Select(c => $"{c}{c}"));
			return unchecked((int)Convert.ToUInt32(hex.Length == 6 ? "FF" + hex : hex, 16));
		}

		// a colour resource is a ColorDrawable; other art is a blank placeholder named after the resource
		internal static Drawable GetDrawable(int id)
		{
			var key = Key(id) ?? throw NotFound(id);
			return key.Kind == "color" ? new ColorDrawable(new Color(GetColor(id))) { Name = key.Name } : key.Kind is "drawable" or "mipmap" ? new Drawable { Name = key.Name } : throw NotFound(id);
		}

		// what Html.fromHtml leaves of the markup: the text, line breaks for <br> and paragraphs
		internal static string HtmlToText(string html)
		{
			var text = Regex.Replace(html, @"\s+", " ");
			text = Regex.Replace(text, @"<br\s*/?>", "\n", RegexOptions.IgnoreCase);
			text = Regex.Replace(text, @"</p\s*>", "\n\n", RegexOptions.IgnoreCase);
			return WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", "")).Trim();
		}

		// AndroidManifest.xml: package and versionName
		internal static (string Package, string? VersionName) Manifest
		{
			get
			{
				lock (_mLock)
				{
					if (_mManifest is { } manifest) return manifest;
					var root = XDocument.Load(Path.Combine(Host.AppDirectory, "AndroidManifest.xml")).Root!;
					return (_mManifest = ((string?)root.Attribute("package") ?? "", Attribute(root, "versionName"))).Value;
				}
			}
		}

		#endregion
	}
}

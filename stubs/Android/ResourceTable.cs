// Stand-in for the Android platform (no Android workload here): the resource system (ids from the app's Resource class, XML files from its Resources folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.StandIn
{
    /// <summary>
    /// Maps the app's generated resource ids (class Resource with nested Layout, Xml, Id, Dimension,
    /// Drawable, String...) to names, and builds views and values from the XML files copied to
    /// Resources/ beside the app.
    /// </summary>
    public static class ResourceTable
    {
        const string AndroidNs = "http://schemas.android.com/apk/res/android";

        public static string Dir { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        static Type resourceClass;
        static readonly Dictionary<string, Dictionary<int, string>> names = new();
        static readonly Dictionary<string, Dictionary<string, int>> ids = new();
        static Dictionary<(string, string), string> values;
        static readonly Dictionary<string, Type> viewTypes = new();

        static Type ResourceClass
        {
            get
            {
                if (resourceClass != null) return resourceClass;
                var assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(a => a != typeof(View).Assembly && !a.IsDynamic).ToList();
                if (Device.App != null) assemblies.Insert(0, Device.App);
                foreach (var a in assemblies)
                {
                    if (a.GetName().Name is string n && (n.StartsWith("System") || n.StartsWith("Microsoft"))) continue;
                    Type[] types;
                    try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                    resourceClass = types.FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Id") != null);
                    if (resourceClass != null) return resourceClass;
                }
                throw new InvalidOperationException("the app's Resource class (with a nested Id class) was not found");
            }
        }

        static void LoadKind(string kind)
        {
            if (names.ContainsKey(kind)) return;
            var byId = new Dictionary<int, string>();
            var byName = new Dictionary<string, int>();
            var nested = ResourceClass.GetNestedType(kind);
            if (nested != null)
                foreach (var f in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    int value = (int)f.GetValue(null);
                    byId.TryAdd(value, f.Name);
                    byName[f.Name] = value;
                }
            names[kind] = byId;
            ids[kind] = byName;
        }

        /// <summary>The name of Resource.{kind} member with this value, or null.</summary>
        public static string Name(string kind, int id)
        {
            LoadKind(kind);
            return names[kind].TryGetValue(id, out var n) ? n : null;
        }

        /// <summary>The value of Resource.{kind}.{name}, or null.</summary>
        public static int? Id(string kind, string name)
        {
            LoadKind(kind);
            return ids[kind].TryGetValue(name, out var v) ? v : null;
        }

        /// <summary>A value from values/*.xml, e.g. ("dimen", "font_size_medium") or ("string", "app_name").</summary>
        public static string Value(string tag, string name)
        {
            if (values == null)
            {
                var all = new Dictionary<(string, string), string>();
                var dir = Path.Combine(Dir, "values");
                if (Directory.Exists(dir))
                    foreach (var file in Directory.GetFiles(dir, "*.xml"))
                        foreach (var e in XDocument.Load(file).Root.Elements())
                            if (e.Attribute("name") is XAttribute n) all[(e.Name.LocalName, n.Value)] = e.Value;
                values = all;
            }
            // A missing value throws KeyNotFoundException here, where Android's Resources throw
            // Resources.NotFoundException.
            return name != null && values.TryGetValue((tag, name), out var v) ? v
                : throw new KeyNotFoundException($"no <{tag} name=\"{name}\"> in {Path.Combine(Dir, "values")}");
        }

        /// <summary>A new drawable for Resource.Drawable id: a LayerDrawable for a layer-list, else a plain Drawable; both keep the name.</summary>
        public static Drawable LoadDrawable(int id)
        {
            string name = Name("Drawable", id) ?? throw new KeyNotFoundException($"no Resource.Drawable with id {id}");
            string file = Path.Combine(Dir, "drawable", name + ".xml");
            var root = File.Exists(file) ? XDocument.Load(file).Root : null;
            // Only a layer-list gets inner drawables. Any other drawable file, such as a shape or
            // selector, becomes a bare Drawable that holds nothing but its name, unlike Android,
            // which builds the matching drawable class.
            Drawable d = root?.Name.LocalName == "layer-list"
                ? new LayerDrawable(root.Elements("item").Select(i => new Drawable { Name = Ref(Attr(i, "drawable"), "drawable") ?? name }).ToArray())
                : new Drawable();
            d.Name = name;
            return d;
        }

        /// <summary>Builds the views of layout/{name}.xml or xml/{name}.xml for a Resource.Layout or Resource.Xml id.</summary>
        public static View InflateLayout(Context context, int id)
        {
            string file = null;
            foreach (var (kind, folder) in new[] { ("Layout", "layout"), ("Xml", "xml") })
                if (Name(kind, id) is string n && File.Exists(Path.Combine(Dir, folder, n + ".xml")))
                {
                    file = Path.Combine(Dir, folder, n + ".xml");
                    break;
                }
            if (file == null)
                throw new FileNotFoundException($"no layout file for resource id {id} ({Name("Layout", id) ?? Name("Xml", id) ?? "unknown"}) under {Dir}");
            return Build(context, XDocument.Load(file).Root);
        }

        /// <summary>
        /// Every element is looked up and built as a view class by its name. Android's inflater
        /// also treats tags such as include, merge and fragment specially, and this one does not.
        /// </summary>
        static View Build(Context context, XElement e)
        {
            var type = ViewType(e.Name.LocalName);
            var view = Construct(type, context, new AttributeSet());
            Apply(view, e);
            foreach (var child in e.Elements())
            {
                if (view is not ViewGroup group) throw new InvalidOperationException($"{type.Name} can't hold child views");
                group.AddView(Build(context, child));
            }
            return view;
        }

        static Type ViewType(string element)
        {
            if (viewTypes.TryGetValue(element, out var t)) return t;
            string shortName = element.Split('.').Last();
            var candidates = new[] { typeof(View).Assembly, Device.App ?? ResourceClass.Assembly, ResourceClass.Assembly }
                .Distinct().SelectMany(a => a.GetTypes()).Where(x => typeof(View).IsAssignableFrom(x) && !x.IsAbstract).ToList();
            t = candidates.FirstOrDefault(x => x.FullName == element) ?? candidates.FirstOrDefault(x => x.Name == shortName)
                ?? throw new InvalidOperationException($"no view class for layout element <{element}>");
            return viewTypes[element] = t;
        }

        static View Construct(Type type, Context context, IAttributeSet attrs)
        {
            foreach (var withAttrs in new[] { true, false })
                foreach (var c in type.GetConstructors())
                {
                    var p = c.GetParameters();
                    int fixedCount = withAttrs ? 2 : 1;
                    if (p.Length < fixedCount || p[0].ParameterType != typeof(Context)) continue;
                    if (withAttrs && p[1].ParameterType != typeof(IAttributeSet)) continue;
                    if (p.Skip(fixedCount).Any(x => !x.HasDefaultValue)) continue;
                    var args = p.Select((x, i) => i == 0 ? context : i == 1 && withAttrs ? attrs : x.DefaultValue).ToArray();
                    try { return (View)c.Invoke(args); }
                    catch (TargetInvocationException ex) { throw ex.InnerException; }
                }
            throw new InvalidOperationException($"{type.Name} has no (Context, IAttributeSet) or (Context) constructor");
        }

        /// <summary>
        /// Only id, enabled, visibility, orientation, text and hint are read from the XML. Other
        /// attributes, such as sizes, margins and gravity, are ignored, whereas Android's inflater
        /// hands every attribute to the view.
        /// </summary>
        static void Apply(View view, XElement e)
        {
            if (Attr(e, "id") is string id)
                view.Id = Id("Id", Ref(id, "id") ?? id) ?? throw new KeyNotFoundException($"no Resource.Id.{Ref(id, "id")} for {id}");
            if (Attr(e, "enabled") is string enabled) view.Enabled = bool.Parse(enabled);
            if (Attr(e, "visibility") is string vis)
                view.Visibility = vis == "gone" ? ViewStates.Gone : vis == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            if (view is LinearLayout ll && Attr(e, "orientation") is string o)
                ll.Orientation = o == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
            if (view is TextView tv)
            {
                if (Attr(e, "text") is string text) tv.Text = Ref(text, "string") is string s ? Value("string", s) : text;
                if (Attr(e, "hint") is string hint) tv.Hint = Ref(hint, "string") is string h ? Value("string", h) : hint;
            }
        }

        static string Attr(XElement e, string name) =>
            e.Attributes().FirstOrDefault(a => a.Name.LocalName == name && (a.Name.NamespaceName == AndroidNs || a.Name.NamespaceName == ""))?.Value;

        /// <summary>"x" for "@+kind/x" or "@kind/x", else null.</summary>
        static string Ref(string value, string kind) =>
            value == null ? null : value.StartsWith($"@+{kind}/") ? value[(kind.Length + 3)..] : value.StartsWith($"@{kind}/") ? value[(kind.Length + 2)..] : null;

        /// <summary>
        /// An empty attribute set, so views built here get no XML attributes in their constructors,
        /// unlike Android, where the set carries the element's attributes.
        /// </summary>
        class AttributeSet : IAttributeSet
        {
        }
    }
}

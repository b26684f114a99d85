// Stand-in for the Android resource system: maps resource ids to names by reflection over the
// app's generated Resource class (and Android.Resource for the framework's), and reads the app's
// layouts, menus and values from the XML embedded in the app assembly as Resources/<kind>/<name>.xml.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace Android.Runtime
{
    internal static class ResourceTable
    {
        internal static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        const string FrameworkPrefix = "android:";

        static readonly Dictionary<int, (string Kind, string Name)> _byId = new Dictionary<int, (string, string)>();
        static readonly Dictionary<string, int> _byName = new Dictionary<string, int>();
        static readonly Dictionary<string, XElement> _values = new Dictionary<string, XElement>();
        static readonly Dictionary<string, XDocument> _xmlCache = new Dictionary<string, XDocument>();
        static Assembly _app;
        static int _nextSyntheticId = 0x7F7F0000;

        /// <summary>Reads the id tables of the framework and of the app, and the app's values XML.</summary>
        internal static void Load(Assembly app)
        {
            lock (_byId)
            {
                _app = app;
                Register(typeof(Android.Resource), FrameworkPrefix, snakeToPascal: true);
                var resource = app.GetTypes().Where(t => t.Name == "Resource" && t.IsClass && !t.IsNested && t.GetNestedTypes().Length > 0)
                    .OrderBy(t => t.Namespace == app.GetName().Name ? 0 : 1).FirstOrDefault();
                if (resource != null)
                    Register(resource, "", snakeToPascal: false);
                foreach (var name in app.GetManifestResourceNames().Where(n => n.StartsWith("Resources/values/", StringComparison.Ordinal) && n.EndsWith(".xml", StringComparison.Ordinal)))
                {
                    using (var stream = app.GetManifestResourceStream(name))
                    {
                        foreach (var element in XDocument.Load(stream).Root.Elements())
                        {
                            var kind = element.Name.LocalName == "item" ? (string)element.Attribute("type") : element.Name.LocalName;
                            var itemName = (string)element.Attribute("name");
                            if (kind != null && itemName != null)
                                _values[kind + "/" + itemName] = element;
                        }
                    }
                }
            }
        }

        static void Register(Type resourceClass, string prefix, bool snakeToPascal)
        {
            foreach (var kindType in resourceClass.GetNestedTypes())
            {
                var kind = KindOf(kindType.Name);
                foreach (var field in kindType.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    int id = (int)field.GetValue(null);
                    var name = prefix + (snakeToPascal ? field.Name.ToLowerInvariant() : field.Name);
                    _byId[id] = (kind, name);
                    _byName[kind + "/" + name] = id;
                }
            }
        }

        static string KindOf(string className)
        {
            switch (className)
            {
                case "Animation": return "anim";
                case "Attribute": return "attr";
                default: return className.ToLowerInvariant();
            }
        }

        /// <summary>The name of a resource id ("login_button", "android:text1"), or null.</summary>
        internal static string NameOf(int id)
        {
            lock (_byId)
                return _byId.TryGetValue(id, out var entry) ? entry.Name : null;
        }

        /// <summary>The id of a resource by kind and name ("android:" prefix for the framework's), or 0.</summary>
        internal static int IdOf(string kind, string name)
        {
            if (name.StartsWith(FrameworkPrefix, StringComparison.Ordinal))
                name = FrameworkPrefix + name.Substring(FrameworkPrefix.Length).Replace("_", "").ToLowerInvariant();
            lock (_byId)
                return _byName.TryGetValue(kind + "/" + name, out var id) ? id : 0;
        }

        /// <summary>
        /// The id named by a reference such as "@+id/name", "@id/name" or "@android:id/text1"; a new
        /// id is made up for a name that the app's Resource class does not hold.
        /// </summary>
        internal static int ResolveIdReference(string reference)
        {
            var (kind, name) = ParseReference(reference);
            if (kind == null)
                return 0;
            int id = IdOf(kind, name);
            if (id != 0 || kind != "id")
                return id;
            lock (_byId)
            {
                id = _nextSyntheticId++;
                _byId[id] = (kind, name);
                _byName[kind + "/" + name] = id;
                return id;
            }
        }

        static (string Kind, string Name) ParseReference(string reference)
        {
            if (string.IsNullOrEmpty(reference) || reference[0] != '@')
                return (null, null);
            var body = reference.Substring(1).TrimStart('+');
            bool framework = body.StartsWith(FrameworkPrefix, StringComparison.Ordinal);
            if (framework)
                body = body.Substring(FrameworkPrefix.Length);
            int slash = body.IndexOf('/');
            if (slash < 0)
                return (null, null);
            return (body.Substring(0, slash), (framework ? FrameworkPrefix : "") + body.Substring(slash + 1));
        }

        /// <summary>The layout, menu or other XML file of a resource id, or null.</summary>
        internal static XDocument LoadXml(int id)
        {
            string kind, name;
            lock (_byId)
            {
                if (!_byId.TryGetValue(id, out var entry))
                    return null;
                (kind, name) = entry;
            }
            var key = "Resources/" + kind + "/" + name + ".xml";
            lock (_xmlCache)
            {
                if (_xmlCache.TryGetValue(key, out var cached))
                    return cached;
                XDocument document = null;
                using (var stream = _app?.GetManifestResourceStream(key))
                {
                    if (stream != null)
                        document = XDocument.Load(stream);
                }
                return _xmlCache[key] = document;
            }
        }

        static XElement Value(string kind, int id)
        {
            var name = NameOf(id);
            if (name == null)
                return null;
            lock (_byId)
                return _values.TryGetValue(kind + "/" + name, out var element) ? element : null;
        }

        /// <summary>
        /// Only these two framework strings are known here; any other "android:" string gives null
        /// unless the app's own values define it, unlike Android, which has the whole framework
        /// string table.
        /// </summary>
        static readonly Dictionary<string, string> FrameworkStrings = new Dictionary<string, string>
        {
            ["android:ok"] = "OK",
            ["android:cancel"] = "Cancel",
        };

        /// <summary>
        /// Only these four framework colours are known here; any other "android:" colour gives
        /// null, whereas Android defines many more.
        /// </summary>
        static readonly Dictionary<string, int> FrameworkColors = new Dictionary<string, int>
        {
            ["android:transparent"] = 0,
            ["android:backgroundlight"] = unchecked((int)0xFFFFFFFF),
            ["android:primarytextlight"] = unchecked((int)0xDE000000),
            ["android:secondarytextlight"] = unchecked((int)0x8A000000),
        };

        /// <summary>The text of a string resource, or null when there is none.</summary>
        internal static string GetString(int id)
        {
            var name = NameOf(id);
            if (name != null && FrameworkStrings.TryGetValue(name, out var framework))
                return framework;
            var element = Value("string", id);
            return element == null ? null : ResolveText(Unescape(element.Value));
        }

        /// <summary>The colour of a colour resource as ARGB, or null when there is none.</summary>
        internal static int? GetColor(int id)
        {
            var name = NameOf(id);
            if (name != null && FrameworkColors.TryGetValue(name, out var framework))
                return framework;
            var hex = Value("color", id)?.Value.Trim().TrimStart('#');
            if (hex == null)
                return null;
            // A six-digit colour gets an opaque alpha, so "#3F51B5" becomes 0xFF3F51B5. The short
            // #RGB and #ARGB forms that Android also accepts are not expanded here: "#F00" parses
            // as the plain number 0xF00.
            if (hex.Length == 6)
                hex = "FF" + hex;
            return unchecked((int)uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture));
        }

        /// <summary>A literal attribute value, or the string a "@string/name" reference names.</summary>
        internal static string ResolveText(string value)
        {
            if (value == null || !value.StartsWith("@", StringComparison.Ordinal) || value.StartsWith("@+", StringComparison.Ordinal))
                return value;
            var (kind, name) = ParseReference(value);
            if (kind != "string")
                return value;
            return GetString(IdOf(kind, name)) ?? value;
        }

        static string Unescape(string text)
        {
            text = text.Trim();
            if (text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"')
                text = text.Substring(1, text.Length - 2);
            var result = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\\' && i + 1 < text.Length)
                {
                    char next = text[++i];
                    result.Append(next == 'n' ? '\n' : next == 't' ? '\t' : next);
                }
                else
                    result.Append(c);
            }
            return result.ToString();
        }
    }
}

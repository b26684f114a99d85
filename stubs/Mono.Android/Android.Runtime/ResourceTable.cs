// Stand-in for the Android resource system: maps resource ids to names by reflection over the
// app's generated Resource class (and Android.Resource for the framework's), and reads the app's
// layouts, menus and values from the XML embedded in the app assembly as Resources/<kind>/<name>.xml.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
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
                                _values[kind.Replace("string-array", "array").Replace("integer-array", "array") + "/" + itemName] = element;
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
                case "Animator": return "animator";
                case "Attribute": return "attr";
                case "Dimension": return "dimen";
                case "Boolean": return "bool";
                default: return className.ToLowerInvariant();
            }
        }

        /// <summary>The name of a resource id ("login_button", "android:text1"), or null.</summary>
        internal static string NameOf(int id)
        {
            lock (_byId)
                return _byId.TryGetValue(id, out var entry) ? entry.Name : null;
        }

        internal static string KindOfId(int id)
        {
            lock (_byId)
                return _byId.TryGetValue(id, out var entry) ? entry.Kind : null;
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
            if (string.IsNullOrEmpty(reference) || reference[0] != '@' && reference[0] != '?')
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

        static readonly Dictionary<string, string> FrameworkStrings = new Dictionary<string, string>
        {
            ["android:ok"] = "OK",
            ["android:cancel"] = "Cancel",
            ["android:yes"] = "Yes",
            ["android:no"] = "No",
        };

        static readonly Dictionary<string, int> FrameworkColors = new Dictionary<string, int>
        {
            ["android:transparent"] = 0,
            ["android:black"] = unchecked((int)0xFF000000),
            ["android:white"] = unchecked((int)0xFFFFFFFF),
            ["android:backgroundlight"] = unchecked((int)0xFFFFFFFF),
            ["android:backgrounddark"] = unchecked((int)0xFF000000),
            ["android:primarytextlight"] = unchecked((int)0xDE000000),
            ["android:primarytextdark"] = unchecked((int)0xFFFFFFFF),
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

        internal static string[] GetStringArray(int id)
        {
            var element = Value("array", id);
            return element?.Elements("item").Select(i => ResolveText(Unescape(i.Value))).ToArray();
        }

        /// <summary>The colour of a colour resource as ARGB, or null when there is none.</summary>
        internal static int? GetColor(int id)
        {
            var name = NameOf(id);
            if (name != null && FrameworkColors.TryGetValue(name, out var framework))
                return framework;
            var element = Value("color", id);
            return element == null ? (int?)null : ParseColor(element.Value.Trim());
        }

        internal static int? ParseColor(string text)
        {
            if (text.StartsWith("@", StringComparison.Ordinal))
            {
                var (kind, name) = ParseReference(text);
                return kind == "color" ? GetColor(IdOf(kind, name)) : null;
            }
            if (!text.StartsWith("#", StringComparison.Ordinal))
                return null;
            var hex = text.Substring(1);
            if (hex.Length == 3 || hex.Length == 4)
                hex = string.Concat(hex.Select(c => new string(c, 2)));
            if (hex.Length == 6)
                hex = "FF" + hex;
            return uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var argb) ? unchecked((int)argb) : (int?)null;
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

        /// <summary>Formats a Java format string (%s, %d, %1$s, %.2f, %%) with the given values.</summary>
        internal static string Format(string format, object[] args)
        {
            if (format == null || args == null || args.Length == 0)
                return format;
            var result = new StringBuilder();
            int next = 0;
            for (int i = 0; i < format.Length; i++)
            {
                char c = format[i];
                if (c != '%' || i + 1 >= format.Length)
                {
                    result.Append(c);
                    continue;
                }
                int j = i + 1;
                int start = j;
                while (j < format.Length && (char.IsDigit(format[j]) || "$.-+, #0".IndexOf(format[j]) >= 0))
                    j++;
                if (j >= format.Length)
                {
                    result.Append(format, i, format.Length - i);
                    break;
                }
                var spec = format.Substring(start, j - start);
                char conversion = format[j];
                i = j;
                if (conversion == '%')
                {
                    result.Append('%');
                    continue;
                }
                if (conversion == 'n')
                {
                    result.Append('\n');
                    continue;
                }
                int index;
                int dollar = spec.IndexOf('$');
                if (dollar > 0 && int.TryParse(spec.Substring(0, dollar), out var position))
                {
                    index = position - 1;
                    spec = spec.Substring(dollar + 1);
                }
                else
                    index = next++;
                object arg = index >= 0 && index < args.Length ? args[index] : null;
                int dot = spec.IndexOf('.');
                int? precision = dot >= 0 && int.TryParse(spec.Substring(dot + 1), out var p) ? p : (int?)null;
                string text;
                switch (char.ToLowerInvariant(conversion))
                {
                    case 'd':
                        text = Convert.ToInt64(arg, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                        break;
                    case 'f':
                        text = Convert.ToDouble(arg, CultureInfo.InvariantCulture).ToString("F" + (precision ?? 6), CultureInfo.InvariantCulture);
                        break;
                    case 'x':
                        text = Convert.ToInt64(arg, CultureInfo.InvariantCulture).ToString("x", CultureInfo.InvariantCulture);
                        break;
                    default:
                        text = arg == null ? "null" : Convert.ToString(arg, CultureInfo.InvariantCulture);
                        if (precision.HasValue && text.Length > precision.Value)
                            text = text.Substring(0, precision.Value);
                        break;
                }
                var widthText = (dot >= 0 ? spec.Substring(0, dot) : spec).TrimStart('-', '+', ',', ' ', '#', '0');
                if (int.TryParse(widthText, out var width) && text.Length < width)
                    text = spec.StartsWith("-", StringComparison.Ordinal) ? text.PadRight(width) : text.PadLeft(width, spec.StartsWith("0", StringComparison.Ordinal) ? '0' : ' ');
                result.Append(conversion == 'S' ? text.ToUpperInvariant() : text);
            }
            return result.ToString();
        }
    }
}

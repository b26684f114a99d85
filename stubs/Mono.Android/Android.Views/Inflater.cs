// Stand-in for Xamarin.Android's LayoutInflater: builds the view objects a layout XML of the app
// names (framework simple names from Android.Widget/Views/Webkit, dotted names as the .NET type of
// the same full name, matched case-insensitively), applies the attributes views keep as state (id,
// text, hint, visibility, enabled, checked, tag, orientation, choiceMode, entries), expands <include> and
// <merge>, and hosts <fragment> elements in the activity's fragment manager.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
    public class InflateException : Java.Lang.RuntimeException
    {
        public InflateException(string message) : base(message) { }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        protected LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context ?? throw new ArgumentNullException(nameof(context)));

        public static LayoutInflater FromContext(Context context) => From(context);

        public LayoutInflater CloneInContext(Context newContext) => From(newContext);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        /// <summary>
        /// Builds the views of a layout resource. With <paramref name="attachToRoot"/> the result is
        /// added to <paramref name="root"/> and root is returned; otherwise the new view is.
        /// </summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            View view;
            var name = ResourceTable.NameOf(resource);
            if (name != null && name.StartsWith("android:", StringComparison.Ordinal))
                view = new TextView(Context) { Id = Android.Resource.Id.Text1 };
            else
            {
                var document = ResourceTable.LoadXml(resource) ?? throw new InflateException("Resource ID #0x" + resource.ToString("x") + " is not a layout of the app" + (name == null ? "" : " (" + name + ")"));
                var element = document.Root;
                if (element.Name.LocalName == "merge")
                {
                    if (root == null || !attachToRoot)
                        throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                    InflateChildren(element, root);
                    return root;
                }
                view = CreateView(element, root);
                if (view is ViewGroup group)
                    InflateChildren(element, group);
            }
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        void InflateChildren(XElement parentElement, ViewGroup parent)
        {
            foreach (var element in parentElement.Elements())
            {
                switch (element.Name.LocalName)
                {
                    case "requestFocus":
                        parent.RequestFocus();
                        break;
                    case "include":
                        var layout = (string)element.Attribute("layout");
                        int layoutId = ResourceTable.IdOf("layout", layout?.Substring(layout.IndexOf('/') + 1) ?? "");
                        int before = parent.ChildCount;
                        Inflate(layoutId, parent, true);
                        var includeId = (string)element.Attribute(ResourceTable.AndroidNs + "id");
                        if (includeId != null && parent.ChildCount > before)
                            parent.GetChildAt(before).Id = ResourceTable.ResolveIdReference(includeId);
                        break;
                    case "fragment":
                        InflateFragment(element, parent);
                        break;
                    default:
                        var view = CreateView(element, parent);
                        if (view is ViewGroup group)
                            InflateChildren(element, group);
                        parent.AddView(view);
                        break;
                }
            }
        }

        /// <summary>A fragment named in a layout: hosted in a FrameLayout that carries its id.</summary>
        void InflateFragment(XElement element, ViewGroup parent)
        {
            var className = (string)element.Attribute(ResourceTable.AndroidNs + "name") ?? (string)element.Attribute("class");
            var type = ResolveType(className) ?? throw new InflateException("Fragment class not found: " + className);
            var container = new FrameLayout(Context);
            var id = (string)element.Attribute(ResourceTable.AndroidNs + "id");
            if (id != null)
                container.Id = ResourceTable.ResolveIdReference(id);
            ApplyAttributes(container, element);
            parent.AddView(container);
            var tag = (string)element.Attribute(ResourceTable.AndroidNs + "tag");
            var fragment = (FragmentCore)Activator.CreateInstance(type, true);
            FragmentCore.AddFromLayout(Context, fragment, container, tag);
        }

        View CreateView(XElement element, ViewGroup parent)
        {
            var tagName = element.Name.LocalName == "view" ? (string)element.Attribute("class") : element.Name.LocalName;
            var type = ResolveType(tagName) ?? throw new InflateException("Error inflating class " + tagName);
            var attrs = new XmlAttributeSet(element);
            View view;
            var withAttrs = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Context), typeof(IAttributeSet) }, null);
            try
            {
                if (withAttrs != null)
                    view = (View)withAttrs.Invoke(new object[] { Context, attrs });
                else
                    view = (View)Activator.CreateInstance(type, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { Context }, null);
            }
            catch (TargetInvocationException ex)
            {
                throw new InflateException("Error inflating class " + tagName + ": " + ex.InnerException?.Message);
            }
            ApplyAttributes(view, element);
            return view;
        }

        /// <summary>The view (or fragment) type a layout tag names.</summary>
        internal static Type ResolveType(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            lock (_types)
            {
                if (_types.TryGetValue(name, out var cached))
                    return cached;
                Type type = null;
                if (name.IndexOf('.') < 0)
                {
                    var own = typeof(View).Assembly;
                    type = own.GetType("Android.Widget." + name) ?? own.GetType("Android.Views." + name) ?? own.GetType("Android.Webkit." + name);
                }
                else
                {
                    foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
                    {
                        Type[] types;
                        try
                        {
                            types = assembly.GetTypes();
                        }
                        catch (ReflectionTypeLoadException ex)
                        {
                            types = ex.Types.Where(t => t != null).ToArray();
                        }
                        type = types.FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase)
                            || string.Equals(t.FullName?.Replace('+', '.'), name, StringComparison.OrdinalIgnoreCase));
                        if (type != null)
                            break;
                    }
                }
                return _types[name] = type;
            }
        }

        static void ApplyAttributes(View view, XElement element)
        {
            foreach (var attribute in element.Attributes().Where(a => a.Name.Namespace == ResourceTable.AndroidNs))
            {
                var value = attribute.Value;
                switch (attribute.Name.LocalName)
                {
                    case "id":
                        view.Id = ResourceTable.ResolveIdReference(value);
                        break;
                    case "visibility":
                        view.Visibility = value == "gone" ? ViewStates.Gone : value == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
                        break;
                    case "enabled":
                        view.Enabled = value == "true";
                        break;
                    case "tag":
                        view.Tag = new Java.Lang.String(ResourceTable.ResolveText(value));
                        break;
                    case "text":
                        if (view is TextView text)
                            text.Text = ResourceTable.ResolveText(value);
                        break;
                    case "hint":
                        if (view is TextView hinted)
                            hinted.Hint = ResourceTable.ResolveText(value);
                        else if (view is Android.Support.Design.Widget.TextInputLayout layout)
                            layout.Hint = ResourceTable.ResolveText(value);
                        break;
                    case "checked":
                        if (view is CompoundButton compound)
                            compound.Checked = value == "true";
                        break;
                    case "orientation":
                        if (view is LinearLayout linear)
                            linear.Orientation = value == "horizontal" ? Orientation.Horizontal : Orientation.Vertical;
                        break;
                    case "focusable":
                        view.Focusable = value == "true";
                        break;
                    case "focusableInTouchMode":
                        view.FocusableInTouchMode = value == "true";
                        break;
                    case "minHeight":
                        if (int.TryParse(new string(value.TakeWhile(char.IsDigit).ToArray()), out var minHeight))
                            view.MinimumHeight = minHeight;
                        break;
                    case "choiceMode":
                        if (view is AbsListView choices)
                            choices.ChoiceMode = value == "singleChoice" ? ChoiceMode.Single : value == "multipleChoice" ? ChoiceMode.Multiple : ChoiceMode.None;
                        break;
                    case "entries":
                        var entries = ResourceTable.GetStringArray(ResourceTable.IdOf("array", value.Substring(value.IndexOf('/') + 1)));
                        if (entries != null && view is AbsSpinner spinner)
                            spinner.Adapter = new ArrayAdapter<string>(view.Context, Android.Resource.Layout.SimpleSpinnerItem, entries);
                        else if (entries != null && view is ListView list)
                            list.Adapter = new ArrayAdapter<string>(view.Context, Android.Resource.Layout.SimpleListItem1, entries);
                        break;
                }
            }
        }
    }

    /// <summary>The attributes of one layout element.</summary>
    internal sealed class XmlAttributeSet : Java.Lang.Object, IAttributeSet
    {
        readonly List<XAttribute> _attributes;

        public XmlAttributeSet(XElement element)
        {
            _attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToList();
        }

        public int AttributeCount => _attributes.Count;
        public string GetAttributeName(int index) => _attributes[index].Name.LocalName;
        public string GetAttributeValue(int index) => _attributes[index].Value;

        public string GetAttributeValue(string namespaceUri, string name)
        {
            return _attributes.FirstOrDefault(a => a.Name.LocalName == name && (namespaceUri == null || a.Name.NamespaceName == namespaceUri))?.Value;
        }

        public bool GetAttributeBooleanValue(string namespaceUri, string attribute, bool defaultValue) => GetAttributeValue(namespaceUri, attribute) is string v ? v == "true" : defaultValue;

        public int GetAttributeIntValue(string namespaceUri, string attribute, int defaultValue) => int.TryParse(GetAttributeValue(namespaceUri, attribute), out var v) ? v : defaultValue;

        public int GetAttributeResourceValue(string namespaceUri, string attribute, int defaultValue)
        {
            var value = GetAttributeValue(namespaceUri, attribute);
            return value == null ? defaultValue : ResourceTable.ResolveIdReference(value);
        }

        public int IdAttributeResourceValue(int defaultValue) => GetAttributeResourceValue(ResourceTable.AndroidNs.NamespaceName, "id", defaultValue);
    }

    public class ContextThemeWrapper : ContextWrapper
    {
        public ContextThemeWrapper()
        {
        }

        public ContextThemeWrapper(Context @base, int themeResId) : base(@base)
        {
        }
    }
}

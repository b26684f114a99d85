// Stand-in for Xamarin.Android's LayoutInflater: builds the view objects a layout XML of the app
// names (framework simple names from Android.Widget/Views, dotted names as the .NET type of the same
// full name, matched case-insensitively), applies the attributes the app's layouts set (id,
// visibility, text, choiceMode), and hosts <fragment> elements in the activity's fragment manager.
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

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        /// <summary>
        /// Builds the views of a layout resource. With <paramref name="attachToRoot"/> the result is
        /// added to <paramref name="root"/> and root is returned; otherwise the new view is.
        /// </summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            View view;
            var name = ResourceTable.NameOf(resource);
            // Any framework layout (a name starting with android:) becomes one TextView with id
            // Text1, whatever that layout holds; Android inflates the named framework layout
            // itself.
            if (name != null && name.StartsWith("android:", StringComparison.Ordinal))
                view = new TextView(Context) { Id = Android.Resource.Id.Text1 };
            else
            {
                var element = (ResourceTable.LoadXml(resource) ?? throw new InflateException("Resource ID #0x" + resource.ToString("x") + " is not a layout of the app" + (name == null ? "" : " (" + name + ")"))).Root;
                view = CreateView(element);
                if (view is ViewGroup group)
                    InflateChildren(element, group);
            }
            // A root given with attachToRoot false is not used here; Android uses it to make
            // layout parameters for the returned view.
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
                // Only fragment gets special handling; include and merge tags go to CreateView and
                // fail the type lookup, while Android expands them.
                if (element.Name.LocalName == "fragment")
                {
                    InflateFragment(element, parent);
                    continue;
                }
                var view = CreateView(element);
                if (view is ViewGroup group)
                    InflateChildren(element, group);
                parent.AddView(view);
            }
        }

        /// <summary>A fragment named in a layout: hosted in a FrameLayout that carries its id.</summary>
        void InflateFragment(XElement element, ViewGroup parent)
        {
            var className = (string)element.Attribute(ResourceTable.AndroidNs + "name");
            var type = ResolveType(className) ?? throw new InflateException("Fragment class not found: " + className);
            var container = new FrameLayout(Context);
            ApplyAttributes(container, element);
            parent.AddView(container);
            var fragment = (FragmentCore)Activator.CreateInstance(type, true);
            FragmentCore.AddFromLayout(Context, fragment, container);
        }

        /// <summary>A view built with its (Context, IAttributeSet) constructor, as Android inflates it.</summary>
        View CreateView(XElement element)
        {
            var tagName = element.Name.LocalName;
            var type = ResolveType(tagName) ?? throw new InflateException("Error inflating class " + tagName);
            var constructor = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Context), typeof(IAttributeSet) }, null)
                ?? throw new InflateException("Error inflating class " + tagName + ": no (Context, IAttributeSet) constructor");
            View view;
            try
            {
                view = (View)constructor.Invoke(new object[] { Context, new XmlAttributeSet(element) });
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
                    type = own.GetType("Android.Widget." + name) ?? own.GetType("Android.Views." + name);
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
                        type = types.FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase));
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
                    case "text":
                        if (view is TextView text)
                            text.Text = ResourceTable.ResolveText(value);
                        break;
                    case "choiceMode":
                        if (view is AbsListView choices)
                            choices.ChoiceMode = value == "singleChoice" ? ChoiceMode.Single : value == "multipleChoice" ? ChoiceMode.Multiple : ChoiceMode.None;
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

        public string GetAttributeValue(string namespaceUri, string name)
        {
            return _attributes.FirstOrDefault(a => a.Name.LocalName == name && (namespaceUri == null || a.Name.NamespaceName == namespaceUri))?.Value;
        }
    }

    public class ContextThemeWrapper : ContextWrapper
    {
        public ContextThemeWrapper()
        {
        }

        /// <summary>
        /// The base context and theme are ignored here, unlike Android, which wraps the base
        /// context and applies the theme.
        /// </summary>
        public ContextThemeWrapper(Context @base, int themeResId)
        {
        }
    }
}

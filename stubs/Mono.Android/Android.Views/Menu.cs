// Stand-in for Xamarin.Android's menus: IMenu/IMenuItem kept in memory, filled from the app's menu
// XML by MenuInflater or in code; the window that holds the activity's views; the soft keyboard.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.Views
{
    public interface IMenu : IJavaObject
    {
        bool HasVisibleItems { get; }
        IMenuItem Add(string title);
        IMenuItem Add(int groupId, int itemId, int order, string title);
        IMenuItem Add(int groupId, int itemId, int order, int titleRes);
        IMenuItem FindItem(int id);
    }

    public interface IMenuItem : IJavaObject
    {
        int ItemId { get; }
        Java.Lang.ICharSequence TitleFormatted { get; }
        bool IsVisible { get; }
        bool IsEnabled { get; }
        IMenuItem SetTitle(string title);
        IMenuItem SetVisible(bool visible);
        IMenuItem SetEnabled(bool enabled);
        IMenuItem SetChecked(bool @checked);
    }

    /// <summary>A menu: items with ids, titles and states, in order.</summary>
    internal class StandInMenu : Java.Lang.Object, IMenu
    {
        internal readonly List<StandInMenuItem> Items = new List<StandInMenuItem>();
        readonly Context _context;

        public StandInMenu(Context context)
        {
            _context = context;
        }

        public bool HasVisibleItems => Items.Any(i => i.IsVisible);

        public IMenuItem Add(string title) => Add(0, 0, 0, title);
        public IMenuItem Add(int groupId, int itemId, int order, int titleRes) => Add(groupId, itemId, order, _context.GetString(titleRes));

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            // The groupId argument is ignored here, unlike Android, which records it on the item.
            var item = new StandInMenuItem(itemId, order, title) { Menu = this };
            int index = Items.FindIndex(i => i.Order > order);
            Items.Insert(index < 0 ? Items.Count : index, item);
            return item;
        }

        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);
    }

    internal sealed class StandInMenuItem : Java.Lang.Object, IMenuItem
    {
        string _title;

        public StandInMenuItem(int itemId, int order, string title)
        {
            ItemId = itemId;
            Order = order;
            _title = title;
        }

        public int ItemId { get; }
        public int Order { get; }
        public Java.Lang.ICharSequence TitleFormatted => _title == null ? null : new Java.Lang.String(_title);
        public bool IsVisible { get; private set; } = true;
        public bool IsEnabled { get; private set; } = true;
        public bool IsChecked { get; private set; }
        internal StandInMenu Menu;
        // Checked alone in its group (checkableBehavior="single"): checking it unchecks the others.
        internal bool Exclusive;

        public IMenuItem SetTitle(string title) { _title = title; return this; }
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
        public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }
        public IMenuItem SetChecked(bool @checked)
        {
            // Checking unchecks every Exclusive item in the whole menu, across all single-choice
            // groups; Android clears only the items of the checked item's own group.
            if (@checked && Exclusive)
                Menu.Items.Where(i => i.Exclusive).ToList().ForEach(i => i.IsChecked = false);
            IsChecked = @checked;
            return this;
        }
        public override string ToString() => _title;
    }

    /// <summary>Fills a menu from the app's menu XML (items with id and title, groups with checkableBehavior).</summary>
    public class MenuInflater : Java.Lang.Object
    {
        public MenuInflater(Context context)
        {
        }

        public void Inflate(int menuRes, IMenu menu)
        {
            var document = ResourceTable.LoadXml(menuRes) ?? throw new InflateException("Resource ID #0x" + menuRes.ToString("x") + " is not a menu of the app");
            Fill(document.Root, (StandInMenu)menu, false);
        }

        void Fill(XElement parent, StandInMenu menu, bool exclusive)
        {
            var ns = ResourceTable.AndroidNs;
            foreach (var element in parent.Elements())
            {
                if (element.Name.LocalName == "group")
                {
                    Fill(element, menu, (string)element.Attribute(ns + "checkableBehavior") == "single");
                    continue;
                }
                // Only id and title are read and every item gets order 0; a nested menu inside an
                // item is not added, whereas Android also reads orderInCategory, visible, enabled
                // and submenus.
                var itemId = (string)element.Attribute(ns + "id");
                var item = (StandInMenuItem)menu.Add(0, itemId == null ? 0 : ResourceTable.ResolveIdReference(itemId), 0, ResourceTable.ResolveText((string)element.Attribute(ns + "title")));
                item.Exclusive = exclusive;
            }
        }
    }

    public class WindowManagerBadTokenException : Java.Lang.RuntimeException
    {
        public WindowManagerBadTokenException(string message) : base(message) { }
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(MatchParent, MatchParent)
        {
        }

        public WindowManagerFlags Flags { get; set; }
    }

    /// <summary>The window of an activity or dialog: its decor view and flags.</summary>
    public class Window : Java.Lang.Object
    {
        internal Window(Context context)
        {
            DecorView = new DecorView(context);
        }

        public View DecorView { get; }
        public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();
        internal DecorView Decor => (DecorView)DecorView;

        /// <summary>
        /// SetLayout and SetSoftInputMode have empty bodies here; Android applies the size and soft
        /// input mode to the window's attributes.
        /// </summary>
        public void SetLayout(int width, int height) { }
        public void SetSoftInputMode(SoftInput mode) { }
        public void AddFlags(WindowManagerFlags flags) => Attributes.Flags |= flags;
        public void ClearFlags(WindowManagerFlags flags) => Attributes.Flags &= ~flags;
    }

    /// <summary>The root of a window; its content frame carries Android.Resource.Id.Content.</summary>
    internal sealed class DecorView : Android.Widget.FrameLayout
    {
        public DecorView(Context context) : base(context)
        {
            Content = new Android.Widget.FrameLayout(context) { Id = Android.Resource.Id.Content };
            AddView(Content);
        }

        public Android.Widget.FrameLayout Content { get; }

        /// <summary>Shows or hides the window; attaching lays it out at the screen's size.</summary>
        public void SetWindowAttached(bool attached)
        {
            if (WindowAttached == attached)
                return;
            WindowAttached = attached;
            if (attached)
                RequestLayout();
        }
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
    }

    [Flags]
    public enum ShowFlags
    {
        Implicit = 1,
    }

    public enum ImeAction
    {
        Done = 6,
    }

    /// <summary>The soft keyboard; there is none, so showing and hiding only succeed.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => windowToken != null;
        public bool HideSoftInputFromWindow(IBinder windowToken, int flags) => windowToken != null;
        public bool ShowSoftInput(View view, ShowFlags flags) => view != null;
    }
}

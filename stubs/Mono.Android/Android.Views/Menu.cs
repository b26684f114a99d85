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
    [Flags]
    public enum ShowAsAction
    {
        Never = 0,
        IfRoom = 1,
        Always = 2,
        WithText = 4,
        CollapseActionView = 8,
    }

    public interface IMenu : IJavaObject
    {
        bool HasVisibleItems { get; }
        IMenuItem Add(string title);
        IMenuItem Add(int titleRes);
        IMenuItem Add(Java.Lang.ICharSequence title);
        IMenuItem Add(int groupId, int itemId, int order, string title);
        IMenuItem Add(int groupId, int itemId, int order, int titleRes);
        IMenuItem Add(int groupId, int itemId, int order, Java.Lang.ICharSequence title);
        ISubMenu AddSubMenu(string title);
        ISubMenu AddSubMenu(int groupId, int itemId, int order, string title);
        IMenuItem FindItem(int id);
        IMenuItem GetItem(int index);
        int Size();
        void Clear();
        void Close();
        void RemoveItem(int id);
        void RemoveGroup(int groupId);
        void SetGroupVisible(int group, bool visible);
        void SetGroupEnabled(int group, bool enabled);
        void SetGroupCheckable(int group, bool checkable, bool exclusive);
    }

    public interface ISubMenu : IMenu
    {
        IMenuItem Item { get; }
    }

    public interface IMenuItem : IJavaObject
    {
        int ItemId { get; }
        int GroupId { get; }
        int Order { get; }
        Java.Lang.ICharSequence TitleFormatted { get; }
        bool IsVisible { get; }
        bool IsEnabled { get; }
        bool IsChecked { get; }
        bool IsCheckable { get; }
        bool HasSubMenu { get; }
        ISubMenu SubMenu { get; }
        View ActionView { get; }
        IMenuItem SetTitle(string title);
        IMenuItem SetTitle(int title);
        IMenuItem SetTitle(Java.Lang.ICharSequence title);
        IMenuItem SetVisible(bool visible);
        IMenuItem SetEnabled(bool enabled);
        IMenuItem SetChecked(bool @checked);
        IMenuItem SetCheckable(bool checkable);
        IMenuItem SetIcon(int iconRes);
        IMenuItem SetActionView(View view);
        IMenuItem SetActionView(int resId);
        void SetShowAsAction(ShowAsAction actionEnum);
        IMenuItem SetShowAsActionFlags(ShowAsAction actionEnum);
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
        public IMenuItem Add(int titleRes) => Add(0, 0, 0, titleRes);
        public IMenuItem Add(Java.Lang.ICharSequence title) => Add(0, 0, 0, title?.ToString());
        public IMenuItem Add(int groupId, int itemId, int order, int titleRes) => Add(groupId, itemId, order, _context.GetString(titleRes));
        public IMenuItem Add(int groupId, int itemId, int order, Java.Lang.ICharSequence title) => Add(groupId, itemId, order, title?.ToString());

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new StandInMenuItem(_context, groupId, itemId, order, title) { Menu = this };
            int index = Items.FindIndex(i => i.Order > order);
            Items.Insert(index < 0 ? Items.Count : index, item);
            return item;
        }

        public ISubMenu AddSubMenu(string title) => AddSubMenu(0, 0, 0, title);

        public ISubMenu AddSubMenu(int groupId, int itemId, int order, string title)
        {
            var item = (StandInMenuItem)Add(groupId, itemId, order, title);
            return item.MakeSubMenu();
        }

        public IMenuItem FindItem(int id)
        {
            foreach (var item in Items)
            {
                if (item.ItemId == id)
                    return item;
                var found = item.SubMenu?.FindItem(id);
                if (found != null)
                    return found;
            }
            return null;
        }

        public IMenuItem GetItem(int index) => Items[index];
        public int Size() => Items.Count;
        public void Clear() => Items.Clear();
        public void Close() => AndroidDevice.CloseMenu(this);
        public void RemoveItem(int id) => Items.RemoveAll(i => i.ItemId == id);
        public void RemoveGroup(int groupId) => Items.RemoveAll(i => i.GroupId == groupId);
        public void SetGroupVisible(int group, bool visible) => Items.Where(i => i.GroupId == group).ToList().ForEach(i => i.SetVisible(visible));
        public void SetGroupEnabled(int group, bool enabled) => Items.Where(i => i.GroupId == group).ToList().ForEach(i => i.SetEnabled(enabled));
        public void SetGroupCheckable(int group, bool checkable, bool exclusive) => Items.Where(i => i.GroupId == group).ToList().ForEach(i => { i.SetCheckable(checkable); i.Exclusive = exclusive; });
    }

    internal sealed class StandInSubMenu : StandInMenu, ISubMenu
    {
        public StandInSubMenu(Context context, IMenuItem item) : base(context)
        {
            Item = item;
        }

        public IMenuItem Item { get; }
    }

    internal sealed class StandInMenuItem : Java.Lang.Object, IMenuItem
    {
        readonly Context _context;
        string _title;

        public StandInMenuItem(Context context, int groupId, int itemId, int order, string title)
        {
            _context = context;
            GroupId = groupId;
            ItemId = itemId;
            Order = order;
            _title = title;
        }

        public int ItemId { get; }
        public int GroupId { get; }
        public int Order { get; }
        public Java.Lang.ICharSequence TitleFormatted => _title == null ? null : new Java.Lang.String(_title);
        public bool IsVisible { get; private set; } = true;
        public bool IsEnabled { get; private set; } = true;
        public bool IsChecked { get; private set; }
        public bool IsCheckable { get; private set; }
        public bool HasSubMenu => SubMenu != null;
        public ISubMenu SubMenu { get; private set; }
        public View ActionView { get; private set; }
        internal StandInMenu Menu;
        // Checked alone in its group (checkableBehavior="single"): checking it unchecks the others.
        internal bool Exclusive;

        internal StandInSubMenu MakeSubMenu()
        {
            var subMenu = new StandInSubMenu(_context, this);
            SubMenu = subMenu;
            return subMenu;
        }

        public IMenuItem SetTitle(string title) { _title = title; return this; }
        public IMenuItem SetTitle(int title) => SetTitle(_context.GetString(title));
        public IMenuItem SetTitle(Java.Lang.ICharSequence title) => SetTitle(title?.ToString());
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
        public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }
        public IMenuItem SetChecked(bool @checked)
        {
            if (@checked && Exclusive)
                Menu.Items.Where(i => i.GroupId == GroupId && i.Exclusive).ToList().ForEach(i => i.IsChecked = false);
            IsChecked = @checked;
            return this;
        }
        public IMenuItem SetCheckable(bool checkable) { IsCheckable = checkable; return this; }
        public IMenuItem SetIcon(int iconRes) => this;
        public IMenuItem SetActionView(View view) { ActionView = view; return this; }
        public IMenuItem SetActionView(int resId) => SetActionView(LayoutInflater.From(_context).Inflate(resId, null));
        public void SetShowAsAction(ShowAsAction actionEnum) { }
        public IMenuItem SetShowAsActionFlags(ShowAsAction actionEnum) => this;
        public override string ToString() => _title;
    }

    /// <summary>Fills a menu from the app's menu XML.</summary>
    public class MenuInflater : Java.Lang.Object
    {
        readonly Context _context;

        public MenuInflater(Context context)
        {
            _context = context;
        }

        public void Inflate(int menuRes, IMenu menu)
        {
            var document = ResourceTable.LoadXml(menuRes) ?? throw new InflateException("Resource ID #0x" + menuRes.ToString("x") + " is not a menu of the app");
            Fill(document.Root, menu, 0, true, true, false);
        }

        void Fill(XElement parent, IMenu menu, int groupId, bool groupVisible, bool groupEnabled, bool groupSingle)
        {
            var ns = ResourceTable.AndroidNs;
            foreach (var element in parent.Elements())
            {
                if (element.Name.LocalName == "group")
                {
                    var id = (string)element.Attribute(ns + "id");
                    Fill(element, menu, id == null ? 0 : ResourceTable.ResolveIdReference(id), (string)element.Attribute(ns + "visible") != "false", (string)element.Attribute(ns + "enabled") != "false", (string)element.Attribute(ns + "checkableBehavior") == "single");
                    continue;
                }
                if (element.Name.LocalName != "item")
                    continue;
                var itemId = (string)element.Attribute(ns + "id");
                var order = (int?)element.Attribute(ns + "orderInCategory") ?? 0;
                var title = ResourceTable.ResolveText((string)element.Attribute(ns + "title"));
                var item = menu.Add(groupId, itemId == null ? 0 : ResourceTable.ResolveIdReference(itemId), order, title);
                item.SetVisible(groupVisible && (string)element.Attribute(ns + "visible") != "false");
                item.SetEnabled(groupEnabled && (string)element.Attribute(ns + "enabled") != "false");
                item.SetCheckable(groupSingle || (string)element.Attribute(ns + "checkable") == "true");
                if (item is StandInMenuItem single)
                    single.Exclusive = groupSingle;
                item.SetChecked((string)element.Attribute(ns + "checked") == "true");
                var subMenu = element.Element("menu");
                if (subMenu != null && item is StandInMenuItem standIn)
                    Fill(subMenu, standIn.MakeSubMenu(), 0, true, true, false);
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
        public SoftInput SoftInputMode { get; set; }
        public GravityFlags Gravity { get; set; }
    }

    /// <summary>The window of an activity or dialog: its decor view, flags and keyboard mode.</summary>
    public class Window : Java.Lang.Object
    {
        internal Window(Context context)
        {
            Context = context;
            DecorView = new DecorView(context);
        }

        public Context Context { get; }
        public View DecorView { get; }
        public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();
        public View CurrentFocus => DecorView.FindFocus();
        internal DecorView Decor => (DecorView)DecorView;

        public void SetLayout(int width, int height)
        {
            Attributes.Width = width;
            Attributes.Height = height;
        }

        public void SetSoftInputMode(SoftInput mode) => Attributes.SoftInputMode = mode;
        public void AddFlags(WindowManagerFlags flags) => Attributes.Flags |= flags;
        public void ClearFlags(WindowManagerFlags flags) => Attributes.Flags &= ~flags;
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Attributes.Flags = (Attributes.Flags & ~mask) | (flags & mask);
        public void SetGravity(GravityFlags gravity) => Attributes.Gravity = gravity;
        public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable drawable) { }
        public void SetBackgroundDrawableResource(int resId) { }
        public void SetStatusBarColor(Android.Graphics.Color color) { }
        public View FindViewById(int id) => DecorView.FindViewById(id);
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
            DispatchAttached(attached);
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
        ImplicitOnly = 1,
        NotAlways = 2,
    }

    [Flags]
    public enum ShowFlags
    {
        Implicit = 1,
        Forced = 2,
    }

    [Flags]
    public enum ShowSoftInputFlags
    {
        None = 0,
        Implicit = 1,
        Forced = 2,
    }

    public enum ImeAction
    {
        Unspecified = 0,
        None = 1,
        Go = 2,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6,
        Previous = 7,
    }

    /// <summary>The soft keyboard; there is none, so showing and hiding only succeed.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        public bool IsActive => false;
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => windowToken != null;
        public bool HideSoftInputFromWindow(IBinder windowToken, int flags) => windowToken != null;
        public bool ShowSoftInput(View view, ShowFlags flags) => view != null;
        public bool ShowSoftInput(View view, ShowSoftInputFlags flags) => view != null;
        public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags) { }
        public void ToggleSoftInput(int showFlags, int hideFlags) { }
    }
}

// Stand-in for Xamarin.Android's adapters and adapter views: ListView, Spinner and
// AutoCompleteTextView build one item view per adapter item (no recycling) after SetAdapter and
// each NotifyDataSetChanged, so the items stand in the view tree; taps on items raise ItemClick,
// selections raise ItemSelected as Android does after layout.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Database;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Database
{
    /// <summary>
    /// An adapter tells its registered observers of each change; an adapter view answers by posting
    /// one rebuild to the main looper, after which a spinner reports its selection if it differs
    /// from the last one reported. Filtering runs at once and publishes through the main looper,
    /// swapping the adapter's shown list while the full list is kept aside.
    /// </summary>
    public abstract class DataSetObserver : Java.Lang.Object
    {
        public virtual void OnChanged() { }
    }
}

namespace Android.Widget
{
    public interface IAdapter : IJavaObject
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
        void RegisterDataSetObserver(DataSetObserver observer);
        void UnregisterDataSetObserver(DataSetObserver observer);
    }

    public interface IListAdapter : IAdapter
    {
    }

    public interface ISpinnerAdapter : IAdapter
    {
    }

    public interface IFilterable : IJavaObject
    {
        Filter Filter { get; }
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        readonly List<DataSetObserver> _observers = new List<DataSetObserver>();

        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual void RegisterDataSetObserver(DataSetObserver observer) => _observers.Add(observer);
        public virtual void UnregisterDataSetObserver(DataSetObserver observer) => _observers.Remove(observer);

        public virtual void NotifyDataSetChanged()
        {
            // Observers are told in registration order; Android's DataSetObservable tells the last
            // registered first.
            foreach (var observer in _observers.ToArray())
                observer.OnChanged();
        }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }

    /// <summary>Filters an adapter's items; results are published on the UI thread, as Android does.</summary>
    public abstract class Filter : Java.Lang.Object
    {
        public class FilterResults : Java.Lang.Object
        {
            public Java.Lang.Object Values { get; set; }
        }

        protected abstract FilterResults PerformFiltering(Java.Lang.ICharSequence constraint);

        protected abstract void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results);

        public void InvokeFilter(Java.Lang.ICharSequence constraint)
        {
            // Filtering runs synchronously on the caller's thread; Android runs it on a worker
            // thread and cancels requests not yet run when a newer one comes.
            var results = PerformFiltering(constraint);
            Looper.MainLooper.Post(() => PublishResults(constraint, results));
        }

        public void InvokeFilter(string constraint) => InvokeFilter(constraint == null ? null : new Java.Lang.String(constraint));
    }

    /// <summary>
    /// Shows a list of .NET objects: each item's ToString in the layout's TextView. Items come back
    /// from GetItem wrapped as Java objects (Android.Runtime.JavaObject with Instance).
    /// </summary>
    public class ArrayAdapter : BaseAdapter, IFilterable
    {
        readonly object _lock = new object();
        internal List<object> Objects;
        List<object> _original;
        readonly int _resource;
        readonly int _fieldId;
        Filter _filter;

        public ArrayAdapter(Context context, int resource) : this(context, resource, 0, new List<object>())
        {
        }

        public ArrayAdapter(Context context, int resource, IList objects) : this(context, resource, 0, objects)
        {
        }

        public ArrayAdapter(Context context, int resource, int textViewResourceId, IList objects)
        {
            Context = context;
            _resource = resource;
            _fieldId = textViewResourceId;
            Objects = objects == null ? new List<object>() : objects.Cast<object>().ToList();
        }

        public Context Context { get; }
        public override int Count => Objects.Count;
        public override Java.Lang.Object GetItem(int position) => Java.Lang.Object.FromObject(Objects[position]);
        public override long GetItemId(int position) => position;
        public virtual Filter Filter => _filter ?? (_filter = new ArrayFilter(this));
        /// <summary>
        /// The drop-down layout is ignored here; Android inflates drop-down rows from it.
        /// </summary>
        public void SetDropDownViewResource(int resource) { }

        internal void AddObject(object item) => Change(list => list.Add(item));

        void Change(Action<List<object>> change)
        {
            lock (_lock)
            {
                change(_original ?? Objects);
                if (_original != null)
                    change(Objects);
            }
            NotifyDataSetChanged();
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? LayoutInflater.From(Context).Inflate(_resource, parent, false);
            var text = _fieldId == 0 ? view as TextView : view.FindViewById<TextView>(_fieldId);
            if (text == null)
                throw new Java.Lang.IllegalStateException("ArrayAdapter requires the resource ID to be a TextView");
            text.Text = Objects[position]?.ToString();
            return view;
        }

        /// <summary>Keeps the items whose text, or a word of it, starts with the typed prefix.</summary>
        sealed class ArrayFilter : Filter
        {
            readonly ArrayAdapter _adapter;

            public ArrayFilter(ArrayAdapter adapter)
            {
                _adapter = adapter;
            }

            protected override FilterResults PerformFiltering(Java.Lang.ICharSequence constraint)
            {
                List<object> all;
                lock (_adapter._lock)
                    all = (_adapter._original ?? _adapter.Objects).ToList();
                var prefix = constraint?.ToString().ToLowerInvariant();
                var values = string.IsNullOrEmpty(prefix) ? all : all.Where(o =>
                {
                    var text = (o?.ToString() ?? "").ToLowerInvariant();
                    return text.StartsWith(prefix, StringComparison.Ordinal) || text.Split(' ').Any(w => w.StartsWith(prefix, StringComparison.Ordinal));
                }).ToList();
                return new FilterResults { Values = new JavaObject(values) };
            }

            protected override void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results)
            {
                lock (_adapter._lock)
                {
                    if (_adapter._original == null)
                        _adapter._original = _adapter.Objects;
                    _adapter.Objects = (List<object>)((JavaObject)results.Values).Instance;
                }
                // Reports a change even when nothing matched; Android's ArrayAdapter reports the
                // data invalidated in that case.
                _adapter.NotifyDataSetChanged();
            }
        }
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int resource) : base(context, resource)
        {
        }

        public ArrayAdapter(Context context, int resource, IList<T> objects) : base(context, resource, 0, objects?.ToList())
        {
        }

        public ArrayAdapter(Context context, int resource, T[] objects) : base(context, resource, 0, objects)
        {
        }

        public new T GetItem(int position) => (T)Objects[position];
        public void Add(T @object) => AddObject(@object);
    }

    /// <summary>
    /// A view showing an adapter's items: one child view per item, rebuilt after each data change
    /// (on the UI thread, as a layout pass would).
    /// </summary>
    public abstract class AdapterView : ViewGroup
    {
        public const int InvalidPosition = -1;
        public const long InvalidRowId = long.MinValue;

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(int position) { Position = position; }
            public int Position { get; }
        }

        public class ItemLongClickEventArgs : EventArgs
        {
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(int position) { Position = position; }
            public int Position { get; }
        }

        sealed class Observer : DataSetObserver
        {
            readonly AdapterView _owner;
            public Observer(AdapterView owner) { _owner = owner; }
            public override void OnChanged() => _owner.DataChanged();
        }

        IAdapter _adapter;
        Observer _observer;
        bool _populatePending;
        int _selectedPosition = InvalidPosition;
        int _notifiedPosition = InvalidPosition;

        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        protected IAdapter RawAdapter
        {
            get => _adapter;
            set
            {
                if (_adapter != null && _observer != null)
                    _adapter.UnregisterDataSetObserver(_observer);
                _adapter = value;
                _notifiedPosition = InvalidPosition;
                _selectedPosition = SelectsItems && value != null && value.Count > 0 ? 0 : InvalidPosition;
                if (value != null)
                    value.RegisterDataSetObserver(_observer = new Observer(this));
                DataChanged();
            }
        }

        internal override bool FreezesSelfOnly => true;

        /// <summary>Spinners keep a selected item; lists don't.</summary>
        internal virtual bool SelectsItems => false;

        public int Count => _adapter?.Count ?? 0;
        public int SelectedItemPosition => _selectedPosition;
        public Java.Lang.Object SelectedItem => _selectedPosition < 0 || _selectedPosition >= Count ? null : _adapter.GetItem(_selectedPosition);
        public Java.Lang.Object GetItemAtPosition(int position) => position < 0 || position >= Count ? null : _adapter.GetItem(position);
        public long GetItemIdAtPosition(int position) => position < 0 || position >= Count ? InvalidRowId : _adapter.GetItemId(position);

        public virtual void SetSelection(int position)
        {
            _selectedPosition = position;
            DataChanged();
        }

        /// <summary>What a tap on an item does: raises ItemClick.</summary>
        public virtual bool PerformItemClick(View view, int position, long id)
        {
            if (ItemClick == null)
                return false;
            ItemClick(this, new ItemClickEventArgs(position));
            return true;
        }

        void DataChanged()
        {
            if (_populatePending)
                return;
            _populatePending = true;
            Looper.MainLooper.Post(Populate);
        }

        /// <summary>Builds the item views, then reports a changed selection.</summary>
        internal void Populate()
        {
            _populatePending = false;
            RemoveAllViews();
            int count = Count;
            if (SelectsItems && _selectedPosition >= count)
                _selectedPosition = count - 1;
            if (SelectsItems && _selectedPosition < 0 && count > 0)
                _selectedPosition = 0;
            for (int i = 0; i < count; i++)
                base.AddView(_adapter.GetView(i, null, this), -1, null);
            if (SelectsItems && _selectedPosition != _notifiedPosition)
            {
                _notifiedPosition = _selectedPosition;
                if (_selectedPosition >= 0)
                    ItemSelected?.Invoke(this, new ItemSelectedEventArgs(_selectedPosition));
            }
        }
    }

    public abstract class AdapterView<T> : AdapterView where T : class, IAdapter
    {
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public virtual T Adapter
        {
            get => RawAdapter as T;
            set => RawAdapter = value;
        }
    }

    public abstract class AbsListView : AdapterView<IListAdapter>
    {
        readonly HashSet<int> _checked = new HashSet<int>();

        protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public ChoiceMode ChoiceMode { get; set; }
        public int CheckedItemPosition => ChoiceMode == ChoiceMode.Single && _checked.Count == 1 ? _checked.First() : InvalidPosition;
        public bool IsItemChecked(int position) => _checked.Contains(position);

        public void SetItemChecked(int position, bool value)
        {
            if (ChoiceMode == ChoiceMode.None)
                return;
            if (value && ChoiceMode == ChoiceMode.Single)
                _checked.Clear();
            if (value)
                _checked.Add(position);
            else
                _checked.Remove(position);
        }

        /// <summary>A tap on an item in a choice mode also checks it (Multiple: toggles it), as Android does.</summary>
        public override bool PerformItemClick(View view, int position, long id)
        {
            if (ChoiceMode != ChoiceMode.None)
                SetItemChecked(position, ChoiceMode == ChoiceMode.Single || !IsItemChecked(position));
            return base.PerformItemClick(view, position, id) || ChoiceMode != ChoiceMode.None;
        }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public abstract class AbsSpinner : AdapterView<ISpinnerAdapter>
    {
        protected AbsSpinner(Context context, IAttributeSet attrs) : base(context, attrs) { }

        internal override bool SelectsItems => true;
    }

    public class Spinner : AbsSpinner
    {
        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    /// <summary>
    /// An edit text with a drop-down of the adapter's items; typing filters them (from the threshold
    /// on), choosing one puts its text in the field and raises ItemClick.
    /// </summary>
    public class AutoCompleteTextView : EditText
    {
        /// <summary>
        /// Fixed at 2, Android's default, which Android lets the app change.
        /// </summary>
        const int Threshold = 2;
        bool _completing;
        public AutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;

        public IListAdapter Adapter { get; set; }
        public bool IsPopupShowing { get; private set; }

        public void ShowDropDown() => IsPopupShowing = Adapter != null;

        public void DismissDropDown() => IsPopupShowing = false;

        public bool EnoughToFilter() => Length() >= Threshold;

        internal override void OnTextChangedInternal(string newText)
        {
            base.OnTextChangedInternal(newText);
            if (_completing || !IsFocused || Adapter == null)
                return;
            if (EnoughToFilter())
            {
                (Adapter as IFilterable)?.Filter?.InvokeFilter(newText);
                // Marked showing at once, even with no matches; Android shows the drop-down only
                // once filtering finds at least one item.
                IsPopupShowing = true;
            }
            else
                DismissDropDown();
        }

        /// <summary>What choosing item <paramref name="position"/> of the drop-down does.</summary>
        public void PerformCompletion(int position)
        {
            if (Adapter == null || position < 0 || position >= Adapter.Count)
                return;
            var item = Adapter.GetItem(position);
            _completing = true;
            try
            {
                Text = item?.ToString();
            }
            finally
            {
                _completing = false;
            }
            DismissDropDown();
            ItemClick?.Invoke(this, new AdapterView.ItemClickEventArgs(position));
        }
    }

}

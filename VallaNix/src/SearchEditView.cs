/*
 * Provides a base Android control that shows a selected item, or a hint, and offers two modes. The
 * search button loads items through GetItemsAsync and shows them in a ListViewSelectFragment on
 * MainActivity; picking one sets SelectedItem. The edit button clears the selection and swaps a
 * caller-supplied EditView into contentLayout. contentLayout holds one child at a time, either
 * EditView or GetNormalItemView. The selection, the edit mode and an optional custom item are
 * saved as JSON in a Bundle across instance-state saves.
 */
using Android.Content;
using Android.OS;
using Android.Support.Constraints;
using Android.Util;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using VallaNix;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace VallaNix
{
    public abstract class SearchEditView<TItem, TCustomItem> : ConstraintLayout where TItem : class
    {
        private TItem selectedItem;
        private bool editViewVisible = false;
        private ImageButton searchButton;
        private ImageButton editButton;
        private FrameLayout contentLayout;
        private TextView contentText;
        private View editView;
        private string hint;
        private bool editable = true;
        protected IListAdapter adapter;

        protected abstract Task<List<TItem>> GetItemsAsync();

        /// <summary>
        /// Subclasses can override this to use a different error message when a search returns no
        /// items.
        /// </summary>
        protected virtual int EmptyRegisterErrorResource => Resource.String.ErrorNoMatchingRegisterEntructionSearch;

        public event EventHandler<EventArgs> SelectedItemChanged;

        /// <summary>
        /// Setting Enabled also hides or shows the buttons and passes the enabled state to
        /// EditView.
        /// </summary>
        public override bool Enabled
        {
            get => base.Enabled;

            set
            {
                base.Enabled = value;
                UpdateVisibility();
            }
        }

        /// <summary>
        /// Assigning EditView does not re-render; the view is placed at the next
        /// RefreshContentView, for example when EditViewVisible is set.
        /// </summary>
        public View EditView
        {
            get => editView;
            set { editView = value; }
        }

        public string Hint
        {
            get => hint;
            set
            {
                hint = value;
                Refresh();
            }
        }

        public bool Editable
        {
            get => editable;
            set
            {
                editable = value;
                UpdateVisibility();
            }
        }

        public TItem SelectedItem
        {
            get => selectedItem;
            set
            {
                selectedItem = value;
                Refresh();
            }
        }

        public bool EditViewVisible
        {
            get => editViewVisible;
            set
            {
                try
                {
                    editViewVisible = value;
                    RefreshContentView();
                }
                catch (Exception)
                {
                    // Työvaihtolistalla resettis jostain syystä setupdrivingrotationview painottaa työvaihtolistan, jolloin editview yritti sulkeutua
                }

            }
        }

        public SearchEditView(Context context) : this(context, null)
        {
        }

        public SearchEditView(Context context, IAttributeSet attrs) : this(context, attrs, 0)
        {
        }

        /// <summary>
        /// Init is virtual and called here, so a subclass's Init override runs before that
        /// subclass's constructor body.
        /// </summary>
        public SearchEditView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        /// <summary>
        /// default(TCustomItem) is null for reference types, so by default nothing is saved under
        /// the CustomItem key.
        /// </summary>
        public virtual TCustomItem GetCustomItem()
        {
            return default(TCustomItem);
        }

        public virtual void SetCustomItem(TCustomItem item)
        {
        }
        
        protected virtual IListAdapter GetAdapter(List<TItem> items)
        {
            return new ArrayAdapter(Context, Android.Resource.Layout.SimpleListItem1, items);
        }

        /// <summary>
        /// contentText is inflated without a parent and reaches the screen only through
        /// RefreshContentView. The buttons are looked up before EditViewVisible is set because
        /// RefreshContentView changes the edit button.
        /// </summary>
        protected virtual void Init()
        {
            Inflate(Context, Resource.Layout.SearchEditView, this);

            searchButton = FindViewById<ImageButton>(Resource.Id.buttonSearch);
            editButton = FindViewById<ImageButton>(Resource.Id.buttonEdit);
            contentLayout = FindViewById<FrameLayout>(Resource.Id.layoutSearchEditContent);

            contentText = Inflate(Context, Resource.Layout.SimpleTextListItem1, null) as TextView;

            EditViewVisible = false;

            searchButton.Click += SearchButton_Click;
            editButton.Click += EditButton_Click;

            RefreshSelectedItem();
        }

        /// <summary>
        /// The content view is placed first and its text is updated second.
        /// </summary>
        private void Refresh()
        {
            RefreshContentView();
            RefreshSelectedItem();
        }        

        protected virtual void RefreshSelectedItem()
        {
            if (contentText != null)
            {
                // With no selection this shows Hint in the hint colour; otherwise it shows the
                // item's ToString in the primary colour.
                contentText.Text = (SelectedItem?.ToString() ?? Hint);

                if (SelectedItem != null)
                {
                    contentText.SetTextColor(ColorUtils.TextColorPrimary(Context));
                }
                else
                {
                    contentText.SetTextColor(ColorUtils.TextColorHint(Context));
                }
            }
        }

        /// <summary>
        /// All views are removed before one is added, so the layout never holds more than one
        /// child. The edit button is only updated in normal mode.
        /// </summary>
        private void RefreshContentView()
        {
            try
            {
                if (editViewVisible)
                {
                    contentLayout.RemoveAllViews();
                    contentLayout.AddView(EditView);
                }
                else
                {
                    contentLayout.RemoveAllViews();
                    contentLayout.AddView(GetNormalItemView());
                    editButton.Visibility = Editable ? ViewStates.Visible : ViewStates.Gone;
                }
            }
            catch (Exception)
            {
                // Työvaihtolistalla resettis jostain syystä setupdrivingrotationview painottaa työvaihtolistan, jolloin editview yritti sulkeutua kahteen kertaan
            }
        }

        protected virtual View GetNormalItemView()
        {
            return contentText;
        }

        public delegate void EditEventHandler(object sender);

        public event EditEventHandler OnEditClick;

        public event EditEventHandler OnSearchClick;

        /// <summary>
        /// When disabled, both buttons are hidden; when enabled, search is shown and edit is shown
        /// only if Editable. EditView and its direct children, one level deep, get the same Enabled
        /// value.
        /// </summary>
        private void UpdateVisibility()
        {
            if (!Enabled)
            {
                searchButton.Visibility = ViewStates.Gone;
                editButton.Visibility = ViewStates.Gone;
            }
            else
            {
                searchButton.Visibility = ViewStates.Visible;

                if (Editable)
                {
                    editButton.Visibility = ViewStates.Visible;
                }
                else
                {
                    editButton.Visibility = ViewStates.Gone;
                }
            }

            if (EditView != null)
            {
                EditView.Enabled = Enabled;
            }

            if (EditView is ViewGroup vg)
            {
                for (int i = 0; i < vg.ChildCount; i++)
                {
                    vg.GetChildAt(i).Enabled = Enabled;
                }
            }
        }

        /// <summary>
        /// Clearing the selection re-renders first, then OnEditClick listeners run before EditView
        /// is placed.
        /// </summary>
        private void EditButton_Click(object sender, EventArgs e)
        {
            SelectedItem = null;
            OnEditClick?.Invoke(this);
            EditViewVisible = true;
        }

        /// <summary>
        /// This handler is async void, so its exceptions are caught here because no caller can
        /// observe them.
        /// </summary>
        private async void SearchButton_Click(object sender, EventArgs e)
        {
            try
            {
                OnSearchClick?.Invoke(this);
                EditViewVisible = false;
                var items = await GetItemsAsync();

                if (items == null || items.Count == 0)
                {
                    ErrorDialog.Show(Context, EmptyRegisterErrorResource, Resource.String.TitleNoMatchingRegisterEntructions);
                    return;
                }

                // Picking an entry in the fragment calls ItemSelected.
                var fragment = new ListViewSelectFragment("Haku: ", ItemSelected, false);

                fragment.Adapter = GetAdapter(items);
                GetListSelection(fragment, items);
            }
            catch (Exception ex)
            {
                ErrorDialog.ShowDataRegisterFetchError(ex, Resource.String.ErrorDataRegisterFetchInstructions, true);
            }
        }

        private void GetListSelection(ListViewSelectFragment pListFragment, IList pItems)
        {
            // This assumes the current activity is a MainActivity.
            var activity = R2MSApp.CurrentActivity as MainActivity;
            pListFragment.Items = pItems;
            activity.ShowFragment(pListFragment, true, false, null);
        }

        private void ItemSelected(object selectedItem)
        {
            // The as cast yields null when the chosen object is not a TItem. The back press then
            // closes the list fragment.
            SelectedItem = selectedItem as TItem;
            SelectedItemChanged?.Invoke(this, new EventArgs());
            R2MSApp.CurrentActivity.OnBackPressed();
        }

        protected override IParcelable OnSaveInstanceState()
        {
            var baseState = base.OnSaveInstanceState();

            try
            {
                var bundle = new Bundle();

                var settings = new JsonSerializerSettings
                {
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                    ContractResolver = new IgnoreRealmObjectPropertiesResolver()
                };

                // The key is the literal text "{Id}.BaseState", and the same literal is read back
                // in OnRestoreInstanceState.
                bundle.PutParcelable("{Id}.BaseState", baseState);
                bundle.PutBoolean("EditViewVisible", EditViewVisible);

                if (SelectedItem != null)
                {
                    string serializedItem = JsonConvert.SerializeObject(SelectedItem, settings);
                    bundle.PutString("SelectedItem", serializedItem);
                }

                var customItem = GetCustomItem();

                if (customItem != null)
                {
                    var customSerializedItem = JsonConvert.SerializeObject(customItem, settings);
                    bundle.PutString("CustomItem", customSerializedItem);
                }

                return bundle;
            }
            catch (Exception ex)
            {
                Utils.Log(ex);
                // If serialization fails, only the base state is returned, so restore takes the
                // non-Bundle branch.
                return baseState;
            }
        }

        protected override void OnRestoreInstanceState(IParcelable state)
        {
            var customItemKey = "CustomItem";

            if (state is Bundle bundle)
            {
                EditViewVisible = bundle.GetBoolean("EditViewVisible");

                // A selection made before restore is kept, and the saved item is only used when
                // SelectedItem is still null.
                if (SelectedItem == null)
                {
                    if (bundle.ContainsKey("SelectedItem"))
                    {
                        var serialized = bundle.GetString("SelectedItem");
                        SelectedItem = JsonConvert.DeserializeObject<TItem>(serialized);
                    }
                }

                if (bundle.ContainsKey(customItemKey))
                {
                    var serialized = bundle.GetString(customItemKey);
                    var item = JsonConvert.DeserializeObject<TCustomItem>(serialized);
                    SetCustomItem(item);                    
                }

                var baseState = bundle.GetParcelable("{Id}.BaseState") as IParcelable;
                base.OnRestoreInstanceState(baseState);
            }
            else
            {
                base.OnRestoreInstanceState(state);
            }
        }

        /// <summary>
        /// Lets subclasses raise SelectedItemChanged, because a C# event can only be invoked from
        /// its declaring class.
        /// </summary>
        protected void RaiseSelectedItemChanged()
        {
            SelectedItemChanged?.Invoke(this, new EventArgs());
        }
    }
}

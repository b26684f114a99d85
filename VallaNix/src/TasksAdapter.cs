/*
 * Binds the RealmTask list of a RealmVisit to a RecyclerView and passes row actions on to
 * listeners. Load swaps in the visit's tasks. Row holders come from the Autofac container and get
 * four position-based callbacks at bind time. Those callbacks look up the task and raise
 * ConvertUnit, ShowReclamation or ShowAdditionalInfo, or open DetailsDialog. Validate checks tasks
 * in order through a resolved ITaskValidator, then scrolls to and focuses the first failing row.
 * Several members use the RecyclerView stored in OnAttachedToRecyclerView, so the adapter must be
 * attached before they run.
 */
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Autofac;
using VallaNix.Configuration;
using VallaNix.Utilities;
using Realms;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VallaNix
{
    public class TaskEventArgs : EventArgs
    {
        public RealmTask Task { get; set; }
        public TaskEventArgs(RealmTask evt)
        {
            this.Task = evt;
        }
    }

    public class TasksAdapter : RecyclerView.Adapter
    {
        public Android.App.Activity Activity { get; set; }

        public event EventHandler<TaskEventArgs> ConvertUnit;
        public event EventHandler<TaskEventArgs> ShowReclamation;
        public event EventHandler<TaskEventArgs> ShowAdditionalInfo;

        public override int ItemCount
        {
            get
            {
                return tasks.Count;
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            ((ITaskViewHolder)holder).Bind(this, tasks[position], OnCalculate, OnShowDetails, OnReclamatio, OnAdditionalInfoButtonClick);
        }

        private void OnReclamatio(int position)
        {
            RealmTask item = tasks[position];
            ShowReclamation?.Invoke(this, new TaskEventArgs(item));
        }

        private void OnAdditionalInfoButtonClick(int position)
        {
            RealmTask item = tasks[position];
            ShowAdditionalInfo?.Invoke(this, new TaskEventArgs(item));
        }

        private RecyclerView recyclerView;
        private void OnShowDetails(int position)
        {
            var item = tasks[position];
            DetailsDialog.Show(recyclerView.Context, item);
        }

        private void OnCalculate(int position)
        {
            RealmTask item = tasks[position];
            ConvertUnit?.Invoke(this, new TaskEventArgs(item));
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {

            var itemView = LayoutInflater.From(parent.Context).Inflate(ContainerConfig.GigEventViewId, parent, false);
            // Autofac resolves the holder with constructor parameters named view, units and
            // activity; the as cast yields null if the registered type is not a
            // RecyclerView.ViewHolder.
            return Container.Scope.Resolve<ITaskViewHolder>(new NamedParameter("view", itemView), new NamedParameter("units", units), new NamedParameter("activity", Activity)) as RecyclerView.ViewHolder;
        }

        /// <summary>
        /// Empty arrays keep ItemCount at 0 and keep binding valid before Load is called.
        /// </summary>
        IList<RealmTask> tasks = new RealmTask[0];
        IList<string> units = new string[0];
        /// <summary>
        /// Assigns the visit's own Tasks list, then NotifyDataSetChanged rebinds every row.
        /// </summary>
        public void Load(RealmVisit visit)
        {
            tasks = visit.Tasks;
            NotifyDataSetChanged();
        }


        public override void OnAttachedToRecyclerView(RecyclerView recyclerView)
        {
            base.OnAttachedToRecyclerView(recyclerView);

            this.recyclerView = recyclerView;
        }
        /// <summary>
        /// Suorittaa koko kerran validoinnin.
        /// </summary>
        public async Task<bool> Validate()
        {
            // Tasks are awaited one at a time, and the loop stops at the first failure. For
            // example, with three tasks where the second fails, the third is never checked and row
            // 1's unit input gets focus.
            for (int i = 0; i < this.tasks.Count; i++)
            {
                var task = tasks[i];
                bool ok = await ValidateActual(task);
                if (ok == false)
                {
                    FocusView(i, Resource.Id.unit_search_view_input_edittext);
                    return false;
                }
            }
            return true;
        }

        public void FocusView(int position, int viewId)
        {
            // The row is looked up by adapter position; the delay gives the scroll time to lay
            // out the row.
            recyclerView.ScrollToPosition(position);
            recyclerView.PostDelayed(() =>
            {
                recyclerView.FindViewHolderForAdapterPosition(position)?.ItemView?.FindViewById(viewId)?.RequestFocus();
            }, 200);
        }

        /// <summary>
        /// Optionaalinen suoritus
        /// </summary>
        private Task<bool> ValidateActual(RealmTask task)
        {
            // A validator is resolved from Container.Scope on every call.
            var validator = Container.Scope.Resolve<ITaskValidator>();
            return validator.ValidateActual(recyclerView.Context, task);
        }

        /// <summary>
        /// Shows the error using the attached RecyclerView's context.
        /// </summary>
        private void Error(int errorMsgId)
        {
            ErrorDialog.Show(recyclerView.Context, errorMsgId);
        }

        /// <summary>
        /// Shows the error and returns false when validate is true; otherwise it shows nothing and
        /// returns true.
        /// </summary>
        private bool Error(bool validate, View view, int errorMsgId)
        {
            if (validate == true)
            {
                ErrorDialog.Show(view.Context, errorMsgId);
                if (view != null)
                {
                    view.RequestFocusAndShowSoftInput();
                }
                return false;
            }
            return true;
        }
    }
}

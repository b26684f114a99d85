/*
 * Builds the rows of package barcodes for one or more tasks by merging each task's planned
 * packages with the ones already read, and handles reading, deleting and retyping codes. Load adds
 * a task, or all tasks of a visit, to the tracked set and rebuilds the rows. RefreshItems
 * recreates every row from the tasks' planned and read packages and marks each row read or not.
 * ReadCode, OnDelete and OnPkgTypeChange edit the tasks' ReadPackages lists, and the view holders
 * report deletions and type changes by row position.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Support.V7.Widget;
using Android.Views;

namespace VallaNix
{
    /// <summary>
    /// One row of the list. Barcode and PackageTypeIdent read through to the wrapped package, so
    /// they follow later changes to it.
    /// </summary>
    public class PackageCodeItem
    {
        private RealmPackage package;

        public PackageCodeItem(RealmPackage package)
        {
            this.package = package;
        }

        public RealmTask Task { get; set; }
        public string Barcode => package.IdentificationCode;
        public string PackageTypeIdent => package.PackageTypeIdent;
        public string PackageTypeName { get; set; }
        public bool IsRead { get; set; }
        public bool Editable { get; set; }
    }


    public class PackageCodesAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Load only appends to this list, so every earlier task stays included in later rebuilds.
        /// </summary>
        private List<RealmTask> tasks = new List<RealmTask>();
        IList<PackageCodeItem> items = new List<PackageCodeItem>();
        private RealmVisit visit;

        public override int ItemCount { get => items.Count; }

        /// <summary>
        /// Barcodes that have already been read
        /// </summary>
        private IEnumerable<RealmPackage> ReadPackages => tasks.SelectMany(t => t.ReadPackages);

        /// <summary>
        /// Loads data on which barcodes are required and which have already been read
        /// </summary>
        public void Load(RealmTask task)
        {
            try
            {
                tasks.Add(task);
                RefreshItems();
                NotifyDataSetChanged();
            }
            catch (System.Exception e)
            {
                Utils.AutoLog(e);
            }
        }

        /// <summary>
        /// Loads data on which barcodes are required and which have already been read
        /// </summary>
        internal void Load(RealmVisit visit)
        {
            try
            {
                this.visit = visit;
                tasks.AddRange(visit.Tasks);
                RefreshItems();
                NotifyDataSetChanged();
            }
            catch (System.Exception e)
            {
                Utils.AutoLog(e);
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = items[position];
            PackageCodeViewHolder viewHolder = (PackageCodeViewHolder)holder;
            viewHolder.Bind(item);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.ListItemPackageCode, parent, false);
            return new PackageCodeViewHolder(itemView, OnDelete, OnPkgTypeChange);
        }

        void OnPkgTypeChange(int position, RealmPackageType newType)
        {
            try
            {
                var item = items[position];
                // The package is found by barcode across all tasks' read packages. Only its type
                // changes, and the rows are not rebuilt here.
                var package = ReadPackages.FirstOrDefault(p => p.IdentificationCode == item.Barcode);
                package.PackageTypeIdent = newType.Ident;
            }
            catch (System.Exception e)
            {
                Utils.AutoLog(e);
            }
        }

        void OnDelete(int position)
        {
            try
            {
                var deletedItem = items[position];
                var package = ReadPackages.FirstOrDefault(pkg => pkg.IdentificationCode == deletedItem.Barcode);
                if (package != null)
                {
                    // The package is removed from the row's own task. A code that was also planned
                    // comes back as an unread row after the rebuild, while an unplanned code
                    // disappears.
                    deletedItem.Task?.ReadPackages?.Remove(package);
                    RefreshItems();
                }
            }
            catch (System.Exception e)
            {
                Utils.AutoLog(e);
            }
        }
         
        public void ReadCode(string code, string defaultPackageType)
        {

            // A code already read on any tracked task is ignored, so scanning twice never adds a
            // duplicate.
            if (ReadPackages.Any(p => p.IdentificationCode == code))
            {
                return;
            }

            // The planned row with this barcode supplies the task and the package type; a code no
            // row plans goes to the first task, and the type falls back to defaultPackageType.
            var deletedItem = items.FirstOrDefault(c => c.Barcode == code);
            (deletedItem?.Task ?? tasks.First()).ReadPackages.Add(new RealmPackage
            {
                IdentificationCode = code,
                PackageTypeIdent = deletedItem?.PackageTypeIdent ?? defaultPackageType
            });

            // Reading one planned code of a COMBINED task marks every planned code of all COMBINED
            // tasks as read. For example, if A, B and C are planned and A is scanned, B and C are
            // added too. Unplanned codes never trigger this.
            if (deletedItem != null && deletedItem.Task.MandatoryPackageRead == "COMBINED")
            {
                var combinedTaskList = tasks.Where(t => t.MandatoryPackageRead == "COMBINED");
                foreach (var task in combinedTaskList)
                {
                    // The set of codes already read keeps the loop from adding a package that is
                    // already present.
                    var readCodes = task.ReadPackages.Select(p => p.IdentificationCode).ToHashSet();

                    var notReadItems = items.Where(i => i.Task == task && !readCodes.Contains(i.Barcode));

                    foreach (var item in notReadItems)
                    {
                        task.ReadPackages.Add(new RealmPackage
                        {
                            IdentificationCode = item.Barcode,
                            PackageTypeIdent = item.PackageTypeIdent
                        });
                    }
                }
            }

            RefreshItems();
        }

        private void RefreshItems()
        {
            // Rows are rebuilt from scratch, so PackageCodeItem objects held elsewhere go stale
            // after each rebuild.
            items.Clear();
            foreach (var task in tasks)
            {
                var plannedPackages = task.GetPlannedPackages();
                foreach (var plannedCode in plannedPackages)
                {
                    items.Add(new PackageCodeItem(plannedCode) { Task = task, PackageTypeName = DataSource.GetPackageType(plannedCode.PackageTypeIdent)?.Name });
                }

                foreach (var readCode in task.ReadPackages)
                {
                    // The search covers rows from earlier tasks too, so a code planned by one task
                    // and read on another marks the earlier task's row.
                    var item = items.FirstOrDefault(i => i.Barcode == readCode.IdentificationCode);
                    if (item != null)
                    {
                        item.IsRead = true;
                    }
                    else
                    {  // non-mandatory code, add to plan for display
                        // Read codes that are not in any plan are appended as read rows. Whether
                        // they are editable follows the task's visit.
                        items.Add(new PackageCodeItem(readCode) { Task = task, PackageTypeName = DataSource.GetPackageType(readCode.PackageTypeIdent)?.Name, IsRead = true, Editable = task.Visit.IsEditable });
                    }
                }
            }
            NotifyDataSetChanged();
        }

    }
}

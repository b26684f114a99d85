using Android.App;

namespace VallaNix
{
    /// <summary>
    /// Debug helper behind a long press: lets a developer run a diagnostic of the route data in the
    /// local database. The results go to the log.
    /// </summary>
    class StubDataManager
    {
        private readonly IDatabaseManager db;

        private StubDataManager(IDatabaseManager db)
        {
            this.db = db;
        }

        public static StubDataManager GetRouteStubDataManager(IDatabaseManager db)
        {
            return new StubDataManager(db);
        }

        /// <summary>
        /// Asks which diagnostic to run: the full one, or the list of records not yet sent.
        /// </summary>
        public void SelectStubDataAction(Activity activity)
        {
            var builder = new AlertDialog.Builder(activity);
            builder.SetTitle("Debug");
            builder.SetMessage("Run a diagnostic of the local database? The results are written to the log.");
            builder.SetPositiveButton("Diagnose", (sender, e) => db.DebugDiagnose());
            builder.SetNegativeButton("Unsent records", (sender, e) => db.DebugShowUnsaveds());
            builder.Show();
        }
    }
}

/*
 * Builds the dependency container that maps view holder, fragment, adapter and validator
 * interfaces to concrete types, and sets the static layout, drawable and string resource IDs that
 * other code reads. Configure creates a fresh builder, applies the default setup and builds it.
 * The other setup methods are alternative variants that write to the same static builder and
 * fields. Several of them run the default setup first and then overwrite single resource IDs.
 */
using Autofac;
using Autofac.Builder;
using NLog;
using VallaNix.CommonManagers;
using VallaNix.UI.Fragments;

namespace VallaNix.Configuration
{
    class ContainerConfig
    {
        /// <summary>
        /// Every setup method registers into whichever builder Configure last created, so a setup
        /// must run between the builder's creation and Build.
        /// </summary>
        private static ContainerBuilder mBuilder;

        public static IContainer Configure()
        {
            mBuilder = new ContainerBuilder();
            SetupDefaultConfig();
            return mBuilder.Build(ContainerBuildOptions.None);
        }

        private static void SetupDefaultConfig()
        {
            // The layout IDs are reset to their defaults here even if another setup changed them
            // earlier.
            VisitItemId = Resource.Layout.route_list_visit_item;
            GigEventViewId = Resource.Layout.gig_event_item;

            mBuilder.RegisterType<RouteListVisitViewHolder>().As<IRouteListVisitViewHolder>();
            mBuilder.RegisterType<TaskViewHolder>().As<ITaskViewHolder>();
            mBuilder.RegisterType<VisitFragment>().As<IVisitFragment>();
            mBuilder.RegisterType<ActiveRoutesFragment>().As<IActiveRoutesFragment>();
            mBuilder.RegisterType<NewRoutesFragment>().As<INewRoutesFragment>();
            mBuilder.RegisterType<OldRoutesFragment>().As<IOldRoutesFragment>();
            mBuilder.RegisterType<RouteListAdapterRD>().As<IRouteListAdapter>();
            mBuilder.RegisterType<RouteListVisitsAdapterC>().As<IRouteListVisitsAdapter>();
            mBuilder.RegisterType<TaskValidator>().As<ITaskValidator>();
        }

        /// <summary>
        /// The same as the default setup except that TaskValidatorValbefen resolves ITaskValidator.
        /// </summary>
        private static void SetupValbefenConfig()
        {
            VisitItemId = Resource.Layout.route_list_visit_item;
            GigEventViewId = Resource.Layout.gig_event_item;

            mBuilder.RegisterType<RouteListVisitViewHolder>().As<IRouteListVisitViewHolder>();
            mBuilder.RegisterType<TaskViewHolder>().As<ITaskViewHolder>();
            mBuilder.RegisterType<VisitFragment>().As<IVisitFragment>();
            mBuilder.RegisterType<ActiveRoutesFragment>().As<IActiveRoutesFragment>();
            mBuilder.RegisterType<NewRoutesFragment>().As<INewRoutesFragment>();
            mBuilder.RegisterType<OldRoutesFragment>().As<IOldRoutesFragment>();
            mBuilder.RegisterType<RouteListAdapterRD>().As<IRouteListAdapter>();
            mBuilder.RegisterType<RouteListVisitsAdapterC>().As<IRouteListVisitsAdapter>();
            mBuilder.RegisterType<TaskValidatorValbefen>().As<ITaskValidator>();
        }

        private static void SetupGaltefenConfig()
        {
            SetupDefaultConfig();
            // After the full default registration, only the title string ID is overridden, with a
            // fixed resource number.
            VehicleIdentTitle = 2131493255;
        }

        private static void SetupOAKConfig()
        {
            SetupDefaultConfig();
            // Both notification fields get the same drawable, so the blue and white icons are
            // identical in this setup.
            NotificationResourceIdBlue = 2130837698;
            NotificationResourceIdWhite = 2130837698;
        }

        private static void SetupEvleZaConfig()
        {
            SetupDefaultConfig();
            // As in the OAK setup, both icon fields share one drawable.
            NotificationResourceIdBlue = 2130837707;
            NotificationResourceIdWhite = 2130837707;
        }

        private static void SetupNorretecConfig()
        {
            // Swaps in the Norretec layouts and view types; unlike the default setup, no
            // ITaskValidator is registered.
            VisitItemId = Resource.Layout.route_list_visit_item_norretec;
            GigEventViewId = Resource.Layout.gig_event_item_norretec;

            mBuilder.RegisterType<RouteListVisitViewHolderNorretec>().As<IRouteListVisitViewHolder>();
            mBuilder.RegisterType<TaskViewHolderNorretec>().As<ITaskViewHolder>();
            mBuilder.RegisterType<VisitFragmentNorretec>().As<IVisitFragment>();
            mBuilder.RegisterType<ActiveRoutesFragmentNorretec>().As<IActiveRoutesFragment>();
            mBuilder.RegisterType<NewRoutesFragmentNorretec>().As<INewRoutesFragment>();
            mBuilder.RegisterType<OldRoutesFragmentNorretec>().As<IOldRoutesFragment>();
            mBuilder.RegisterType<RouteListAdapterRD>().As<IRouteListAdapter>();
            mBuilder.RegisterType<RouteListVisitsAdapterC>().As<IRouteListVisitsAdapter>();
        }

        /// <summary>
        /// Matches the Norretec setup except for RouteListAdapterRD, and it also leaves
        /// ITaskValidator unregistered.
        /// </summary>
        private static void SetupNorretecZCRealmConfig()
        {
            VisitItemId = Resource.Layout.route_list_visit_item_norretec;
            GigEventViewId = Resource.Layout.gig_event_item_norretec;

            // The code registers the same eight mappings as the Norretec setup, including
            // RouteListAdapterRD, only in a different order.
            mBuilder.RegisterType<TaskViewHolderNorretec>().As<ITaskViewHolder>();
            mBuilder.RegisterType<VisitFragmentNorretec>().As<IVisitFragment>();
            mBuilder.RegisterType<ActiveRoutesFragmentNorretec>().As<IActiveRoutesFragment>();
            mBuilder.RegisterType<NewRoutesFragmentNorretec>().As<INewRoutesFragment>();
            mBuilder.RegisterType<OldRoutesFragmentNorretec>().As<IOldRoutesFragment>();
            mBuilder.RegisterType<RouteListAdapterRD>().As<IRouteListAdapter>();
            mBuilder.RegisterType<RouteListVisitsAdapterC>().As<IRouteListVisitsAdapter>();
            mBuilder.RegisterType<RouteListVisitViewHolderNorretec>().As<IRouteListVisitViewHolder>();
        }

        /// <summary>
        /// These initial values match the default setup, so they hold even before Configure runs.
        /// </summary>
        public static int VisitItemId = Resource.Layout.route_list_visit_item;
        public static int GigEventViewId = Resource.Layout.gig_event_item;
        /// <summary>
        /// Only the OAK and EvleZa setups change these two.
        /// </summary>
        public static int NotificationResourceIdBlue = Resource.Drawable.notification_icon_blue;
        public static int NotificationResourceIdWhite = Resource.Drawable.notification_icon_white;
        public static int VehicleIdentTitle = Resource.String.vehicle_ident_title;
    }
}

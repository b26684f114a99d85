using Autofac;
using Autofac.Builder;
using NLog;
using VallaNix.CommonManagers;
using VallaNix.UI.Fragments;

namespace VallaNix.Configuration
{
    /// <summary>
    /// Builds the Autofac container and holds static resource ids that the chosen setup overwrites,
    /// so screens read them only after Configure has run.
    /// </summary>
    class ContainerConfig
    {
        private static ContainerBuilder mBuilder;

        public static IContainer Configure()
        {
            // A new builder on each call, so an earlier call's registrations never carry over.
            mBuilder = new ContainerBuilder();
            // Only the default setup is called here; the customer-specific setups take effect only
            // when called in its place.
            SetupDefaultConfig();
            return mBuilder.Build(ContainerBuildOptions.None);
        }

        private static void SetupDefaultConfig()
        {
            // These assignments overwrite the field initialisers below, so a setup that skips them
            // keeps the previous values.
            VisitItemId = 2130968718;
            GigEventViewId = 2130968635;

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
            VisitItemId = 2130968718;
            GigEventViewId = 2130968635;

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
            // Reuses every default registration and changes only the vehicle title resource.
            SetupDefaultConfig();
            VehicleIdentTitle = 2131493255;
        }

        private static void SetupOAKConfig()
        {
            SetupDefaultConfig();
            // Both notification ids get the same resource, so blue and white icons look alike for
            // this setup.
            NotificationResourceIdBlue = 2130837698;
            NotificationResourceIdWhite = 2130837698;
        }

        private static void SetupEvleZaConfig()
        {
            SetupDefaultConfig();
            NotificationResourceIdBlue = 2130837707;
            NotificationResourceIdWhite = 2130837707;
        }

        /// <summary>
        /// Registers no ITaskValidator, so resolving it under this setup fails at runtime.
        /// </summary>
        private static void SetupNorretecConfig()
        {
            VisitItemId = 2130968719;
            GigEventViewId = 2130968637;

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
            VisitItemId = 2130968719;
            GigEventViewId = 2130968637;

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
        /// Defaults that apply when no setup has assigned a value; they match the default setup's
        /// ids.
        /// </summary>
        public static int VisitItemId = 2130968718;
        public static int GigEventViewId = 2130968635;
        public static int NotificationResourceIdBlue = 2130837611;
        public static int NotificationResourceIdWhite = 2130837718;
        public static int VehicleIdentTitle = 2131493096;
    }
}

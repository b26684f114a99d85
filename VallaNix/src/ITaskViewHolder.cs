/*
 * Binds one RealmTask row with its adapter; the four Action<int> handlers serve the calculate,
 * info, reclamation and additional-info actions.
 */
using System;
using Android.Support.V7.Widget;
using Android.Views;

namespace VallaNix {
    interface ITaskViewHolder
    {
        void Bind(RecyclerView.Adapter adapter, RealmTask task, Action<int> calculateHandler,
            Action<int> infoHandler, Action<int> reclamationHandler, Action<int> additionalInfoHandler);
    }
}

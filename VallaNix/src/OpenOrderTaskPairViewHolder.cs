/*
 * Draws one pickup/delivery pair of an order as a list row: loading and unloading times, amount
 * and unit, kilometres, customer reference, weighing number, additional info lines and a
 * hazardous-material button. Bind stores the pair and sets each view's text and visibility from
 * it, hiding fields that have no value. Because holders are recycled, each field is either
 * rewritten or hidden on every Bind, so no text from an earlier pair shows through. The image,
 * edit and hazardous-material buttons read the stored pair when clicked, so Bind must have run
 * first.
 */
using System;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using System.Linq;
using Android.Support.V4.App;

namespace VallaNix
{
    public class OpenOrderTaskPairViewHolder : RecyclerView.ViewHolder
    {
        /// <summary>
        /// The pair last passed to Bind; the click handlers act on it.
        /// </summary>
        TaskPairGroup taskPair;

        TextView loadingTimeTitle;
        TextView loadingTime;

        TextView unloadingTimeTitle;
        TextView unloadingTime;

        TextView amount;
        TextView unit;

        TextView kilometers;
        TextView kilometersUnit;

        TextView litteraTitle;
        TextView littera;

        TextView weighingNumberTitle;
        TextView weighingNumber;

        TextView details;

        ImageButton editButton;
        ImageButton imagesButton;

        Button hazardousMaterialButton;

        public OpenOrderTaskPairViewHolder(View itemView)
            : base(itemView)
        {
            loadingTimeTitle = itemView.FindViewById<TextView>(Resource.Id.LoadingTimeTitle);
            loadingTime = itemView.FindViewById<TextView>(Resource.Id.LoadingTime);

            unloadingTimeTitle = itemView.FindViewById<TextView>(Resource.Id.UnloadingTimeTitle);
            unloadingTime = itemView.FindViewById<TextView>(Resource.Id.UnloadingTime);

            amount = itemView.FindViewById<TextView>(Resource.Id.TaskAmount);
            unit = itemView.FindViewById<TextView>(Resource.Id.TaskUnit);
            kilometers = itemView.FindViewById<TextView>(Resource.Id.TaskKilometers);
            kilometersUnit = itemView.FindViewById<TextView>(Resource.Id.TaskKilometersUnit);

            litteraTitle = itemView.FindViewById<TextView>(Resource.Id.LitteraTitle);
            littera = itemView.FindViewById<TextView>(Resource.Id.Litteratext);

            weighingNumberTitle = itemView.FindViewById<TextView>(Resource.Id.WeightNumberTitle);
            weighingNumber = itemView.FindViewById<TextView>(Resource.Id.WeightNumbertext);

            details = itemView.FindViewById<TextView>(Resource.Id.TaskInfoText);

            editButton  = itemView.FindViewById<ImageButton>(Resource.Id.openFormButton);
            imagesButton= itemView.FindViewById<ImageButton>(Resource.Id.openImagesButton);
            hazardousMaterialButton = itemView.FindViewById<Button>(Resource.Id.openHazardousMaterial);

            // Handlers are wired once per holder; they read taskPair at click time, so they follow
            // whatever pair is bound later.
            editButton.Click += EditButton_Click;
            imagesButton.Click += ImagesButton_Click;
            hazardousMaterialButton.Click += HazardousMaterialButton_Click;

        }

        private void HazardousMaterialButton_Click(object sender, EventArgs e)
        {
            HazardousMaterialFragment.Show(taskPair.OrderRow.HazardousMaterial);
        }

        private void EditButton_Click(object sender, EventArgs e)
        {
            OpenOrderUnloadFragment.Show(taskPair.DestinationVisit.Route, taskPair.DestinationVisit);
        }

        private void ImagesButton_Click(object sender, EventArgs e)
        {
            // The images screen is opened for the delivery task, so attachments are shown and
            // saved on the delivery side of the pair.
            var fragment = new OpenOrderImagesFragment(taskPair.DeliveryTask);
            R2MSApp.MainActivity.ShowFragment(fragment, true);
        }

        public void Bind(TaskPairGroup taskPair, bool hilightRow)
        {
            this.taskPair = taskPair;

            // Loading / Lastaus

            if (taskPair.PickupTask?.HasActiveLoadingRequest() == true)
            {
                // Comparing with true treats a missing pickup task as having no request. With a
                // request, the departure visit's real arrival is shown, e.g. "5.3. 8:05".
                loadingTimeTitle.Text = "Lastauspyyntö:";
                loadingTime.Text = $"{taskPair.DepartureVisit.RealArrival:d.M. H:mm}";
            }
            else
            {
                loadingTimeTitle.Text = "Lastaus:";
                loadingTime.Text = string.Empty;
            }

            // The loading range is shown only when both times parse; otherwise loadingTime keeps
            // the text set above, which is empty without an active loading request.
            if (DateTime.TryParse(taskPair.DepartureVisit?.ArrivedDT, out var loadingStartTime)
                && DateTime.TryParse(taskPair.DepartureVisit?.DepartedDT, out var loadingEndTime))
            {
                // The d.M. H:mm format has no leading zeros, giving e.g. "5.3. 8:05  -  5.3.
                // 9:40". It replaces the loading-request text when both times are available.
                loadingTime.Text = $"{loadingStartTime:d.M. H:mm}  -  {loadingEndTime:d.M. H:mm}";
            }

            // Unloading / Purku
            if (taskPair.DestinationVisit != null && taskPair.OrderRow?.Cargo?.Loadable != false
                && DateTime.TryParse(taskPair.DestinationVisit.DepartedDT, out var unloadingEndTime)
                && DateTime.TryParse(taskPair.DestinationVisit.ArrivedDT, out var unloadingStartTime))
            {
                // The unloading row needs a destination visit, cargo not marked non-loadable (a
                // null cargo or flag counts as loadable), and both times parsing. DepartedDT is
                // parsed first but shown as the end of the range.
                unloadingTimeTitle.Visibility = ViewStates.Visible;
                unloadingTime.Visibility = ViewStates.Visible;
                unloadingTime.Text = $"{unloadingStartTime:d.M. H:mm}  -  {unloadingEndTime:d.M. H:mm}";
            }
            else
            {
                unloadingTimeTitle.Visibility = ViewStates.Gone;
                unloadingTime.Visibility = ViewStates.Gone;
            }

            // With an active loading request, the planned pickup amount is shown. Otherwise the
            // delivery's real amount is used, falling back to the pickup's. When every source is
            // null, the text ends up empty.
            amount.Text = (taskPair.PickupTask?.HasActiveLoadingRequest() == true) ? taskPair.PickupTask.AmountsOrdered?.PlannedAmount.ToString()
                : (taskPair.DeliveryTask?.AmountsOrdered?.RealAmount ?? taskPair.PickupTask?.AmountsOrdered?.RealAmount).ToString();
            unit.Text = taskPair.PickupTask?.AmountsOrdered?.Unit?.Name;

            // Kilometres come only from the delivery task; without one, or without a Km value,
            // both the number and its unit are hidden.
            if (taskPair.DeliveryTask?.Km != null)
            {
                kilometers.Text = taskPair.DeliveryTask.Km.ToString();
                kilometers.Visibility = ViewStates.Visible;
                kilometersUnit.Visibility = ViewStates.Visible;
            }
            else
            {
                kilometers.Visibility = ViewStates.Gone;
                kilometersUnit.Visibility = ViewStates.Gone;
            }


            // Reference and weighing number share one rule: blank values hide both the title and
            // the value.
            SetTextAndVisibility(litteraTitle, littera, taskPair.PickupTask?.CustomerReference);
            SetTextAndVisibility(weighingNumberTitle, weighingNumber, taskPair.PickupTask?.WeighingIdentifier);

            // Each info line gets a prefix by target. Only TargetOffice == true counts as office,
            // so null is treated as a normal note. Two infos yield e.g. "Toimistolle:
            // X\nLisätieto: Y".
            var info = taskPair.DeliveryTask?.TaskAdditionalInfos?.Select(ai => (ai.TargetOffice == true) ? "Toimistolle: " + ai.InfoText : "Lisätieto: " + ai.InfoText);
            // Without a delivery task the string is null; with no infos it is empty. Either way
            // the details view is hidden.
            var infoString = taskPair.DeliveryTask == null ? null : string.Join('\n', info ?? Enumerable.Empty<string>());
            if (string.IsNullOrEmpty(infoString))
            {
                details.Visibility = ViewStates.Gone;
            }
            else
            {
                details.Visibility = ViewStates.Visible;
                details.Text = infoString;
            }

            if (hilightRow)
            {
                // Both branches set a background, so a recycled row never keeps the highlight of
                // its previous position.
                ItemView.SetBackgroundResource(Resource.Color.highlightColor);
            }
            else
            {
                ItemView.SetBackgroundResource(Android.Resource.Color.Transparent);
            }

            editButton.Visibility = ViewStates.Gone;
            imagesButton.Visibility = ViewStates.Visible;

            // The hazardous-material button appears only when the order row carries hazardous
            // material, which is what its click handler opens.
            hazardousMaterialButton.Visibility = (taskPair.OrderRow.HazardousMaterial != null) ? ViewStates.Visible : ViewStates.Gone;
        }



        /// <summary>
        /// Whitespace-only text counts as empty. When hidden, the value view keeps its old text,
        /// but it is not visible.
        /// </summary>
        private void SetTextAndVisibility(TextView titleView, TextView textView, string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                titleView.Visibility = ViewStates.Gone;
                textView.Visibility = ViewStates.Gone;
            }
            else
            {
                textView.Text = text;
                titleView.Visibility = ViewStates.Visible;
                textView.Visibility = ViewStates.Visible;
            }
        }
    }
}

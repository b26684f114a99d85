/*
 * Builds and shows read-only detail dialogs for a task, a visit, a route, or a pickup and delivery
 * pair group. Each public Show overload creates an AlertDialog whose content comes from the
 * matching private CreateDetailsView overload. That overload stacks header and item TextViews into
 * one vertical LinearLayout, adding RecyclerViews of attachments where any exist, and wraps the
 * layout in a ScrollView so long content can scroll. CreateHeader and CreateItem differ only in
 * text size, colour and margins. No state is kept between calls: each dialog is built again from
 * the Realm objects passed in.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using Realms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VallaNix
{
	static class DetailsDialog
	{

        /// <summary>
        /// Builds and shows the dialog at once, so it must be called on the UI thread with a
        /// context that can host a dialog.
        /// </summary>
        public static void Show(Android.Content.Context context, RealmTask task)
        {
            // Create a builder for the alert dialog that will be shown. 
            var builder = new AlertDialog.Builder(context);

            View detailsView = CreateDetailsView(context, task);
            builder.SetView(detailsView);
            builder.SetTitle(Resource.String.Details);
            var alert = builder.Create();
            alert.Show();
        }

        /// <summary>
        /// Works like the task overload, but lists the tasks of the whole visit in one scrolling
        /// view.
        /// </summary>
        public static void Show(Android.Content.Context context, RealmVisit visit)
        {
            // Create a builder for the alert dialog that will be shown. 
            var builder = new AlertDialog.Builder(context);

            View detailsView = CreateDetailsView(context, visit);
            builder.SetView(detailsView);
            builder.SetTitle(Resource.String.Details);
            var alert = builder.Create();
            alert.Show();
        }

        /// <summary>
        /// Builds the single-task view in this order: the "order" header, the order's info texts,
        /// the order's attachments, the order row's info texts, then the row's attachments.
        /// </summary>
        private static View CreateDetailsView(Android.Content.Context context, RealmTask task)
        {
            LinearLayout ll = new LinearLayout(context)
            {
                Orientation = Orientation.Vertical
            };
            // SetPadding takes pixels, not dp: 48 px left, right and bottom, and none on top so
            // the content starts right under the dialog title.
            ll.SetPadding(48, 0, 48, 48);


            // --- ORDER ---
            string orderText = context.GetString(Resource.String.order);
            ll.AddView(CreateHeader(context, orderText));

            List<RealmAttachment> attachments = new List<RealmAttachment>();
            string orderAdditionalInfosText = "";
            // The ?. skips the whole block when the row has no order, leaving the text and
            // attachment list empty. Each info adds its text plus a newline, so infos "A" and "B"
            // give "A\nB\n". Attachments without a Uri are dropped.
            task.OrderRow.Order?.AdditionalInfos.ToList().ForEach(ai =>
            {
                orderAdditionalInfosText += ai.InfoText + "\n";

                if (ai.Attachments.Any(a => a.Uri != null))
                    attachments.AddRange(ai.Attachments.Where(a => a.Uri != null));
            });

            ll.AddView(CreateHeader(context, orderAdditionalInfosText));

            // No RecyclerView is added when no attachment had a Uri, so an empty list takes no
            // space.
            if (attachments.Any())
                ll.AddView(CreateAttachmentsView(context, attachments));


            // --- ORDERROW ---
            List<RealmAttachment> rowAttachments = new List<RealmAttachment>();
            string orderRowAdditionalInfosText = "";
            // Unlike the order, OrderRow and its AdditionalInfos are read without null checks, so
            // the task must have an order row.
            task.OrderRow.AdditionalInfos.ToList().ForEach(ai =>
            {
                orderRowAdditionalInfosText += ai.InfoText + "\n";

                if (ai.Attachments.Any(a => a.Uri != null))
                    rowAttachments.AddRange(ai.Attachments.Where(a => a.Uri != null));
            });

            ll.AddView(CreateItem(context, orderRowAdditionalInfosText));

            if (rowAttachments.Any())
                ll.AddView(CreateAttachmentsView(context, rowAttachments));

            // A ScrollView accepts a single direct child, which is why every view is first
            // collected in one LinearLayout.
            var sv = new ScrollView(context);
            sv.AddView(ll);

            return sv;
        }

        private static View CreateDetailsView(Android.Content.Context context, RealmVisit visit)
        {
            LinearLayout ll = new LinearLayout(context)
            {
                Orientation = Orientation.Vertical
            };
            ll.SetPadding(48, 0, 48, 48);


            // Each task repeats the same five-part block as the single-task view. An empty Tasks
            // list yields an empty scroll view.
            foreach (var task in visit.Tasks)
            {
                // A fresh list for each task keeps one task's attachments from showing under the
                // next task.
                List<RealmAttachment> attachments = new List<RealmAttachment>();

                // --- ORDER ---
                string orderText = context.GetString(Resource.String.order);
                ll.AddView(CreateHeader(context, orderText));

                var order = task.OrderRow.Order;
                string orderAdditionalInfosText = "";
                // This explicit check has the same effect as the ?. in the task overload: with no
                // order, the text stays empty.
                if (order != null)
                {
                    order.AdditionalInfos.ToList().ForEach(ai =>
                    {
                        orderAdditionalInfosText += ai.InfoText + "\n";

                        if (ai.Attachments.Any(a => a.Uri != null))
                            attachments.AddRange(ai.Attachments.Where(a => a.Uri != null));
                    });
                }


                ll.AddView(CreateHeader(context, orderAdditionalInfosText));

                if (attachments.Any())
                    ll.AddView(CreateAttachmentsView(context, attachments));

                // --- ORDERROW ---
                List<RealmAttachment> rowAttachments = new List<RealmAttachment>();
                string orderRowAdditionalInfosText = "";
                task.OrderRow.AdditionalInfos.ToList().ForEach(ai =>
                {
                    orderRowAdditionalInfosText += ai.InfoText + "\n";

                    if (ai.Attachments.Any(a => a.Uri != null))
                        rowAttachments.AddRange(ai.Attachments.Where(a => a.Uri != null));
                });

                // The extra newline leaves a blank line between this task's row text and the next
                // task's block.
                orderRowAdditionalInfosText += "\n";
                ll.AddView(CreateItem(context, orderRowAdditionalInfosText));

                if (rowAttachments.Any())
                    ll.AddView(CreateAttachmentsView(context, rowAttachments));
            }

            var sv = new ScrollView(context);
            sv.AddView(ll);

            return sv;
        }

        public static void Show(Android.Content.Context context, RealmRoute route)
        {

            // Create a builder for the alert dialog that will be shown. 
            var builder = new AlertDialog.Builder(context);

            View detailsView = CreateDetailsView(context, route);
            builder.SetView(detailsView);
            builder.SetTitle(Resource.String.Details);
            var alert = builder.Create();
            alert.Show();

        }

        /// <summary>
        /// Shows one pickup and delivery group: a summary line plus one entry per individual
        /// delivery, with unit and cargo names looked up in the route.
        /// </summary>
        public static void Show(Context context, TaskPairGroup pairGroup, RealmRoute route)
        {
            // Create a builder for the alert dialog that will be shown. 
            var builder = new AlertDialog.Builder(context);

            View detailsView = CreateDetailsView(context, pairGroup, route);
            builder.SetView(detailsView);
            builder.SetTitle(Resource.String.Details);
            
            builder.SetTitle("");
            var alert = builder.Create();
            alert.Show();
        }

        /// <summary>
        /// Builds a "cargo -&gt; destination" header and then one item per sub task pair, holding
        /// its departure time, amount, unit, distance, customer reference and delivery info lines.
        /// </summary>
        private static View CreateDetailsView(Android.Content.Context context, TaskPairGroup pairGroup, RealmRoute route)
        {
            LinearLayout ll = new LinearLayout(context)
            {
                Orientation = Orientation.Vertical
            };
            ll.SetPadding(48, 0, 48, 48);


            // FirstOrDefault gives null when no cargo or unit matches. The unit is read with ?.
            // below, and so is cargo.Name in the summary.
            var cargo = route.Cargos.FirstOrDefault(c => c.Id == pairGroup.OrderRow.CargoId);
            // One unit, found through the group's own pickup task, labels the amounts of every sub
            // pair.
            var unit = route.Units.FirstOrDefault(u => u.Id == pairGroup.PickupTask.AmountsOrdered?.UnitId);

            //for summary view
            string pickuPointName = pairGroup.DestinationVisit.PlaceName;
            // With cargo "Sand" and place "Quarry" the header reads "Sand -> Quarry". A missing
            // cargo leaves the left side empty, giving " -> Quarry".
            string summaryText = string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0} -> {1}", cargo?.Name, pickuPointName);
            ll.AddView(CreateHeader(context, summaryText));

            int deliveriesDone = 0;
            foreach (var taskPair in pairGroup.SubTaskPairInfos)
            {
                // The TryParse result is ignored. A null or unparsable DepartedDT leaves depDate
                // at DateTime.MinValue, which shows as 1.1. at midnight.
                DateTime.TryParse(taskPair.DepartureVisit.DepartedDT, out DateTime depDate);
                var depDateStr = string.Format("{0:d.M. H:mm}", depDate);

                //yksittäiset toimitukset.
                string detailsText = string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0} {1} {2}",
                   depDateStr,
                   taskPair.PickupTask.AmountsOrdered?.RealAmount ?? taskPair.DeliveryTask.AmountsOrdered?.RealAmount,
                    unit?.Name
                   );


                // The distance is added only when Km has a value, after two spaces, so 25 gives "
                // 25km".
                if (taskPair.DeliveryTask?.Km != null)
                {
                    detailsText += $"  {taskPair.DeliveryTask.Km}km";
                }

                if (!string.IsNullOrEmpty(taskPair.PickupTask.CustomerReference))
                {
                    detailsText += "  Littera: " + taskPair.PickupTask.CustomerReference;
                }

                // Each delivery info text goes on its own line under the main line of the item.
                foreach (var info in taskPair.DeliveryTask.TaskAdditionalInfos)
                {
                    detailsText += "\n" + info.InfoText;
                }
                
                ll.AddView(CreateItem(context, detailsText));
                deliveriesDone++;
            }



            var sv = new ScrollView(context);
            sv.AddView(ll);

            return sv;
        }


        /// <summary>
        /// Lists the detail strings from Utils.GetOrderAndOrderRowDetails. It then shows a header
        /// and contact lines for each distinctly named visit that has a contact person, phone or
        /// driving instructions.
        /// </summary>
        private static View CreateDetailsView(Android.Content.Context context, RealmRoute route)
        {
            LinearLayout ll = new LinearLayout(context)
            {
                Orientation = Orientation.Vertical
            };
            ll.SetPadding(48, 0, 48, 48);



            var details = Utils.GetOrderAndOrderRowDetails(route);

            // A null result simply skips the order details; the visit section below is still
            // built.
            if (details != null)
            {
                foreach (var detail in details)
                {
                    ll.AddView(CreateItem(context, detail));
                }
            }
           

            // VisitNameComparer decides which visits count as equal. Distinct keeps the first
            // visit of each group, so repeated stops at one place appear once.
            foreach (var visit in route.Visits.Distinct(new VisitNameComparer()))
            {
                // Items are gathered before any view is added, so a visit with no contact data
                // gets no header at all.
                List<View> items = new List<View>();

                if (!string.IsNullOrEmpty(visit.ContactPerson))
                {
                    items.Add(CreateItem(context, ("Paikan yhteyshenkilö: " + visit.ContactPerson)));
                }
                if (!string.IsNullOrEmpty(visit.Telephone))
                {
                    items.Add(CreateItem(context, "Puhelin: " + visit.Telephone));
                }
                if (!string.IsNullOrEmpty(visit.DrivingInstructions))
                {
                    items.Add(CreateItem(context, "Ajo-ohje: " + visit.DrivingInstructions));
                }

                if (items.Any())
                {
                    ll.AddView(CreateHeader(context, visit.PlaceName));
                    foreach (var item in items)
                    {
                        ll.AddView(item);
                    }
                }
            }
                
            var sv = new ScrollView(context);
            sv.AddView(ll);

            return sv;
        }

        /// <summary>
        /// Each call makes its own adapter and vertical LinearLayoutManager. The list is full
        /// width, and its 32 px bottom margin separates it from the text that follows.
        /// </summary>
        private static RecyclerView CreateAttachmentsView(Android.Content.Context context, IList<RealmAttachment> attachments)
        {
            RecyclerView recyclerView = new RecyclerView(context);

            AttachmentsAdapter adapter = new AttachmentsAdapter();
            adapter.Load(attachments);

            recyclerView.SetAdapter(adapter);
            recyclerView.SetLayoutManager(new LinearLayoutManager(context));
            recyclerView.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent)
            {
                TopMargin = 0,
                BottomMargin = 32,
            };

            return recyclerView;
        }


        /// <summary>
        /// Headers use 18 sp text in the colour TextColorPrimary returns for the view's context,
        /// with 16 px above and 8 px below.
        /// </summary>
        private static TextView CreateHeader(Android.Content.Context context, string text)
        {
            var tv = new TextView(context)
            {
                Text = text,
                TextSize = 18,
            };

            tv.SetTextColor(tv.Context.TextColorPrimary());

            tv.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent)
            {
                TopMargin = 16,
                BottomMargin = 8,
            };

            return tv;
        }

        /// <summary>
        /// Items use 14 sp text in the default colour, with 6 px above and below. Multi-line
        /// strings keep their newlines.
        /// </summary>
        private static TextView CreateItem(Android.Content.Context context, string text)
        {
            var tv = new TextView(context)
            {
                Text = text,
                TextSize = 14,
            };
            tv.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent)
            {
                TopMargin = 6,
                BottomMargin = 6,
            };

            return tv;
        }
    }
}

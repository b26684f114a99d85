/*
 * Gives the new-file upload address and gathers the attachments of a route that still need
 * sending.
 */
using System;
using System.Collections.Generic;
using Android.Locations;
using System.Net.Http;
using System.Linq;

namespace VallaNix
{
    public class EndpointNewFile
    {

        public static bool UseTestData = false;
        public static string Uri
        {
            get
            {
                return Constants.RemoteAddress + Constants.DriverAPIUri + Constants.EndpointNewFile;
            }
        }


        public static IList<RealmAttachment> GetAllAttachmentsNotSentToBackend(RealmRoute route)
        {
            // An attachment passes when UserSaved is true, or when UserSaved is null and
            // PreStoredToBackend is false. UserSaved false excludes it in every case. A null route
            // throws on Visits.
            List<RealmAttachment> attachments = route.Visits
                                .SelectMany(v => v.GetAllAttachments()
                                    .Where(a => (a.PreStoredToBackend == false && a.UserSaved == null) || a.UserSaved == true
                                    )
                                )
                                .Distinct(new AttachmentIdComparer()) // Distinct: An Attachment may be added for multiple Stops.
                                .ToList();
            return attachments;
        }
    }
}

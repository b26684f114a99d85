/*
 * Wraps an inflated party-edit layout and exposes its seven text fields as one RealmParty object.
 * Reading Party builds a new RealmParty from the current texts. Assigning Party copies the
 * object's fields into the text views. Every constructor calls Init, so the field references exist
 * before Party is read or set.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Support.Constraints;
using Android.Support.V7.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using VallaNix.Utilities;
using Realms;

namespace VallaNix
{
    class PartyEditView : ConstraintLayout
    {
        TextView name;
        TextView streetAddress;
        TextView postCode;
        TextView postOffice;
        TextView phone;
        TextView email;
        TextView businessId;

        public RealmParty Party
        {
            get
            {
                // Each read creates a new object from the current texts, so later edits in the
                // views do not reach an object that was already returned.
                var party = new RealmParty
                {
                    Name = name.Text,
                    StreetAddress = streetAddress.Text,
                    PostCode = postCode.Text,
                    PostOffice = postOffice.Text,
                    Telephone = phone.Text,
                    Email = email.Text,
                    BusinessID = businessId.Text
                };
                // A form that IsEmpty judges empty yields null rather than an empty party, so
                // callers can treat an untouched form as "no party".
                return party.IsEmpty() ? null : party;
            }
            set
            {
                // Because of the null-conditional access, assigning null blanks every field.
                name.Text = value?.Name;
                streetAddress.Text = value?.StreetAddress;
                postCode.Text = value?.PostCode;
                postOffice.Text = value?.PostOffice;
                phone.Text = value?.Telephone;
                email.Text = value?.Email;
                businessId.Text = value?.BusinessID;
            }
        }

        /// <summary>
        /// This is the constructor used when a managed wrapper is created for an existing Java
        /// object; it calls Init as well.
        /// </summary>
        protected PartyEditView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Init();
        }

        public PartyEditView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public PartyEditView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public PartyEditView(Context context) : base(context)
        {
            Init();
        }

        /// <summary>
        /// Inflate with this as the root attaches the layout as children of this view, which is why
        /// the FindViewById calls below find the fields. Init is virtual and called from the
        /// constructors, so an override runs before the subclass constructor body.
        /// </summary>
        protected virtual void Init()
        {
            Inflate(Context, Resource.Layout.PartyEditLayout, this);
            name = FindViewById<TextView>(Resource.Id.name);
            streetAddress = FindViewById<TextView>(Resource.Id.StreetAddress);
            postCode = FindViewById<TextView>(Resource.Id.PostCode);
            postOffice = FindViewById<TextView>(Resource.Id.PostOffice);
            phone = FindViewById<TextView>(Resource.Id.Phone);
            email = FindViewById<TextView>(Resource.Id.Email);
            businessId = FindViewById<TextView>(Resource.Id.BusinessID);
        }
    }
}

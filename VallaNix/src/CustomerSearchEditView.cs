/*
 * Provides a customer picker whose list items are RealmCustomer and whose custom item is a
 * RealmProvisionalCustomer typed into a form. Init inflates the form into EditView and caches its
 * six text fields. GetCustomItem reads those fields into a new provisional customer, and
 * SetCustomItem writes one back into them. List rows come from CustomerAdapter, and the data comes
 * from DataSource.GetCustomersAsync.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;

namespace VallaNix
{
    class CustomerSearchEditView : SearchEditView<RealmCustomer, RealmProvisionalCustomer>
    {
        private TextView customerName;
        private TextView customerAddress;
        private TextView customerZipCode;
        private TextView customerPostOffice;
        private TextView customerEmail;
        private TextView customerPhone;

        protected override int EmptyRegisterErrorResource { get { return Resource.String.emptyCustomerRegister; } }

        public CustomerSearchEditView(Context context) : base(context)
        {
            
        }
        public CustomerSearchEditView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            
        }
        public CustomerSearchEditView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            
        }
        protected override IListAdapter GetAdapter(List<RealmCustomer> items)
        {
            return new CustomerAdapter(Context, items);
        }
        public override RealmProvisionalCustomer GetCustomItem()
        {
            // While the form is hidden, null is returned and the field texts are ignored; they are
            // not cleared.
            if(!EditViewVisible)
            {
                return null;
            }

            return new RealmProvisionalCustomer()
            {
                Name = this.customerName.Text,
                Address = this.customerAddress.Text,
                PostalCode = this.customerZipCode.Text,
                PostOffice = this.customerPostOffice.Text,
                Email = this.customerEmail.Text,
                Telephone = this.customerPhone.Text
            };
        }

        public override void SetCustomItem(RealmProvisionalCustomer provisionalCustomer)
        {
            // The fields are assigned only in Init, so Init must have run; a null argument throws
            // at the first property read.
            this.customerName.Text = provisionalCustomer.Name;
            this.customerAddress.Text = provisionalCustomer.Address;
            this.customerZipCode.Text = provisionalCustomer.PostalCode;
            this.customerPostOffice.Text = provisionalCustomer.PostOffice;
            this.customerEmail.Text = provisionalCustomer.Email;
            this.customerPhone.Text = provisionalCustomer.Telephone;
        }

        protected override void Init()
        {
            base.Init();            
            // EditView must be set before the lookups below, which search for the fields inside
            // it; it is inflated with no parent.
            this.EditView = View.Inflate(Context, Resource.Layout.custom_add_drv_customer, null);
            Hint = "Valitse asiakas";
            this.customerName = this.EditView.FindViewById<TextView>(Resource.Id.customerName);
            this.customerAddress = this.EditView.FindViewById<TextView>(Resource.Id.customerAddress);
            this.customerPostOffice = this.EditView.FindViewById<TextView>(Resource.Id.customerPostOffice);
            this.customerZipCode = this.EditView.FindViewById<TextView>(Resource.Id.customerZipCode);
            this.customerEmail = this.EditView.FindViewById<TextView>(Resource.Id.customerEmail);
            this.customerPhone = this.EditView.FindViewById<TextView>(Resource.Id.customerPhone);
        }

        protected override Task<List<RealmCustomer>> GetItemsAsync()
        {
            // Returns the full customer list with no filtering here.
            return DataSource.GetCustomersAsync();
        }
    }
}

/*
 * Edits one RealmPackageCount row: shows its name and count and, when editable, offers minus, plus
 * and delete buttons. The count text is the single path into the model. The buttons call SetCount,
 * which sets the text, and Count_TextChanged parses that text into packageCount.Count and
 * refreshes the buttons. Minus shows at 1 or more, delete at zero or empty, and plus below
 * MaxValue.
 */
using System;
using System.Linq;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace VallaNix
{
	internal class PackageCountViewHolder : RecyclerView.ViewHolder
	{
		public TextView Name { get; set; }
		public TextView Count { get; set; }
		public ImageButton MinusButton { get; set; }
		public ImageButton PlusButton { get; set; }
		public ImageButton DeleteButton { get; set; }

		RealmPackageCount packageCount;
		Action<int> deleteHandler;
		/// <summary>
		/// Bounds the plus button only; typed text is not limited by it.
		/// </summary>
		const int MaxValue = 9999;
		bool editable;
		
		public PackageCountViewHolder(View view) : base(view)
		{
			Name = view.FindViewById<TextView>(Resource.Id.packageNameTextView);
			Count = view.FindViewById<TextView>(Resource.Id.countEditText);
			MinusButton = view.FindViewById<ImageButton>(Resource.Id.minusImageButton);
			PlusButton = view.FindViewById<ImageButton>(Resource.Id.plusImageButton);

			DeleteButton = view.FindViewById<ImageButton>(Resource.Id.deleteImageButton2);

			MinusButton.Click += MinusButton_Click;
			PlusButton.Click += PlusButton_Click;
			DeleteButton.Click += DeleteButton_Click;

			Count.TextChanged += Count_TextChanged;
		}

		/// <summary>
		/// editable and packageCount are assigned before Count.Text, because setting the text fires
		/// Count_TextChanged, which writes into packageCount and calls SetButtonsEnabled using
		/// editable.
		/// </summary>
		public void Bind(RealmPackageCount packageCount, string name, bool editable, Action<int> deleteHandler)
		{
			this.editable = editable;

			this.packageCount = packageCount;

			Name.Text = name;
			Count.Text = packageCount.Count?.ToString();

			this.deleteHandler = deleteHandler;

			SetButtonsEnabled();
		}

		private void DeleteButton_Click(object sender, EventArgs e)
		{
			deleteHandler?.Invoke(LayoutPosition);
		}

		private void PlusButton_Click(object sender, EventArgs e)
		{
			// An empty count counts as 0, so plus gives 1; at 9999 nothing happens.
			if (packageCount.Count == null || packageCount.Count < MaxValue)
			{
				SetCount((packageCount.Count ?? 0) + 1);
			}
		}

		private void MinusButton_Click(object sender, EventArgs e)
		{
			// A null count fails the comparison, so minus does nothing on empty text.
			if (packageCount.Count > 0)
			{
				SetCount(packageCount.Count - 1);
			}
		}

		/// <summary>
		/// kentän arvon päivitys ja kursori pysyy paikallaan
		/// </summary>
		/// <param name="count"></param>
		private void SetCount(int? count)
		{
			int? selectionStart = null;
			int? selectionEnd = null;

			if (Count.IsFocused)
			{
				selectionStart = Count.SelectionStart;
				selectionEnd = Count.SelectionEnd;
			}

			// Setting the text fires Count_TextChanged, which updates the model and the buttons.
			Count.Text = count?.ToString();

			// Positions past the end of the new text are clamped, e.g. a cursor at 4 in "1000"
			// ends at 3 once minus turns it into "999".
			if (selectionStart != null && selectionEnd != null)
			{
				if (selectionStart > Count.Text.Length)
				{
					selectionStart = Count.Text.Length;
				}

				if (selectionEnd > Count.Text.Length)
				{
					selectionEnd = Count.Text.Length;
				}

				(Count as EditText)?.SetSelection(selectionStart.Value, selectionEnd.Value);
			}
		}

		private void SetButtonsEnabled()
		{
			if (!editable)
			{
				MinusButton.Visibility = ViewStates.Gone;
				PlusButton.Visibility = ViewStates.Gone;
				DeleteButton.Visibility = ViewStates.Gone;
				return;
			}

			PlusButton.Visibility = ViewStates.Visible;

			// Zero or empty swaps minus for delete, so a row is removed by taking its count to
			// zero first.
			if (packageCount.Count == null || packageCount.Count == 0)
			{
				MinusButton.Visibility = ViewStates.Gone;
				DeleteButton.Visibility = ViewStates.Visible;
			}
			else
			{
				MinusButton.Visibility = ViewStates.Visible;
				DeleteButton.Visibility = ViewStates.Gone;
			}

			if (packageCount.Count == null || packageCount.Count < MaxValue)
			{
				PlusButton.Visibility = ViewStates.Visible;
			}
			else
			{
				PlusButton.Visibility = ViewStates.Gone;
			}
		}

		/// <summary>
		/// On losing focus, applies the same parsing as Count_TextChanged.
		/// </summary>
		private void Count_FocusChange(object sender, View.FocusChangeEventArgs e)
		{
			try
			{
				if (!e.HasFocus) // focus lost?
				{
					if (string.IsNullOrWhiteSpace(Count.Text))
					{
						packageCount.Count = null;
					}
					else
					{
						packageCount.Count = int.Parse(Count.Text);
					}
				}
			}
			catch (FormatException)
			{
				ErrorDialog.Show(Resource.String.numbers_only, Resource.String.error);
			}
			catch (Exception ex)
			{
				Utils.Log(ex);
			}
		}

		private void Count_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				// Empty or whitespace text clears the count to null. Non-numeric text raises
				// FormatException, shows a dialog and leaves the model and buttons unchanged; a
				// number too large for int raises OverflowException, which is only logged.
				if (string.IsNullOrWhiteSpace(Count.Text))
				{
					packageCount.Count = null;
				}
				else
				{
					packageCount.Count = int.Parse(Count.Text);
				}
				SetButtonsEnabled();
			}
			catch (FormatException)
			{
				ErrorDialog.Show(Resource.String.numbers_only, Resource.String.error);
			}
			catch (Exception ex)
			{
				Utils.Log(ex);
			}
		}
	}
}

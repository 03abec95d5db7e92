/*
 * Holds a relation record on CLN_OBJECT that points to a second id, CLNID2, with a type id, three
 * dates and a description. Each setter writes the value and notifies through OnPropertyChanged
 * only when the value actually changes. No ordering between ACTUALFROM and ACTUALTILL is enforced
 * here.
 */
using System;

namespace TaltaRex.Models
{
public class CLN_RELATIONS : CLN_OBJECT
	{
		private int? clnid2Field;
		private int? typeidField;
		private DateTime? fixdateField;
		private DateTime? actualfromField;
		private DateTime? actualtillField;
		private string descriptionField;
		
		public int? CLNID2
		{
			get
			{
				return this.clnid2Field;
			}
			set
			{
				if ((this.clnid2Field.Equals(value) != true))
				{
					object oldVal = CLNID2;
					this.clnid2Field = value;
					object newVal = CLNID2;
					OnPropertyChanged(nameof(CLNID2), oldVal, newVal);
				}
			}
		}
		
		public int? TYPEID
		{
			get
			{
				return this.typeidField;
			}
			set
			{
				if ((this.typeidField.Equals(value) != true))
				{
					object oldVal = TYPEID;
					this.typeidField = value;
					object newVal = TYPEID;
					OnPropertyChanged(nameof(TYPEID), oldVal, newVal);
				}
			}
		}
		
		public DateTime? FIXDATE
		{
			get
			{
				return this.fixdateField;
			}
			set
			{
				if ((this.fixdateField.Equals(value) != true))
				{
					object oldVal = FIXDATE;
					this.fixdateField = value;
					object newVal = FIXDATE;
					OnPropertyChanged(nameof(FIXDATE), oldVal, newVal);
				}
			}
		}
		
		public DateTime? ACTUALFROM
		{
			get
			{
				return this.actualfromField;
			}
			set
			{
				// Moving from null to a date or from a date to null both count as changes; equal
				// dates that differ only in Kind do not.
				if ((this.actualfromField.Equals(value) != true))
				{
					object oldVal = ACTUALFROM;
					this.actualfromField = value;
					object newVal = ACTUALFROM;
					OnPropertyChanged(nameof(ACTUALFROM), oldVal, newVal);
				}
			}
		}
		
		public DateTime? ACTUALTILL
		{
			get
			{
				return this.actualtillField;
			}
			set
			{
				if ((this.actualtillField.Equals(value) != true))
				{
					object oldVal = ACTUALTILL;
					this.actualtillField = value;
					object newVal = ACTUALTILL;
					OnPropertyChanged(nameof(ACTUALTILL), oldVal, newVal);
				}
			}
		}
		
		public string DESCRIPTION
		{
			get
			{
				return this.descriptionField;
			}
			set
			{
				// Ordinal match: null and an empty description are different values, so switching
				// between them notifies.
				if ((string.Equals(this.descriptionField, value, StringComparison.Ordinal) != true))
				{
					object oldVal = DESCRIPTION;
					this.descriptionField = value;
					object newVal = DESCRIPTION;
					OnPropertyChanged(nameof(DESCRIPTION), oldVal, newVal);
				}
			}
		}
	}
}

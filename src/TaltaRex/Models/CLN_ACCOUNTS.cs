/*
 * Holds one account record as nullable properties on top of CLN_OBJECT, each backed by a private
 * field. Every setter compares the incoming value with the stored one. Only when they differ does
 * it store the value and call OnPropertyChanged with the property name and the prior and new
 * values, both boxed to object. Strings are compared ordinally, and nullable ints and dates
 * through Nullable Equals, so assigning the current value again produces no call.
 */
using System;
using TaltaRex.Models.BaseModels;

namespace TaltaRex.Models
{
/// <summary>
/// Implements IIsDefault alongside CLN_OBJECT; ISDEFAULT below is an int? rather than a bool, so
/// null and any number can be stored.
/// </summary>
public class CLN_ACCOUNTS : CLN_OBJECT, IIsDefault
	{
		
		/// <summary>
		/// Each backing field is written only by its matching setter, so every change made through
		/// this class passes through the equality check and the notification.
		/// </summary>
		private string bikField;
		private string accnumField;
		private string descriptionField;
		private int? activeField;
		private int? isdefaultField;
		private string corraccField;
		private DateTime? fixdateField;
		private int? bankidField;
		private int? vltidField;
		private int? acctypeidField;
		private string accnameField;
		private string accagreenoField;
		private int? displayorderField;
		
		public string BIK
		{
			get
			{
				return this.bikField;
			}
			set
			{
				// Ordinal comparison matches char codes exactly: changing "abc" to "ABC" counts as
				// a change and notifies, and null versus an empty string also differ.
				if ((string.Equals(this.bikField, value, StringComparison.Ordinal) != true))
				{
					// The old value is read through the getter before the field is overwritten;
					// reading it after the assignment would report the new value twice.
					object oldVal = BIK;
					this.bikField = value;
					object newVal = BIK;
					OnPropertyChanged(nameof(BIK), oldVal, newVal);
				}
			}
		}
		
		public string ACCNUM
		{
			get
			{
				return this.accnumField;
			}
			set
			{
				if ((string.Equals(this.accnumField, value, StringComparison.Ordinal) != true))
				{
					object oldVal = ACCNUM;
					this.accnumField = value;
					object newVal = ACCNUM;
					OnPropertyChanged(nameof(ACCNUM), oldVal, newVal);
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
				if ((string.Equals(this.descriptionField, value, StringComparison.Ordinal) != true))
				{
					object oldVal = DESCRIPTION;
					this.descriptionField = value;
					object newVal = DESCRIPTION;
					OnPropertyChanged(nameof(DESCRIPTION), oldVal, newVal);
				}
			}
		}
		
		public int? ACTIVE
		{
			get
			{
				return this.activeField;
			}
			set
			{
				// Nullable Equals treats two nulls as equal and a null versus a value as
				// different: going from null to 0 notifies with old null and new 0, while setting
				// 0 again does nothing.
				if ((this.activeField.Equals(value) != true))
				{
					object oldVal = ACTIVE;
					this.activeField = value;
					object newVal = ACTIVE;
					OnPropertyChanged(nameof(ACTIVE), oldVal, newVal);
				}
			}
		}
		
		public int? ISDEFAULT
		{
			get
			{
				return this.isdefaultField;
			}
			set
			{
				if ((this.isdefaultField.Equals(value) != true))
				{
					object oldVal = ISDEFAULT;
					this.isdefaultField = value;
					object newVal = ISDEFAULT;
					OnPropertyChanged(nameof(ISDEFAULT), oldVal, newVal);
				}
			}
		}
		
		public string CORRACC
		{
			get
			{
				return this.corraccField;
			}
			set
			{
				if ((string.Equals(this.corraccField, value, StringComparison.Ordinal) != true))
				{
					object oldVal = CORRACC;
					this.corraccField = value;
					object newVal = CORRACC;
					OnPropertyChanged(nameof(CORRACC), oldVal, newVal);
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
				// DateTime equality compares ticks only, so replacing a stored date with one of
				// the same ticks but a different Kind is not seen as a change and raises nothing.
				if ((this.fixdateField.Equals(value) != true))
				{
					object oldVal = FIXDATE;
					this.fixdateField = value;
					object newVal = FIXDATE;
					OnPropertyChanged(nameof(FIXDATE), oldVal, newVal);
				}
			}
		}
		
		public int? BANKID
		{
			get
			{
				return this.bankidField;
			}
			set
			{
				if ((this.bankidField.Equals(value) != true))
				{
					object oldVal = BANKID;
					this.bankidField = value;
					object newVal = BANKID;
					OnPropertyChanged(nameof(BANKID), oldVal, newVal);
				}
			}
		}
		
		public int? VLTID
		{
			get
			{
				return this.vltidField;
			}
			set
			{
				if ((this.vltidField.Equals(value) != true))
				{
					object oldVal = VLTID;
					this.vltidField = value;
					object newVal = VLTID;
					OnPropertyChanged(nameof(VLTID), oldVal, newVal);
				}
			}
		}
		
		public int? ACCTYPEID
		{
			get
			{
				return this.acctypeidField;
			}
			set
			{
				if ((this.acctypeidField.Equals(value) != true))
				{
					object oldVal = ACCTYPEID;
					this.acctypeidField = value;
					object newVal = ACCTYPEID;
					OnPropertyChanged(nameof(ACCTYPEID), oldVal, newVal);
				}
			}
		}
		
		public string ACCNAME
		{
			get
			{
				return this.accnameField;
			}
			set
			{
				if ((string.Equals(this.accnameField, value, StringComparison.Ordinal) != true))
				{
					object oldVal = ACCNAME;
					this.accnameField = value;
					object newVal = ACCNAME;
					OnPropertyChanged(nameof(ACCNAME), oldVal, newVal);
				}
			}
		}
		
		public string ACCAGREENO
		{
			get
			{
				return this.accagreenoField;
			}
			set
			{
				if ((string.Equals(this.accagreenoField, value, StringComparison.Ordinal) != true))
				{
					object oldVal = ACCAGREENO;
					this.accagreenoField = value;
					object newVal = ACCAGREENO;
					OnPropertyChanged(nameof(ACCAGREENO), oldVal, newVal);
				}
			}
		}
		
		public int? DISPLAYORDER
		{
			get
			{
				return this.displayorderField;
			}
			set
			{
				if ((this.displayorderField.Equals(value) != true))
				{
					// Boxing a null int? yields a null object, so when DISPLAYORDER is cleared
					// listeners receive null as the new value.
					object oldVal = DISPLAYORDER;
					this.displayorderField = value;
					object newVal = DISPLAYORDER;
					OnPropertyChanged(nameof(DISPLAYORDER), oldVal, newVal);
				}
			}
		}
	}
}

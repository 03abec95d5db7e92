/*
 * Holds one agent deal record on CLN_OBJECT: a deal type id, a number, from, to and signing dates,
 * a document type id and free text. Each setter stores a value only when it differs from the
 * current one, then passes the property name with the old and new values to OnPropertyChanged. The
 * properties are independent: nothing here checks that FROMDATE precedes TODATE or that SIGNDATE
 * falls between them.
 */
using System;

namespace TaltaRex.Models
{
public class CLN_AGENTDEAL : CLN_OBJECT
	{
		private int? dealtypeidField;
		private string dealnumberField;
		private DateTime? fromdateField;
		private DateTime? todateField;
		private DateTime? signdateField;
		private int? doctypeidField;
		private string descriptionField;
		
		public int? DEALTYPEID
		{
			get
			{
				return this.dealtypeidField;
			}
			set
			{
				if ((this.dealtypeidField.Equals(value) != true))
				{
					object oldVal = DEALTYPEID;
					this.dealtypeidField = value;
					object newVal = DEALTYPEID;
					OnPropertyChanged(nameof(DEALTYPEID), oldVal, newVal);
				}
			}
		}
		
		public string DEALNUMBER
		{
			get
			{
				return this.dealnumberField;
			}
			set
			{
				// Ordinal string comparison: a deal number that changes only in letter case still
				// counts as a change and is reported.
				if ((string.Equals(this.dealnumberField, value, StringComparison.Ordinal) != true))
				{
					object oldVal = DEALNUMBER;
					this.dealnumberField = value;
					object newVal = DEALNUMBER;
					OnPropertyChanged(nameof(DEALNUMBER), oldVal, newVal);
				}
			}
		}
		
		public DateTime? FROMDATE
		{
			get
			{
				return this.fromdateField;
			}
			set
			{
				if ((this.fromdateField.Equals(value) != true))
				{
					object oldVal = FROMDATE;
					this.fromdateField = value;
					object newVal = FROMDATE;
					OnPropertyChanged(nameof(FROMDATE), oldVal, newVal);
				}
			}
		}
		
		public DateTime? TODATE
		{
			get
			{
				return this.todateField;
			}
			set
			{
				// Equality on the date compares ticks only, so the same instant with a different
				// Kind is treated as unchanged, while clearing a set date to null notifies with a
				// null new value.
				if ((this.todateField.Equals(value) != true))
				{
					object oldVal = TODATE;
					this.todateField = value;
					object newVal = TODATE;
					OnPropertyChanged(nameof(TODATE), oldVal, newVal);
				}
			}
		}
		
		public DateTime? SIGNDATE
		{
			get
			{
				return this.signdateField;
			}
			set
			{
				if ((this.signdateField.Equals(value) != true))
				{
					object oldVal = SIGNDATE;
					this.signdateField = value;
					object newVal = SIGNDATE;
					OnPropertyChanged(nameof(SIGNDATE), oldVal, newVal);
				}
			}
		}
		
		public int? DOCTYPEID
		{
			get
			{
				return this.doctypeidField;
			}
			set
			{
				if ((this.doctypeidField.Equals(value) != true))
				{
					object oldVal = DOCTYPEID;
					this.doctypeidField = value;
					object newVal = DOCTYPEID;
					OnPropertyChanged(nameof(DOCTYPEID), oldVal, newVal);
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
	}
}

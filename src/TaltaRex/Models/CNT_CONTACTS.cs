/*
 * Holds one contact entry on AIS_OBJECT that implements IIsDefault, with a contact type id, an AUX
 * text, an int? default flag and a note. Each setter stores the value and reports it through
 * OnPropertyChanged only when it differs from the old one. Strings are compared ordinally and ints
 * through Nullable Equals.
 */
using System;

using TaltaRex.Models.BaseModels;

namespace TaltaRex.Models
{
public class CNT_CONTACTS : AIS_OBJECT , IIsDefault
	{
		private int? cnttypeidField;
		private string auxField;
		private int? isdefaultField;
		private string noteField;
		
		public int? CNTTYPEID
		{
			get
			{
				return this.cnttypeidField;
			}
			set
			{
				if ((this.cnttypeidField.Equals(value) != true))
				{
					object oldVal = CNTTYPEID;
					this.cnttypeidField = value;
					object newVal = CNTTYPEID;
					OnPropertyChanged(nameof(CNTTYPEID), oldVal, newVal);
				}
			}
		}
		
		public string AUX
		{
			get
			{
				return this.auxField;
			}
			set
			{
				if ((string.Equals(this.auxField, value, StringComparison.Ordinal) != true))
				{
					object oldVal = AUX;
					this.auxField = value;
					object newVal = AUX;
					OnPropertyChanged(nameof(AUX), oldVal, newVal);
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
				// ISDEFAULT is an int?, so null, 0 and 1 are three distinct stored states, and
				// moving between any two of them notifies.
				if ((this.isdefaultField.Equals(value) != true))
				{
					object oldVal = ISDEFAULT;
					this.isdefaultField = value;
					object newVal = ISDEFAULT;
					OnPropertyChanged(nameof(ISDEFAULT), oldVal, newVal);
				}
			}
		}
		
		public string NOTE
		{
			get
			{
				return this.noteField;
			}
			set
			{
				if ((string.Equals(this.noteField, value, StringComparison.Ordinal) != true))
				{
					object oldVal = NOTE;
					this.noteField = value;
					object newVal = NOTE;
					OnPropertyChanged(nameof(NOTE), oldVal, newVal);
				}
			}
		}
	}
}

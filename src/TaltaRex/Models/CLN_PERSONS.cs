/*
 * Extends BASE_PERSON with a sex id and two nullable dates, BIRTHDATE and FIRSTLICDATE. Each is
 * stored and reported to OnPropertyChanged only when the new value differs from the old.
 */
using TaltaRex.Common;
using TaltaRex.Models.BaseModels;
using System;

namespace TaltaRex.Models
{
    public class CLN_PERSONS : BASE_PERSON
    {		
		private int? sEXIDField;
		public int? SEXID 
		{ 
			get
		{
			return this.sEXIDField;
		}
		set
		{ 
			if (this.SEXID.Equals(value) != true)
			{
				var oldValue = this.SEXID;
				this.sEXIDField = value;
				var newValue = this.SEXID;
			
				this.OnPropertyChanged("SEXID", oldValue, newValue);
			}
        }
    } 		
		private DateTime? bIRTHDATEField;
		public DateTime? BIRTHDATE 
		{ 
			get
		{
			return this.bIRTHDATEField;
		}
		set
		{ 
			// DateTime equality compares ticks and ignores Kind. The same tick count set first as
			// local and then as UTC is therefore treated as unchanged and not notified.
			if (this.BIRTHDATE.Equals(value) != true)
			{
				var oldValue = this.BIRTHDATE;
				this.bIRTHDATEField = value;
				var newValue = this.BIRTHDATE;
			
				this.OnPropertyChanged("BIRTHDATE", oldValue, newValue);
			}
        }
    } 		
		private DateTime? fIRSTLICDATEField;
		public DateTime? FIRSTLICDATE 
		{ 
			get
		{
			return this.fIRSTLICDATEField;
		}
		set
		{ 
			if (this.FIRSTLICDATE.Equals(value) != true)
			{
				var oldValue = this.FIRSTLICDATE;
				this.fIRSTLICDATEField = value;
				var newValue = this.FIRSTLICDATE;
			
				this.OnPropertyChanged("FIRSTLICDATE", oldValue, newValue);
			}
        }
    } 
    }
}

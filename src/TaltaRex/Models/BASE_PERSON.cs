/*
 * Adds three nullable members on top of CLN_OBJECT's CLNID, and CLN_FIRMS and CLN_PERSONS both
 * inherit them. Each setter stores the value only when it differs from the current one. It then
 * calls the inherited OnPropertyChanged with the property name and the old and new values.
 */
using TaltaRex.Models.BaseModels;
using Newtonsoft.Json;
using System;

namespace TaltaRex.Models
{
    public class BASE_PERSON : CLN_OBJECT
    {


		private DateTime? fIXDATEField;
		public DateTime? FIXDATE
		{
			get
			{
				return this.fIXDATEField;
			}
			set
			{
				// Nullable Equals treats two nulls as equal and null versus any value as
				// different. Setting null over 5 therefore notifies, while setting 5 over 5
				// returns without storing or notifying.
				if (this.FIXDATE.Equals(value) != true)
				{
					var oldValue = this.FIXDATE;
					this.fIXDATEField = value;
					var newValue = this.FIXDATE;

					this.OnPropertyChanged("FIXDATE", oldValue, newValue);
				}
			}
		}


		private int? aGENCYIDField;
		public int? AGENCYID
		{
			get
			{
				return this.aGENCYIDField;
			}
			set
			{
				if (this.AGENCYID.Equals(value) != true)
				{
					var oldValue = this.AGENCYID;
					this.aGENCYIDField = value;
					var newValue = this.AGENCYID;

					this.OnPropertyChanged("AGENCYID", oldValue, newValue);
				}
			}
		}

		private int? dEFAULTACCOUNTIDField;
		public int? DEFAULTACCOUNTID
		{
			get
			{
				return this.dEFAULTACCOUNTIDField;
			}
			set
			{
				if (this.DEFAULTACCOUNTID.Equals(value) != true)
				{
					var oldValue = this.DEFAULTACCOUNTID;
					this.dEFAULTACCOUNTIDField = value;
					var newValue = this.DEFAULTACCOUNTID;

					this.OnPropertyChanged("DEFAULTACCOUNTID", oldValue, newValue);
				}
			}
		}
	}
}

/*
 * Links a client, through the inherited CLNID, to an address record held as a CNT_ADDRS instance,
 * with a numeric ADDRID, a type, an activity flag, a default flag and FIXDATE. It declares
 * IIsDefault alongside CLN_OBJECT. Every setter follows one pattern: skip when equal, otherwise
 * store and pass the property name with the old and new values to OnPropertyChanged.
 */
using TaltaRex.Common;
using TaltaRex.Models.BaseModels;
using Newtonsoft.Json;
using System;

namespace TaltaRex.Models
{
    public class CLN_ADDRS : CLN_OBJECT, IIsDefault
    {
		

		private int? aDDRIDField;
		public int? ADDRID
		{
			get
			{
				return this.aDDRIDField;
			}
			set
			{
				if (this.ADDRID.Equals(value) != true)
				{
					var oldValue = this.ADDRID;
					this.aDDRIDField = value;
					var newValue = this.ADDRID;

					this.OnPropertyChanged("ADDRID", oldValue, newValue);
				}
			}
		}

		/// <summary>
		/// Of the members in this class, only this reference-typed backing field carries the
		/// SerializationBehavior attribute, set to IgnoreSerializationAndRepair.
		/// </summary>
		[SerializationBehavior(SerializationBehaviorEnum.IgnoreSerializationAndRepair)]
		private CNT_ADDRS cNT_ADDRSField;
		public CNT_ADDRS CNT_ADDRS
		{
			get
			{
				return this.cNT_ADDRSField;
			}
			set
			{
				// object.Equals returns true for two nulls or the same instance and otherwise
				// defers to the instance's Equals. Assigning a distinct CNT_ADDRS object therefore
				// notifies unless that type overrides Equals to match the two. Old and new values
				// here are read from the field, not the getter.
				if (object.Equals(this.cNT_ADDRSField, value) != true)
				{
					var oldValue = this.cNT_ADDRSField;
					this.cNT_ADDRSField = value;
					var newValue = this.cNT_ADDRSField;

					this.OnPropertyChanged("CNT_ADDRS", oldValue, newValue);
				}
			}
		}

		private int? aDDRTYPEIDField; 
		public int? ADDRTYPEID
		{
			get
			{
				return this.aDDRTYPEIDField;
			}
			set
			{
				if (this.ADDRTYPEID.Equals(value) != true)
				{
					var oldValue = this.ADDRTYPEID;
					this.aDDRTYPEIDField = value;
					var newValue = this.ADDRTYPEID;

					this.OnPropertyChanged("ADDRTYPEID", oldValue, newValue);
				}
			}
		}

		private int? aCTIVEField;
		/// <summary>
		/// ACTIVE is stored as int? rather than bool, so null, 0 and 1 are three distinct states.
		/// Moving between any two of them raises a change.
		/// </summary>
		public int? ACTIVE
		{
			get
			{
				return this.aCTIVEField;
			}
			set
			{
				if (this.ACTIVE.Equals(value) != true)
				{
					var oldValue = this.ACTIVE;
					this.aCTIVEField = value;
					var newValue = this.ACTIVE;

					this.OnPropertyChanged("ACTIVE", oldValue, newValue);
				}
			}
		}

		private int? iSDEFAULTField;
		/// <summary>
		/// ISDEFAULT follows the same int? rule: assigning 0 over null notifies, and assigning 1
		/// over 1 does nothing.
		/// </summary>
		public int? ISDEFAULT
		{
			get
			{
				return this.iSDEFAULTField;
			}
			set
			{
				if (this.ISDEFAULT.Equals(value) != true)
				{
					var oldValue = this.ISDEFAULT;
					this.iSDEFAULTField = value;
					var newValue = this.ISDEFAULT;

					this.OnPropertyChanged("ISDEFAULT", oldValue, newValue);
				}
			}
		}

		private DateTime? fIXDATEField; 
		public DateTime? FIXDATE
		{
			get
			{
				return this.fIXDATEField;
			}
			set
			{
				if (this.FIXDATE.Equals(value) != true)
				{
					var oldValue = this.FIXDATE;
					this.fIXDATEField = value;
					var newValue = this.FIXDATE;

					this.OnPropertyChanged("FIXDATE", oldValue, newValue);
				}
			}
		}   
	}
}

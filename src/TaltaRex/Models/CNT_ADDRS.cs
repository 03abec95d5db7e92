/*
 * Holds the parts of a postal address: a country id, then free-text region, district, city, street
 * lines, building and apartment numbers, ZIP, village and PLACECODE. It derives from AIS_OBJECT
 * directly, so unlike the CLN_ models it carries no CLNID; CLN_ADDRS refers to an instance through
 * its CNT_ADDRS property. Each setter drops a value equal to the current one and otherwise stores
 * it and passes the name with old and new values to OnPropertyChanged.
 */
using TaltaRex.Common;
using TaltaRex.Models.BaseModels;
using System;

namespace TaltaRex.Models
{
    public class CNT_ADDRS : AIS_OBJECT
    {		
		/// <summary>
		/// COUNTRYID is the only numeric member. A change from null to a value, or from a value to
		/// null, notifies, while setting the same id again is ignored.
		/// </summary>
		private int? cOUNTRYIDField;
		public int? COUNTRYID 
		{ 
			get
		{
			return this.cOUNTRYIDField;
		}
		set
		{ 
			if (this.COUNTRYID.Equals(value) != true)
			{
				var oldValue = this.COUNTRYID;
				this.cOUNTRYIDField = value;
				var newValue = this.COUNTRYID;
			
				this.OnPropertyChanged("COUNTRYID", oldValue, newValue);
			}
        }
    } 		
		private string rEGIONField;
		public string REGION 
		{ 
			get
		{
			return this.rEGIONField;
		}
		set
		{ 
			// No trimming or normalising happens before the ordinal check, so "North" and "north"
			// differ. Edits that only change case or spacing still raise a notification.
			if (string.Equals(this.rEGIONField, value, StringComparison.Ordinal) != true)
			{
				var oldValue = this.REGION;
				this.rEGIONField = value;
				var newValue = this.REGION;
			
				this.OnPropertyChanged("REGION", oldValue, newValue);
			}
        }
    } 		
		private string dISTRICTField;
		public string DISTRICT 
		{ 
			get
		{
			return this.dISTRICTField;
		}
		set
		{ 
			if (string.Equals(this.dISTRICTField, value, StringComparison.Ordinal) != true)
			{
				var oldValue = this.DISTRICT;
				this.dISTRICTField = value;
				var newValue = this.DISTRICT;
			
				this.OnPropertyChanged("DISTRICT", oldValue, newValue);
			}
        }
    } 		
		private string cITYField;
		public string CITY 
		{ 
			get
		{
			return this.cITYField;
		}
		set
		{ 
			if (string.Equals(this.cITYField, value, StringComparison.Ordinal) != true)
			{
				var oldValue = this.CITY;
				this.cITYField = value;
				var newValue = this.CITY;
			
				this.OnPropertyChanged("CITY", oldValue, newValue);
			}
        }
    } 		
		/// <summary>
		/// STREET and STREETEX are independent fields, and setting one never touches or checks the
		/// other.
		/// </summary>
		private string sTREETField;
		public string STREET 
		{ 
			get
		{
			return this.sTREETField;
		}
		set
		{ 
			if (string.Equals(this.sTREETField, value, StringComparison.Ordinal) != true)
			{
				var oldValue = this.STREET;
				this.sTREETField = value;
				var newValue = this.STREET;
			
				this.OnPropertyChanged("STREET", oldValue, newValue);
			}
        }
    } 		
		private string sTREETEXField;
		public string STREETEX 
		{ 
			get
		{
			return this.sTREETEXField;
		}
		set
		{ 
			if (string.Equals(this.sTREETEXField, value, StringComparison.Ordinal) != true)
			{
				var oldValue = this.STREETEX;
				this.sTREETEXField = value;
				var newValue = this.STREETEX;
			
				this.OnPropertyChanged("STREETEX", oldValue, newValue);
			}
        }
    } 		
		/// <summary>
		/// The three building number parts are strings, so a value such as 12A fits. Each part is
		/// compared and notified separately, so changing two of them raises two notifications.
		/// </summary>
		private string bUILDINGNUM1Field;
		public string BUILDINGNUM1 
		{ 
			get
		{
			return this.bUILDINGNUM1Field;
		}
		set
		{ 
			if (string.Equals(this.bUILDINGNUM1Field, value, StringComparison.Ordinal) != true)
			{
				var oldValue = this.BUILDINGNUM1;
				this.bUILDINGNUM1Field = value;
				var newValue = this.BUILDINGNUM1;
			
				this.OnPropertyChanged("BUILDINGNUM1", oldValue, newValue);
			}
        }
    } 		
		private string bUILDINGNUM2Field;
		public string BUILDINGNUM2 
		{ 
			get
		{
			return this.bUILDINGNUM2Field;
		}
		set
		{ 
			if (string.Equals(this.bUILDINGNUM2Field, value, StringComparison.Ordinal) != true)
			{
				var oldValue = this.BUILDINGNUM2;
				this.bUILDINGNUM2Field = value;
				var newValue = this.BUILDINGNUM2;
			
				this.OnPropertyChanged("BUILDINGNUM2", oldValue, newValue);
			}
        }
    } 		
		private string bUILDINGNUM3Field;
		public string BUILDINGNUM3 
		{ 
			get
		{
			return this.bUILDINGNUM3Field;
		}
		set
		{ 
			if (string.Equals(this.bUILDINGNUM3Field, value, StringComparison.Ordinal) != true)
			{
				var oldValue = this.BUILDINGNUM3;
				this.bUILDINGNUM3Field = value;
				var newValue = this.BUILDINGNUM3;
			
				this.OnPropertyChanged("BUILDINGNUM3", oldValue, newValue);
			}
        }
    } 		
		private string aPARTNUMField;
		public string APARTNUM 
		{ 
			get
		{
			return this.aPARTNUMField;
		}
		set
		{ 
			if (string.Equals(this.aPARTNUMField, value, StringComparison.Ordinal) != true)
			{
				var oldValue = this.APARTNUM;
				this.aPARTNUMField = value;
				var newValue = this.APARTNUM;
			
				this.OnPropertyChanged("APARTNUM", oldValue, newValue);
			}
        }
    } 		
		/// <summary>
		/// ZIP is text and keeps leading zeros, so 01001 and 1001 are different values and
		/// switching between them notifies.
		/// </summary>
		private string zIPField;
		public string ZIP 
		{ 
			get
		{
			return this.zIPField;
		}
		set
		{ 
			if (string.Equals(this.zIPField, value, StringComparison.Ordinal) != true)
			{
				var oldValue = this.ZIP;
				this.zIPField = value;
				var newValue = this.ZIP;
			
				this.OnPropertyChanged("ZIP", oldValue, newValue);
			}
        }
    } 		
		/// <summary>
		/// VILLAGE sits beside CITY as a separate field, and nothing here requires only one of the
		/// two to be filled.
		/// </summary>
		private string vILLAGEField;
		public string VILLAGE 
		{ 
			get
		{
			return this.vILLAGEField;
		}
		set
		{ 
			if (string.Equals(this.vILLAGEField, value, StringComparison.Ordinal) != true)
			{
				var oldValue = this.VILLAGE;
				this.vILLAGEField = value;
				var newValue = this.VILLAGE;
			
				this.OnPropertyChanged("VILLAGE", oldValue, newValue);
			}
        }
    } 		
		private string pLACECODEField;
		/// <summary>
		/// PLACECODE uses the same ordinal check, in which null and the empty string are distinct.
		/// Assigning an empty string over null therefore still notifies.
		/// </summary>
		public string PLACECODE
		{
			get
			{
				return this.pLACECODEField;
			}
			set
			{
				if (string.Equals(this.pLACECODEField, value, StringComparison.Ordinal) != true)
				{
					var oldValue = this.PLACECODE;
					this.pLACECODEField = value;
					var newValue = this.PLACECODE;

					this.OnPropertyChanged("PLACECODE", oldValue, newValue);
				}
			}
		}
	}
}

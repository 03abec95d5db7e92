/*
 * Holds one document tied to a client through the inherited CLNID: type, residence, three name
 * parts, serial and number, issuing body, issue and expiry values, flags and a note. String
 * members are compared ordinally and nullable numbers through Nullable Equals. An equal value is
 * dropped, and a different one is stored and reported to OnPropertyChanged with its old and new
 * value. The class declares IIsDefault alongside CLN_OBJECT.
 */
using TaltaRex.Common;
using TaltaRex.Models.BaseModels;
using Newtonsoft.Json;
using System;

namespace TaltaRex.Models
{
    public class CLN_DOCS : CLN_OBJECT, IIsDefault
    {		
		private int? tYPEIDField;
		public int? TYPEID 
		{ 
			get
		{
			return this.tYPEIDField;
		}
		set
		{ 
			if (this.TYPEID.Equals(value) != true)
			{
				var oldValue = this.TYPEID;
				this.tYPEIDField = value;
				var newValue = this.TYPEID;
			
				this.OnPropertyChanged("TYPEID", oldValue, newValue);
			}
        }
    } 		
		/// <summary>
		/// RESIDENCEID also appears on CLN_FIRMS with the same int? type and setter pattern, but
		/// the two are separate declarations, not shared through a base class.
		/// </summary>
		private int? rESIDENCEIDField;
		public int? RESIDENCEID 
		{ 
			get
		{
			return this.rESIDENCEIDField;
		}
		set
		{ 
			if (this.RESIDENCEID.Equals(value) != true)
			{
				var oldValue = this.RESIDENCEID;
				this.rESIDENCEIDField = value;
				var newValue = this.RESIDENCEID;
			
				this.OnPropertyChanged("RESIDENCEID", oldValue, newValue);
			}
        }
    } 		
		private string nAME1Field;
		public string NAME1 
		{ 
			get
		{
			return this.nAME1Field;
		}
		set
		{ 
			// Ordinal comparison looks at the exact characters, so changing "abc" to "ABC"
			// notifies. Changing null to the empty string also notifies, because the two are not
			// equal.
			if (string.Equals(this.nAME1Field, value, StringComparison.Ordinal) != true)
			{
				// Old and new values are read through the getter around the assignment, so the
				// notification carries exactly what a caller would have seen before and after.
				var oldValue = this.NAME1;
				this.nAME1Field = value;
				var newValue = this.NAME1;
			
				this.OnPropertyChanged("NAME1", oldValue, newValue);
			}
        }
    } 		
		private string nAME2Field;
		public string NAME2 
		{ 
			get
		{
			return this.nAME2Field;
		}
		set
		{ 
			if (string.Equals(this.nAME2Field, value, StringComparison.Ordinal) != true)
			{
				var oldValue = this.NAME2;
				this.nAME2Field = value;
				var newValue = this.NAME2;
			
				this.OnPropertyChanged("NAME2", oldValue, newValue);
			}
        }
    } 		
		private string nAME3Field;
		public string NAME3 
		{ 
			get
		{
			return this.nAME3Field;
		}
		set
		{ 
			if (string.Equals(this.nAME3Field, value, StringComparison.Ordinal) != true)
			{
				var oldValue = this.NAME3;
				this.nAME3Field = value;
				var newValue = this.NAME3;
			
				this.OnPropertyChanged("NAME3", oldValue, newValue);
			}
        }
    } 		
		private string sERIALField;
		public string SERIAL 
		{ 
			get
		{
			return this.sERIALField;
		}
		set
		{ 
			if (string.Equals(this.sERIALField, value, StringComparison.Ordinal) != true)
			{
				var oldValue = this.SERIAL;
				this.sERIALField = value;
				var newValue = this.SERIAL;
			
				this.OnPropertyChanged("SERIAL", oldValue, newValue);
			}
        }
    } 		
		/// <summary>
		/// NUMB is int? while SERIAL is a string, so leading zeros cannot be kept in NUMB: 007 is
		/// held as 7.
		/// </summary>
		private int? nUMBField;
		public int? NUMB 
		{ 
			get
		{
			return this.nUMBField;
		}
		set
		{ 
			if (this.NUMB.Equals(value) != true)
			{
				var oldValue = this.NUMB;
				this.nUMBField = value;
				var newValue = this.NUMB;
			
				this.OnPropertyChanged("NUMB", oldValue, newValue);
			}
        }
    } 		
		private string iSSUEORGField;
		public string ISSUEORG 
		{ 
			get
		{
			return this.iSSUEORGField;
		}
		set
		{ 
			if (string.Equals(this.iSSUEORGField, value, StringComparison.Ordinal) != true)
			{
				var oldValue = this.ISSUEORG;
				this.iSSUEORGField = value;
				var newValue = this.ISSUEORG;
			
				this.OnPropertyChanged("ISSUEORG", oldValue, newValue);
			}
        }
    } 		
		private string iSSUEDATEField;
		/// <summary>
		/// ISSUEDATE and VALIDTILL are plain strings, not DateTime, so the change check compares
		/// text. Two spellings of the same day count as different and notify, and no format is
		/// enforced here.
		/// </summary>
		public string ISSUEDATE 
		{ 
			get
		{
			return this.iSSUEDATEField;
		}
		set
		{ 
			if (string.Equals(this.iSSUEDATEField, value, StringComparison.Ordinal) != true)
			{
				var oldValue = this.ISSUEDATE;
				this.iSSUEDATEField = value;
				var newValue = this.ISSUEDATE;
			
				this.OnPropertyChanged("ISSUEDATE", oldValue, newValue);
			}
        }
    } 		
		private string vALIDTILLField;
		public string VALIDTILL 
		{ 
			get
		{
			return this.vALIDTILLField;
		}
		set
		{ 
			if (string.Equals(this.vALIDTILLField, value, StringComparison.Ordinal) != true)
			{
				var oldValue = this.VALIDTILL;
				this.vALIDTILLField = value;
				var newValue = this.VALIDTILL;
			
				this.OnPropertyChanged("VALIDTILL", oldValue, newValue);
			}
        }
    } 			
		private int? iSDEFAULTField;
		/// <summary>
		/// ISDEFAULT and ACTIVE are int? flags in which null, 0 and 1 are separate states, so
		/// clearing a flag to null after it held 0 still notifies.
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
		private int? aCTIVEField;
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
		private string nOTEField;
		/// <summary>
		/// NOTE follows the same ordinal rule, so added trailing whitespace alone is enough to
		/// count as a change.
		/// </summary>
		public string NOTE 
		{ 
			get
		{
			return this.nOTEField;
		}
		set
		{ 
			if (string.Equals(this.nOTEField, value, StringComparison.Ordinal) != true)
			{
				var oldValue = this.NOTE;
				this.nOTEField = value;
				var newValue = this.NOTE;
			
				this.OnPropertyChanged("NOTE", oldValue, newValue);
			}
        }
    } 
    }
}

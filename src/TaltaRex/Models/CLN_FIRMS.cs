/*
 * Extends BASE_PERSON, and through it CLN_OBJECT, with a residence id, string identifiers MFO,
 * NUM2, NUM3 and LICENCEBANKNUM, and a type id. Before anything is stored, strings are compared
 * ordinally and nullable ints through Nullable Equals. Only real changes reach OnPropertyChanged.
 */
using TaltaRex.Common;
using TaltaRex.Models.BaseModels;
using System;

namespace TaltaRex.Models
{
    public class CLN_FIRMS : BASE_PERSON
    {		
		/// <summary>
		/// RESIDENCEID here is declared separately from the one on CLN_DOCS, though it uses the
		/// same int? type and setter pattern.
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
		/// <summary>
		/// Identifiers are kept as strings, so leading zeros survive. A change of case or of
		/// surrounding spaces is treated as a new value and notified.
		/// </summary>
		private string mFOField;
		public string MFO 
		{ 
			get
		{
			return this.mFOField;
		}
		set
		{ 
			if (string.Equals(this.mFOField, value, StringComparison.Ordinal) != true)
			{
				var oldValue = this.MFO;
				this.mFOField = value;
				var newValue = this.MFO;
			
				this.OnPropertyChanged("MFO", oldValue, newValue);
			}
        }
    } 		
		/// <summary>
		/// NUM2 and NUM3 are checked independently, so updating both raises two separate
		/// notifications, one per property name.
		/// </summary>
		private string nUM2Field;
		public string NUM2 
		{ 
			get
		{
			return this.nUM2Field;
		}
		set
		{ 
			if (string.Equals(this.nUM2Field, value, StringComparison.Ordinal) != true)
			{
				var oldValue = this.NUM2;
				this.nUM2Field = value;
				var newValue = this.NUM2;
			
				this.OnPropertyChanged("NUM2", oldValue, newValue);
			}
        }
    } 		
		private string nUM3Field;
		public string NUM3 
		{ 
			get
		{
			return this.nUM3Field;
		}
		set
		{ 
			if (string.Equals(this.nUM3Field, value, StringComparison.Ordinal) != true)
			{
				var oldValue = this.NUM3;
				this.nUM3Field = value;
				var newValue = this.NUM3;
			
				this.OnPropertyChanged("NUM3", oldValue, newValue);
			}
        }
    } 		
		private string lICENCEBANKNUMField;
		public string LICENCEBANKNUM 
		{ 
			get
		{
			return this.lICENCEBANKNUMField;
		}
		set
		{ 
			if (string.Equals(this.lICENCEBANKNUMField, value, StringComparison.Ordinal) != true)
			{
				var oldValue = this.LICENCEBANKNUM;
				this.lICENCEBANKNUMField = value;
				var newValue = this.LICENCEBANKNUM;
			
				this.OnPropertyChanged("LICENCEBANKNUM", oldValue, newValue);
			}
        }
    } 		
		/// <summary>
		/// TYPEID is declared on CLN_FIRMS itself, while FIXDATE, AGENCYID and DEFAULTACCOUNTID
		/// come from BASE_PERSON and are not repeated here.
		/// </summary>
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
    }
}

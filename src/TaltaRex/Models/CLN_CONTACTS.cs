/*
 * Ties a CLN_OBJECT to a contact through both an id and a CNT_CONTACTS object; setting either
 * leaves the other untouched, so keeping them consistent is up to the caller.
 */
namespace TaltaRex.Models
{
public class CLN_CONTACTS : CLN_OBJECT
	{
		private int? cntidField;
		private CNT_CONTACTS cNT_CONTACTSField;
		
		public int? CNTID
		{
			get
			{
				return this.cntidField;
			}
			set
			{
				if ((this.cntidField.Equals(value) != true))
				{
					object oldVal = CNTID;
					this.cntidField = value;
					object newVal = CNTID;
					OnPropertyChanged(nameof(CNTID), oldVal, newVal);
				}
			}
		}
		
		public CNT_CONTACTS CNT_CONTACTS
		{
			get
			{
				return this.cNT_CONTACTSField;
			}
			set
			{
				// object.Equals returns true for two nulls or the same reference and otherwise
				// calls the stored object's Equals.
				if ((object.Equals(this.cNT_CONTACTSField, value) != true))
				{
					object oldVal = CNT_CONTACTS;
					this.cNT_CONTACTSField = value;
					object newVal = CNT_CONTACTS;
					OnPropertyChanged(nameof(CNT_CONTACTS), oldVal, newVal);
				}
			}
		}
	}
}

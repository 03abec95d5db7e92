/*
 * Adds CLNID to AIS_OBJECT. Every CLN_ model in these files inherits it, either directly or
 * through BASE_PERSON. CNT_ADDRS derives from AIS_OBJECT and so has no CLNID.
 */
using TaltaRex.Common;
using TaltaRex.Models.BaseModels;
using Newtonsoft.Json;
using System;

namespace TaltaRex.Models
{
    public class CLN_OBJECT : AIS_OBJECT
    {		
		private int? cLNIDField;
		public int? CLNID 
		{ 
			get
		{
			return this.cLNIDField;
		}
		set
		{ 
			if (this.CLNID.Equals(value) != true)
			{
				var oldValue = this.CLNID;
				this.cLNIDField = value;
				var newValue = this.CLNID;
			
				this.OnPropertyChanged("CLNID", oldValue, newValue);
			}
        }
    } 
    }
}

/*
 * Adds a single nullable TYPEID to the client-linked CLN_OBJECT; it is stored only when it differs
 * and is reported through OnPropertyChanged with its old and new values.
 */
using TaltaRex.Common;
using TaltaRex.Models.BaseModels;
using System;

namespace TaltaRex.Models
{
    public class CLN_AVATARS : CLN_OBJECT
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
    }
}

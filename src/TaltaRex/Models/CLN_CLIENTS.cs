/*
 * Holds one client record as a set of change-reporting fields: nullable numeric codes, text fields
 * and child collections. Every setter follows the same sequence. It returns early when the new
 * value equals the stored one, reads the old value through the getter, and stores the new value.
 * It then passes the property name with the old and new values to OnPropertyChanged from
 * AIS_OBJECT. No setter validates, trims or converts input, so nulls, empty strings and
 * out-of-range numbers are stored as given. GetCaption builds a display label from DEFAULTNAME
 * alone.
 */
using TaltaRex.Models.BaseModels;
using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace TaltaRex.Models
{
    /// <summary>
    /// Every property below routes its change through the single inherited OnPropertyChanged call,
    /// so anything added to that method applies to all of them at once.
    /// </summary>
    public class CLN_CLIENTS : AIS_OBJECT
    {
        private int? cLNTYPEID;
        /// <summary>
        /// Null means no value. The lifted int? comparison in the setter treats null == null as
        /// equal, so setting null twice reports nothing the second time, while going from null to 0
        /// counts as a change.
        /// </summary>
        public int? CLNTYPEID { get => cLNTYPEID;
            set
            {
                if (cLNTYPEID == value)
                    return;
                
                // This must run before the assignment on the next line; swapping the two would
                // pass the new value as both old and new.
                var oldValue = CLNTYPEID;
                cLNTYPEID = value;
                // nameof keeps the reported name in step with the property if it is renamed. The
                // third argument is read back through the getter, so it is the value just stored.
                OnPropertyChanged(nameof(CLNTYPEID), oldValue, CLNTYPEID);
            }
        }

        private string dEFAULTNAME;
        public string DEFAULTNAME { get => dEFAULTNAME;
            set
            {
                // String == compares contents ordinally. An equal string from another source
                // reports nothing, but "" and null differ, as do "abc" and "ABC", and each such
                // switch counts as a change.
                if (dEFAULTNAME == value)
                    return;
                
                var oldValue = DEFAULTNAME;
                dEFAULTNAME = value;
                OnPropertyChanged(nameof(DEFAULTNAME), oldValue, DEFAULTNAME);
            }
        }

        private string dEFAULTADDR;
        public string DEFAULTADDR { get => dEFAULTADDR;
            set
            {
                if (dEFAULTADDR == value)
                    return;
                
                var oldValue = DEFAULTADDR;
                dEFAULTADDR = value;
                OnPropertyChanged(nameof(DEFAULTADDR), oldValue, DEFAULTADDR);
            }
        }

        private int? dEFAULTRESIDENT;
        public int? DEFAULTRESIDENT { get => dEFAULTRESIDENT;
            set
            {
                if (dEFAULTRESIDENT == value)
                    return;
                
                var oldValue = DEFAULTRESIDENT;
                dEFAULTRESIDENT = value;
                OnPropertyChanged(nameof(DEFAULTRESIDENT), oldValue, DEFAULTRESIDENT);
            }
        }

        /// <summary>
        /// Held as long?, so the ten or twelve digits of a taxpayer number fit; leading zeros
        /// are dropped: "0012" becomes 12.
        /// </summary>
        private long? iNN;
        public long? INN { get => iNN;
            set
            {
                // The setter compares lifted long? values, so 12 and a parsed "0012" are equal and
                // report nothing, while null against 0 is a change.
                if (iNN == value)
                    return;
                
                var oldValue = INN;
                iNN = value;
                OnPropertyChanged(nameof(INN), oldValue, INN);
            }
        }

        private string lATNAME;
        public string LATNAME { get => lATNAME;
            set
            {
                if (lATNAME == value)
                    return;
                
                var oldValue = LATNAME;
                lATNAME = value;
                OnPropertyChanged(nameof(LATNAME), oldValue, LATNAME);
            }
        }

        private string lATADDR;
        public string LATADDR { get => lATADDR;
            set
            {
                if (lATADDR == value)
                    return;
                
                var oldValue = LATADDR;
                lATADDR = value;
                OnPropertyChanged(nameof(LATADDR), oldValue, LATADDR);
            }
        }

        private int? aCTIVE;
        /// <summary>
        /// Stored as int? rather than bool, and the setter accepts any integer, including
        /// negatives, with no range check.
        /// </summary>
        public int? ACTIVE { get => aCTIVE;
            set
            {
                if (aCTIVE == value)
                    return;
                
                var oldValue = ACTIVE;
                aCTIVE = value;
                OnPropertyChanged(nameof(ACTIVE), oldValue, ACTIVE);
            }
        }

        private string pERSNUMBER;
        /// <summary>
        /// Stored as text, unlike INN, so leading zeros and any separators are kept exactly as
        /// assigned.
        /// </summary>
        public string PERSNUMBER { get => pERSNUMBER;
            set
            {
                if (pERSNUMBER == value)
                    return;
                
                var oldValue = PERSNUMBER;
                pERSNUMBER = value;
                OnPropertyChanged(nameof(PERSNUMBER), oldValue, PERSNUMBER);
            }
        }

        private int? aCTIVKINDID;
        public int? ACTIVKINDID { get => aCTIVKINDID;
            set
            {
                if (aCTIVKINDID == value)
                    return;
                
                var oldValue = ACTIVKINDID;
                aCTIVKINDID = value;
                OnPropertyChanged(nameof(ACTIVKINDID), oldValue, ACTIVKINDID);
            }
        }

        private int? eCOSECTORID;
        public int? ECOSECTORID { get => eCOSECTORID;
            set
            {
                if (eCOSECTORID == value)
                    return;
                
                var oldValue = ECOSECTORID;
                eCOSECTORID = value;
                OnPropertyChanged(nameof(ECOSECTORID), oldValue, ECOSECTORID);
            }
        }

        private string dICTCODE;
        public string DICTCODE { get => dICTCODE;
            set
            {
                if (dICTCODE == value)
                    return;
                
                var oldValue = DICTCODE;
                dICTCODE = value;
                OnPropertyChanged(nameof(DICTCODE), oldValue, DICTCODE);
            }
        }

        private string rEGIONID;
        /// <summary>
        /// Though named as an id, this is held as a string and never parsed, so "07" and "7" are
        /// distinct values and switching between them reports a change.
        /// </summary>
        public string REGIONID { get => rEGIONID;
            set
            {
                if (rEGIONID == value)
                    return;
                
                var oldValue = REGIONID;
                rEGIONID = value;
                OnPropertyChanged(nameof(REGIONID), oldValue, REGIONID);
            }
        }

        private string sNILS;
        /// <summary>
        /// Kept as a string like PERSNUMBER, so formatting differences alone make two values
        /// unequal and trigger a change.
        /// </summary>
        public string SNILS { get => sNILS;
            set
            {
                if (sNILS == value)
                    return;
                
                var oldValue = SNILS;
                sNILS = value;
                OnPropertyChanged(nameof(SNILS), oldValue, SNILS);
            }
        }

        private string cOMPANYID;
        public string COMPANYID { get => cOMPANYID;
            set
            {
                if (cOMPANYID == value)
                    return;
                
                var oldValue = COMPANYID;
                cOMPANYID = value;
                OnPropertyChanged(nameof(COMPANYID), oldValue, COMPANYID);
            }
        }

        private string fIRSTNAME;
        public string FIRSTNAME
        {
            get => fIRSTNAME; set
            {
                if (fIRSTNAME == value)
                    return;
                
                var oldValue = FIRSTNAME;
                fIRSTNAME = value;
                OnPropertyChanged(nameof(FIRSTNAME), oldValue, FIRSTNAME);
            }
        }

        /// <summary>
        /// Nothing in this class creates the child collections, so each stays null until a caller
        /// assigns one; code iterating this or any collection below must allow for null.
        /// </summary>
        private ObservableCollection<CLN_AVATARS> cLN_AVATARS;
        /// <summary>
        /// Collections are compared by reference. Assigning a different ObservableCollection with
        /// the same items still reports a change. Adding to or removing from the current collection
        /// never passes through this setter, so OnPropertyChanged is not called for those edits.
        /// </summary>
        public ObservableCollection<CLN_AVATARS> CLN_AVATARS { get => cLN_AVATARS;
            set
            {
                if (cLN_AVATARS == value)
                    return;
                
                var oldValue = CLN_AVATARS;
                cLN_AVATARS = value;
                OnPropertyChanged(nameof(CLN_AVATARS), oldValue, CLN_AVATARS);
            }
        }

        private ObservableCollection<CLN_PERSONS> cLN_PERSONS;
        /// <summary>
        /// The same reference comparison applies here and to every collection property that
        /// follows.
        /// </summary>
        public ObservableCollection<CLN_PERSONS> CLN_PERSONS { get => cLN_PERSONS;
            set
            {
                if (cLN_PERSONS == value)
                    return;
                
                var oldValue = CLN_PERSONS;
                cLN_PERSONS = value;
                OnPropertyChanged(nameof(CLN_PERSONS), oldValue, CLN_PERSONS);
            }
        }

        private ObservableCollection<CLN_FIRMS> cLN_FIRMS;
        public ObservableCollection<CLN_FIRMS> CLN_FIRMS { get => cLN_FIRMS;
            set
            {
                if (cLN_FIRMS == value)
                    return;
                
                var oldValue = CLN_FIRMS;
                cLN_FIRMS = value;
                OnPropertyChanged(nameof(CLN_FIRMS), oldValue, CLN_FIRMS);
            }
        }

        private ObservableCollection<CLN_DOCS> cLN_DOCS;
        public ObservableCollection<CLN_DOCS> CLN_DOCS { get => cLN_DOCS;
            set
            {
                if (cLN_DOCS == value)
                    return;
                
                var oldValue = CLN_DOCS;
                cLN_DOCS = value;
                OnPropertyChanged(nameof(CLN_DOCS), oldValue, CLN_DOCS);
            }
        }

        private ObservableCollection<CLN_ADDRS> cLN_ADDRS;
        public ObservableCollection<CLN_ADDRS> CLN_ADDRS { get => cLN_ADDRS;
            set
            {
                if (cLN_ADDRS == value)
                    return;
                
                var oldValue = CLN_ADDRS;
                cLN_ADDRS = value;
                OnPropertyChanged(nameof(CLN_ADDRS), oldValue, CLN_ADDRS);
            }
        }

        private ObservableCollection<CLN_CONTACTS> cLN_CONTACTS;
        public ObservableCollection<CLN_CONTACTS> CLN_CONTACTS { get => cLN_CONTACTS;
            set
            {
                if (cLN_CONTACTS == value)
                    return;
                
                var oldValue = CLN_CONTACTS;
                cLN_CONTACTS = value;
                OnPropertyChanged(nameof(CLN_CONTACTS), oldValue, CLN_CONTACTS);
            }
        }

        private ObservableCollection<CLN_RELATIONS> cLN_RELATIONS;
        public ObservableCollection<CLN_RELATIONS> CLN_RELATIONS { get => cLN_RELATIONS;
            set
            {
                if (cLN_RELATIONS == value)
                    return;
                
                var oldValue = CLN_RELATIONS;
                cLN_RELATIONS = value;
                OnPropertyChanged(nameof(CLN_RELATIONS), oldValue, CLN_RELATIONS);
            }
        }

        private ObservableCollection<CLN_AGENTDEAL> cLN_AGENTDEAL;
        public ObservableCollection<CLN_AGENTDEAL> CLN_AGENTDEAL { get => cLN_AGENTDEAL;
            set
            {
                if (cLN_AGENTDEAL == value)
                    return;
                
                var oldValue = CLN_AGENTDEAL;
                cLN_AGENTDEAL = value;
                OnPropertyChanged(nameof(CLN_AGENTDEAL), oldValue, CLN_AGENTDEAL);
            }
        }

        private ObservableCollection<CLN_ACCOUNTS> cLN_ACCOUNTS;
        /// <summary>
        /// Replacing this collection reports the old instance as oldValue, so a listener can still
        /// reach the items it held before the swap.
        /// </summary>
        public ObservableCollection<CLN_ACCOUNTS> CLN_ACCOUNTS { get => cLN_ACCOUNTS;
            set
            {
                if (cLN_ACCOUNTS == value)
                    return;
                
                var oldValue = CLN_ACCOUNTS;
                cLN_ACCOUNTS = value;
                OnPropertyChanged(nameof(CLN_ACCOUNTS), oldValue, CLN_ACCOUNTS);
            }
        }

        /// <summary>
        /// Only DEFAULTNAME feeds the caption; no other field affects it.
        /// </summary>
        public string GetCaption()
        {
            // Interpolation turns a null DEFAULTNAME into an empty string, giving the label
            // followed by two bare quotes. With DEFAULTNAME = "North" the result is the label, a
            // space, then North in double quotes. Quotes inside the name are not escaped and
            // appear as they are.
            return $"Клиент \"{DEFAULTNAME}\"";
        }
    }
}

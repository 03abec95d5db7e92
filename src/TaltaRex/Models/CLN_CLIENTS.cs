using TaltaRex.Models.BaseModels;
using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace TaltaRex.Models
{
    /// <summary>
    /// Client record. Every setter returns early when the value is unchanged, so a change
    /// notification always means a real change. The old value is captured before the field is
    /// written, so the notification carries both the previous and the new value.
    /// </summary>
    public class CLN_CLIENTS : AIS_OBJECT
    {
        private int? cLNTYPEID;
        public int? CLNTYPEID { get => cLNTYPEID;
            set
            {
                // For int? two nulls compare equal, so setting null over null raises nothing.
                // Changing between null and a number does notify.
                if (cLNTYPEID == value)
                    return;
                
                // This must be read before the field is assigned. Reading it afterwards would
                // report the new value as the old one.
                var oldValue = CLNTYPEID;
                cLNTYPEID = value;
                OnPropertyChanged(nameof(CLNTYPEID), oldValue, CLNTYPEID);
            }
        }

        private string dEFAULTNAME;
        public string DEFAULTNAME { get => dEFAULTNAME;
            set
            {
                // String == compares contents, not references. Assigning an equal string from a
                // fresh JSON parse raises no notification.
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

        /// <summary>
        /// Held as text, unlike the other identifiers here, which are int?. Comparisons are by
        /// string contents.
        /// </summary>
        private string rEGIONID;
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
        /// For the collection properties, == compares references. Assigning the same collection
        /// instance again raises nothing. Items added to or removed from the collection are not
        /// reported by this setter; only replacing the whole collection is.
        /// </summary>
        private ObservableCollection<CLN_AVATARS> c_a;
        public ObservableCollection<CLN_AVATARS> CLN_AVATARS { get => c_a;
            set
            {
                if (c_a == value)
                    return;
                
                // The old collection is passed on as it is, not copied. A listener that keeps it
                // sees any later changes made to that instance.
                var oldValue = CLN_AVATARS;
                c_a = value;
                OnPropertyChanged(nameof(CLN_AVATARS), oldValue, CLN_AVATARS);
            }
        }

        private ObservableCollection<CLN_PERSONS> c_p;
        public ObservableCollection<CLN_PERSONS> CLN_PERSONS { get => c_p;
            set
            {
                if (c_p == value)
                    return;
                
                var oldValue = CLN_PERSONS;
                c_p = value;
                OnPropertyChanged(nameof(CLN_PERSONS), oldValue, CLN_PERSONS);
            }
        }

        private ObservableCollection<CLN_FIRMS> c_f;
        public ObservableCollection<CLN_FIRMS> CLN_FIRMS { get => c_f;
            set
            {
                if (c_f == value)
                    return;
                
                var oldValue = CLN_FIRMS;
                c_f = value;
                OnPropertyChanged(nameof(CLN_FIRMS), oldValue, CLN_FIRMS);
            }
        }

        private ObservableCollection<CLN_DOCS> c_d;
        public ObservableCollection<CLN_DOCS> CLN_DOCS { get => c_d;
            set
            {
                if (c_d == value)
                    return;
                
                var oldValue = CLN_DOCS;
                c_d = value;
                OnPropertyChanged(nameof(CLN_DOCS), oldValue, CLN_DOCS);
            }
        }

        private ObservableCollection<CLN_ADDRS> c_add;
        public ObservableCollection<CLN_ADDRS> CLN_ADDRS { get => c_add;
            set
            {
                if (c_add == value)
                    return;
                
                var oldValue = CLN_ADDRS;
                c_add = value;
                OnPropertyChanged(nameof(CLN_ADDRS), oldValue, CLN_ADDRS);
            }
        }

        private ObservableCollection<CLN_CONTACTS> c_c;
        public ObservableCollection<CLN_CONTACTS> CLN_CONTACTS { get => c_c;
            set
            {
                if (c_c == value)
                    return;
                
                var oldValue = CLN_CONTACTS;
                c_c = value;
                OnPropertyChanged(nameof(CLN_CONTACTS), oldValue, CLN_CONTACTS);
            }
        }

        private ObservableCollection<CLN_RELATIONS> c_r;
        public ObservableCollection<CLN_RELATIONS> CLN_RELATIONS { get => c_r;
            set
            {
                if (c_r == value)
                    return;
                
                var oldValue = CLN_RELATIONS;
                c_r = value;
                OnPropertyChanged(nameof(CLN_RELATIONS), oldValue, CLN_RELATIONS);
            }
        }

        private ObservableCollection<CLN_AGENTDEAL> c_a_d;
        public ObservableCollection<CLN_AGENTDEAL> CLN_AGENTDEAL { get => c_a_d;
            set
            {
                if (c_a_d == value)
                    return;
                
                var oldValue = CLN_AGENTDEAL;
                c_a_d = value;
                OnPropertyChanged(nameof(CLN_AGENTDEAL), oldValue, CLN_AGENTDEAL);
            }
        }

        private ObservableCollection<CLN_ACCOUNTS> c_acc;
        public ObservableCollection<CLN_ACCOUNTS> CLN_ACCOUNTS { get => c_acc;
            set
            {
                if (c_acc == value)
                    return;
                
                var oldValue = CLN_ACCOUNTS;
                c_acc = value;
                OnPropertyChanged(nameof(CLN_ACCOUNTS), oldValue, CLN_ACCOUNTS);
            }
        }

        /// <summary>
        /// Builds the display title from DEFAULTNAME. A null or empty name still gives the fixed
        /// prefix with empty quotes, not null.
        /// </summary>
        public string GetCaption()
        {
            return $"Клиент \"{DEFAULTNAME}\"";
        }
    }
}

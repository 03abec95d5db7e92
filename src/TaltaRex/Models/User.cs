/*
 * Holds a user record on top of AIS_OBJECT: name, client, organisational and budget unit ids,
 * agency, security level, contact details, a client object, and lists of roles and grants. Every
 * setter skips unchanged values and otherwise reports old and new values through
 * OnPropertyChanged. HasRole and HasGrant answer access questions by searching the two lists, and
 * ToString gives a short label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaltaRex.Models.BaseModels;

namespace TaltaRex.Models
{
    public class User : AIS_OBJECT        
    {
        private string _NAME;
        public string NAME
        {
            get { return _NAME; }
            set { if (_NAME == value) return; OnPropertyChanged(nameof(NAME), _NAME, _NAME = value); }
        }

        private int? _CLNID;
        public int? CLNID
        {
            get { return _CLNID; }
            set { if (CLNID == value) return; OnPropertyChanged(nameof(CLNID), _CLNID, _CLNID = value); }
        }

        private int? _OUNITID;
        public int? OUNITID
        {
            get { return _OUNITID; }
            set { if (OUNITID == value) return; OnPropertyChanged(nameof(OUNITID), _OUNITID, _OUNITID = value); }
        }

        private int? _SECUR_LEVEL;
        public int? SECUR_LEVEL
        {
            get { return _SECUR_LEVEL; }
            set { if (SECUR_LEVEL == value) return; OnPropertyChanged(nameof(SECUR_LEVEL), _SECUR_LEVEL, _SECUR_LEVEL = value); }
        }

        private int? _AGENCYID;
        public int? AGENCYID
        {
            get { return _AGENCYID; }
            set { if (AGENCYID == value) return; OnPropertyChanged(nameof(AGENCYID), _AGENCYID, _AGENCYID = value); }
        }

        private string _AGENCY;
        public string AGENCY
        {
            get { return _AGENCY; }
            set { if (_AGENCY == value) return; OnPropertyChanged(nameof(AGENCY), _AGENCY, _AGENCY = value); }
        }

        //Id Организационной единицы бюджета
        private int? _BDGUNITID;
        public int? BDGUNITID
        {
            get { return _BDGUNITID; }
            set { if (BDGUNITID == value) return; OnPropertyChanged(nameof(BDGUNITID), _BDGUNITID, _BDGUNITID = value); }
        }

        //Организационная единица бюджета
        private string _BDGUNIT;
        public string BDGUNIT
        {
            get { return _BDGUNIT; }
            set { if (_BDGUNIT == value) return; OnPropertyChanged(nameof(BDGUNIT), _BDGUNIT, _BDGUNIT = value); }
        }

        private string _MAIL;
        public string MAIL
        {
            get { return _MAIL; }
            set { if (_MAIL == value) return; OnPropertyChanged(nameof(MAIL), _MAIL, _MAIL = value); }
        }

        private string _MOBILE;
        public string MOBILE
        {
            get { return _MOBILE; }
            set { if (_MOBILE == value) return; OnPropertyChanged(nameof(MOBILE), _MOBILE, _MOBILE = value); }
        }

        private List<ROLE> _ROLES;
        public List<ROLE> ROLES
        {
            get { return _ROLES; }
            // The list setter compares references, so adding or removing items in the current list
            // raises no change notification; only assigning a different list instance does.
            set { if (ROLES == value) return; OnPropertyChanged(nameof(ROLES), _ROLES, _ROLES = value); }
        }

        private List<GRANT> _GRANTS;
        public List<GRANT> GRANTS
        {
            get { return _GRANTS; }
            set { if (GRANTS == value) return; OnPropertyChanged(nameof(GRANTS), _GRANTS, _GRANTS = value); }
        }

        private CLN_CLIENTS _CLN;
        public CLN_CLIENTS CLN
        {
            get { return _CLN; }
            set { if (_CLN == value) return; OnPropertyChanged(nameof(CLN), _CLN, _CLN = value); }
        }

        /// <summary>
        /// Scans ROLES for the first role whose NAME matches, ignoring case under the current
        /// culture; for example, "Admin" matches a role named "admin". ROLES must be non-null,
        /// since FirstOrDefault throws on a null source. A null aRoleName matches only a role whose
        /// NAME is also null.
        /// </summary>
        public bool HasRole(string aRoleName)
        {
            return ROLES.FirstOrDefault(role => string.Equals(role.NAME, aRoleName, StringComparison.CurrentCultureIgnoreCase)) != null;
        }

        /// <summary>
        /// Both names must match within the same grant; a grant with the right module but another
        /// grant name does not count. GRANTS must be non-null, and case is ignored under the
        /// current culture.
        /// </summary>
        public bool HasGrant(string aModuleName, string aGrantName)
        {
            return GRANTS.FirstOrDefault(grant => string.Equals(grant.MODNAME, aModuleName, StringComparison.CurrentCultureIgnoreCase) &&
                                                  string.Equals(grant.GRANTNAME, aGrantName, StringComparison.CurrentCultureIgnoreCase)) != null;
        }
        /// <summary>
        /// Formats as NAME followed by ID in parentheses; for example, NAME "ops" with ID 7 gives
        /// "ops(7)", and a null NAME gives "(7)".
        /// </summary>
        public override string ToString()
        {
            return $"{NAME}({ID})";
        }
        
    }
}

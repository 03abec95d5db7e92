/*
 * Data models for modules, grants and roles, and for the links between users, roles and grants.
 * Every property setter follows one pattern: it compares the incoming value with the current one,
 * stores it only if they differ, and passes the property name with the old and new values to
 * OnPropertyChanged from the base type. ID properties and object references use separate fields,
 * so setting MODID or ROLEID leaves ADM_MODULES or ADM_ROLES as they were, and nothing here keeps
 * them in step.
 */
using TaltaRex.Models.BaseModels;
using System.Collections.Generic;

namespace TaltaRex.Models
{
    public class ADM_MODULE : AIS_NAME_NOTE
    {

        private int? Active;
        public int? ACTIVE
        {
            get { return Active; }
            set
            {
                // For nullable ints, Equals treats null and null as equal and two boxed 3s as
                // equal, so assigning the same value again raises no notification.
                if (!Equals(ACTIVE, value))
                {
                    var OldValue = ACTIVE;
                    Active = value;
                    // NewValue is read back through the getter after the store, so the
                    // notification carries what the property now returns.
                    var NewValue = ACTIVE;
                    OnPropertyChanged(nameof(ACTIVE), OldValue, NewValue);
                }
            }
        }
    }

    /// <summary>
    /// A grant refers to a module both by MODID and by an optional ADM_MODULE object; the two are
    /// set independently.
    /// </summary>
    public class ADM_GRANT : AIS_NAME_NOTE
    {

        private int? Active;
        public int? ACTIVE
        {
            get { return Active; }
            set
            {
                if (!Equals(ACTIVE, value))
                {
                    var OldValue = ACTIVE;
                    Active = value;
                    var NewValue = ACTIVE;
                    OnPropertyChanged(nameof(ACTIVE), OldValue, NewValue);
                }
            }
        }
        private int? Modid;
        public int? MODID
        {
            get { return Modid; }
            set
            {
                if (!Equals(MODID, value))
                {
                    var OldValue = MODID;
                    Modid = value;
                    var NewValue = MODID;
                    OnPropertyChanged(nameof(MODID), OldValue, NewValue);
                }
            }
        }
        private ADM_MODULE Modules;
        public ADM_MODULE ADM_MODULES
        {
            get { return Modules; }
            set
            {
                // This compares the backing field instead of the property, which gives the same
                // result because the getter returns the field unchanged.
                if (!Equals(Modules, value))
                {
                    var OldValue = Modules;
                    Modules = value;
                    var NewValue = Modules;
                    OnPropertyChanged(nameof(ADM_MODULES), OldValue, NewValue);
                }
            }
        }
    }

    /// <summary>
    /// Adds no members to its base type.
    /// </summary>
    public class ADM_ROLE : AIS_NAME_NOTE
    {

    }

    /// <summary>
    /// Link row pairing ROLEID with GRANTID by ID only, with no object references.
    /// </summary>
    public class ADM_ROLEGRANT : AIS_OBJECT
    {
        private int? Roleid;
        public int? ROLEID
        {
            get { return Roleid; }
            set
            {
                if (!Equals(ROLEID, value))
                {
                    var OldValue = ROLEID;
                    Roleid = value;
                    var NewValue = ROLEID;
                    OnPropertyChanged(nameof(ROLEID), OldValue, NewValue);
                }
            }
        }
        private int? Grantid;
        public int? GRANTID
        {
            get { return Grantid; }
            set
            {
                if (!Equals(GRANTID, value))
                {
                    var OldValue = GRANTID;
                    Grantid = value;
                    var NewValue = GRANTID;
                    OnPropertyChanged(nameof(GRANTID), OldValue, NewValue);
                }
            }
        }
    }

    /// <summary>
    /// Links a user to a role by ID and can also hold the role object and a list of role–grant
    /// links.
    /// </summary>
    public class ADM_USERROLE : AIS_OBJECT
    {
        private int? Userid;
        public int? USERID
        {
            get { return Userid; }
            set
            {
                if (!Equals(USERID, value))
                {
                    var OldValue = USERID;
                    Userid = value;
                    var NewValue = USERID;
                    OnPropertyChanged(nameof(USERID), OldValue, NewValue);
                }
            }
        }
        private int? Roleid;
        public int? ROLEID
        {
            get { return Roleid; }
            set
            {
                if (!Equals(ROLEID, value))
                {
                    var OldValue = ROLEID;
                    Roleid = value;
                    var NewValue = ROLEID;
                    OnPropertyChanged(nameof(ROLEID), OldValue, NewValue);
                }
            }
        }
        private ADM_ROLE Roles;
        public ADM_ROLE ADM_ROLES
        {
            get { return Roles; }
            set
            {
                if (!Equals(Roles, value))
                {
                    var OldValue = Roles;
                    Roles = value;
                    var NewValue = Roles;
                    OnPropertyChanged(nameof(ADM_ROLES), OldValue, NewValue);
                }
            }
        }
        private List<ADM_ROLEGRANT> Rolegrants;
        public List<ADM_ROLEGRANT> ADM_ROLEGRANTS
        {
            get { return Rolegrants; }
            set
            {
                // A List is compared by reference, so assigning a new list with the same items
                // still notifies. Adding to or removing from the current list goes through no
                // setter and notifies nothing.
                if (!Equals(ADM_ROLEGRANTS, value))
                {
                    var OldValue = Rolegrants;
                    Rolegrants = value;
                    var NewValue = Rolegrants;
                    OnPropertyChanged(nameof(ADM_ROLEGRANTS), OldValue, NewValue);
                }
            }
        }
    }
}

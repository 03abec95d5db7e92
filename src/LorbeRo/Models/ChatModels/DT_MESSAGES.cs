/*
 * Maps a chat content type enum to and from integer ids, and defines a data object that holds one
 * message's fields. Those fields are the creation time, USERID and CLNID, a type id, text, full
 * and thumbnail bytes, a file name, six optional TO_ ids and a sender name. Each property setter
 * compares the incoming value with the current one. Only when the two differ does it store the
 * value and call the inherited OnPropertyChanged with the property name and the old and new
 * values. Unknown enum values and unknown ids both fall back to Text, so the two mapping methods
 * round-trip only the three listed cases.
 */
using System;
using TaltaRex.Models.BaseModels;

namespace LorbeRo.Models.ChatModels
{
    /// <summary>
    /// The two switches below must stay in step, so that FromId(GetId(x)) returns x for Text, Image
    /// and File.
    /// </summary>
    public static class ChatMessageContentTypeHelper
    {
        /// <summary>
        /// Get the ContentTypeId of the enum value
        /// </summary>
        public static int GetId(this ChatMessageContentType type)
        {
            // Because it is an extension method, callers can write type.GetId(). Text gives 1,
            // Image gives 2 and File gives 3.
            switch (type)
            {
                case ChatMessageContentType.Text:
                    return 1;
                case ChatMessageContentType.Image:
                    return 2;
                case ChatMessageContentType.File:
                    return 3;
                // Any other enum value, such as one cast from an int outside the declared members,
                // is reported as 1. That is the same id as Text, so the two cannot be told apart
                // afterwards.
                default:
                    return 1;
            }
        }

        public static ChatMessageContentType FromId(int id)
        {
            // FromId is the inverse of GetId: FromId(2) returns Image and FromId(3) returns File.
            // It is not an extension method.
            switch (id)
            {
                case 1:
                    return ChatMessageContentType.Text;
                case 2:
                    return ChatMessageContentType.Image;
                case 3:
                    return ChatMessageContentType.File;
                // Zero, negative and all other unlisted ids yield Text rather than an exception;
                // for example, FromId(0) and FromId(7) both return Text.
                default:
                    return ChatMessageContentType.Text;
            }
        }
    }

    public class DT_MESSAGES : AIS_OBJECT
    {
        /// <summary>
        /// The backing fields start as default(DateTime) or null and are private, so every change
        /// passes through the compare-and-notify setters below.
        /// </summary>
        private System.DateTime createDate;
        private System.Nullable<int> userId;
        private System.Nullable<int> clnId;
        private System.Nullable<int> typeId;
        private string text;
        private byte[] fullBytes;
        private byte[] thumbBytes;
        private string fileName;
        private System.Nullable<int> toUserId;
        private System.Nullable<int> toUnitId;
        private System.Nullable<int> toRegionId;
        private System.Nullable<int> toCompanyId;
        private System.Nullable<int> toGroupId;
        private System.Nullable<int> toClnId;
        private string senderName;

        public System.DateTime CREATE_DATE
        {
            get
            {
                return this.createDate;
            }
            set
            {
                // DateTime.Equals compares only Ticks. A value that differs just in Kind, Local
                // versus Utc at the same tick count, is treated as unchanged: it is neither stored
                // nor announced.
                if ((System.DateTime.Equals(this.createDate, value) != true))
                {
                    // The old value is read before the field is overwritten; reading it afterwards
                    // would make oldValue equal newValue.
                    object oldValue = this.CREATE_DATE;
                    this.createDate = value;
                    object newValue = this.CREATE_DATE;
                    OnPropertyChanged("CREATE_DATE", oldValue, newValue);
                }
            }
        }

        public System.Nullable<int> USERID
        {
            get
            {
                return this.userId;
            }
            set
            {
                // Nullable.Equals treats two nulls as equal and null versus a number as different.
                // For example, null to 5 notifies, while null to null does not.
                if ((System.Nullable.Equals(this.USERID, value) != true))
                {
                    // Boxing a null int? yields a null object, so OnPropertyChanged receives null
                    // for an empty old or new value.
                    object oldValue = this.USERID;
                    this.userId = value;
                    object newValue = this.USERID;
                    OnPropertyChanged("USERID", oldValue, newValue);
                }
            }
        }

        public System.Nullable<int> CLNID
        {
            get
            {
                return this.clnId;
            }
            set
            {
                if ((System.Nullable.Equals(this.CLNID, value) != true))
                {
                    object oldValue = this.CLNID;
                    this.clnId = value;
                    object newValue = this.CLNID;
                    OnPropertyChanged("CLNID", oldValue, newValue);
                }
            }
        }

        public System.Nullable<int> TYPEID
        {
            get
            {
                return this.typeId;
            }
            set
            {
                if ((System.Nullable.Equals(this.TYPEID, value) != true))
                {
                    object oldValue = this.TYPEID;
                    this.typeId = value;
                    object newValue = this.TYPEID;
                    OnPropertyChanged("TYPEID", oldValue, newValue);
                }
            }
        }

        public string TEXT
        {
            get
            {
                return this.text;
            }
            set
            {
                // The comparison is ordinal, so case-sensitive and culture-independent. "abc" to
                // "ABC" counts as a change, and so does null to an empty string, while null to
                // null does not.
                if ((System.String.Equals(this.text, value, StringComparison.Ordinal) != true))
                {
                    object oldValue = this.TEXT;
                    this.text = value;
                    object newValue = this.TEXT;
                    OnPropertyChanged("TEXT", oldValue, newValue);
                }
            }
        }

        public byte[] FULL_BYTES
        {
            get
            {
                return this.fullBytes;
            }
            set
            {
                // Object.Equals on arrays compares references, not contents. Assigning a new array
                // with identical bytes still notifies, while editing the current array in place
                // notifies nothing, since the setter never runs.
                if ((System.Object.Equals(this.FULL_BYTES, value) != true))
                {
                    object oldValue = this.FULL_BYTES;
                    this.fullBytes = value;
                    object newValue = this.FULL_BYTES;
                    OnPropertyChanged("FULL_BYTES", oldValue, newValue);
                }
            }
        }

        public byte[] THUMB_BYTES
        {
            get
            {
                return this.thumbBytes;
            }
            set
            {
                // This uses the same reference check as FULL_BYTES. The field keeps the caller's
                // array instance, so the caller's later edits show through this property without a
                // notification.
                if ((System.Object.Equals(this.THUMB_BYTES, value) != true))
                {
                    object oldValue = this.THUMB_BYTES;
                    this.thumbBytes = value;
                    object newValue = this.THUMB_BYTES;
                    OnPropertyChanged("THUMB_BYTES", oldValue, newValue);
                }
            }
        }

        public string FILENAME
        {
            get
            {
                return this.fileName;
            }
            set
            {
                // This is the same ordinal check as TEXT, so a null and an empty file name count
                // as different values.
                if ((System.String.Equals(this.fileName, value, StringComparison.Ordinal) != true))
                {
                    object oldValue = this.FILENAME;
                    this.fileName = value;
                    object newValue = this.FILENAME;
                    OnPropertyChanged("FILENAME", oldValue, newValue);
                }
            }
        }

        public System.Nullable<int> TO_USERID
        {
            get
            {
                return this.toUserId;
            }
            set
            {
                // The six TO_ setters are independent: nothing here requires any particular one,
                // or only one, of them to be set.
                if ((System.Nullable.Equals(this.TO_USERID, value) != true))
                {
                    object oldValue = this.TO_USERID;
                    this.toUserId = value;
                    object newValue = this.TO_USERID;
                    OnPropertyChanged("TO_USERID", oldValue, newValue);
                }
            }
        }

        public System.Nullable<int> TO_UNITID
        {
            get
            {
                return this.toUnitId;
            }
            set
            {
                if ((System.Nullable.Equals(this.TO_UNITID, value) != true))
                {
                    object oldValue = this.TO_UNITID;
                    this.toUnitId = value;
                    object newValue = this.TO_UNITID;
                    OnPropertyChanged("TO_UNITID", oldValue, newValue);
                }
            }
        }

        public System.Nullable<int> TO_REGIONID
        {
            get
            {
                return this.toRegionId;
            }
            set
            {
                if ((System.Nullable.Equals(this.TO_REGIONID, value) != true))
                {
                    object oldValue = this.TO_REGIONID;
                    this.toRegionId = value;
                    object newValue = this.TO_REGIONID;
                    OnPropertyChanged("TO_REGIONID", oldValue, newValue);
                }
            }
        }

        public System.Nullable<int> TO_COMPANYID
        {
            get
            {
                return this.toCompanyId;
            }
            set
            {
                if ((System.Nullable.Equals(this.TO_COMPANYID, value) != true))
                {
                    object oldValue = this.TO_COMPANYID;
                    this.toCompanyId = value;
                    object newValue = this.TO_COMPANYID;
                    OnPropertyChanged("TO_COMPANYID", oldValue, newValue);
                }
            }
        }

        public System.Nullable<int> TO_GROUPID
        {
            get
            {
                return this.toGroupId;
            }
            set
            {
                if ((System.Nullable.Equals(this.TO_GROUPID, value) != true))
                {
                    object oldValue = this.TO_GROUPID;
                    this.toGroupId = value;
                    object newValue = this.TO_GROUPID;
                    OnPropertyChanged("TO_GROUPID", oldValue, newValue);
                }
            }
        }

        public System.Nullable<int> TO_CLNID
        {
            get
            {
                return this.toClnId;
            }
            set
            {
                if ((System.Nullable.Equals(this.TO_CLNID, value) != true))
                {
                    object oldValue = this.TO_CLNID;
                    this.toClnId = value;
                    object newValue = this.TO_CLNID;
                    OnPropertyChanged("TO_CLNID", oldValue, newValue);
                }
            }
        }

        public string SENDER_NAME
        {
            get
            {
                return this.senderName;
            }
            set
            {
                // The comparison is ordinal, as in TEXT and FILENAME, so a difference in case or
                // trailing spaces counts as a change.
                if ((System.String.Equals(this.senderName, value, StringComparison.Ordinal) != true))
                {
                    object oldValue = this.SENDER_NAME;
                    this.senderName = value;
                    object newValue = this.SENDER_NAME;
                    OnPropertyChanged("SENDER_NAME", oldValue, newValue);
                }
            }
        }
    }

}

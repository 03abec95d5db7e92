using System;
using System.Collections.Generic;
using TaltaRex.Models.BaseModels;
using TaltaRex.Models.DocModels;
using Newtonsoft.Json;

namespace TaltaRex.Models.TaskModels
{
    /// <summary>
    /// Every setter here follows one pattern: it returns early when the value is unchanged, reads
    /// the old values of any derived properties, assigns the field, and only then raises
    /// notifications. Derived flags are raised before the raw property. The old values must be read
    /// before the assignment, or old and new in the notification would match. Always assign through
    /// the properties. Writing a field directly raises nothing, and the derived values (Fio, Blank,
    /// HasBlank, CanTask, CanActivate, HasINFO3, HasPhone) would then change with no notification.
    /// </summary>
    public class DocInfo : AIS_OBJECT
    {
        /// <summary>
        /// Fio joins the three parts with single spaces, and a null part becomes empty. For
        /// example, FAM "A", IM null and OT "B" give "A  B", and all three null give "  ".
        /// string.Equals is ordinal and case-sensitive, and null differs from "", so changing null
        /// to "" raises a notification.
        /// </summary>
        string fam, im, ot;
        /// <summary>
        /// When no value is set, the date stays at DateTime's default, MinValue. DateTime.Equals
        /// compares ticks only, so a value that differs only in Kind is treated as unchanged and
        /// raises nothing.
        /// </summary>
        DateTime dr;
        string npolis, enp, box;
        /// <summary>
        /// Task is excluded from JSON, so it is null after deserialization until it is assigned
        /// again. The object.Equals check is by reference unless DocTask overrides Equals.
        /// </summary>
        DocTask task;
        string productId;
        /// <summary>
        /// CanTask and CanActivate are true only when the raw value is exactly 1. Any other value,
        /// such as 2 or -1, gives false.
        /// </summary>
        int canTask, canActivate;
        /// <summary>
        /// HasBlank checks with IsNullOrWhiteSpace rather than IsNullOrEmpty because Blank always
        /// contains the joining space. With both parts null, Blank is " ". That is not empty, but
        /// it counts as whitespace, so HasBlank is false. HasINFO3 and HasPhone use IsNullOrEmpty
        /// instead, so an INFO3 or HOLDER_PHONE of "  " still counts as having a value.
        /// </summary>
        string productName, holderId, holderName, persInn, objectName, blankSeria, blankNo, info1, info2, info3, holderPhone, holderMail, agentId, agentName, cmsAgentId, cmsAgentName;
        DateTime signDate;
        /// <summary>
        /// The validity dates are kept and compared as raw strings, not parsed. Two spellings of
        /// the same date count as a change.
        /// </summary>
        string state, stateName, actualFrom, actualTill, vlt;
        /// <summary>
        /// The check uses exact double equality. Because NaN never equals itself, assigning NaN
        /// raises a notification every time, even when the value is already NaN.
        /// </summary>
        double insSum;
        string docType, cancelRsn, cancelDate, agency, mainAgency;
        /// <summary>
        /// UNDWR is compared with Equals, which for List is reference identity. Adding or removing
        /// items in the existing list raises nothing. To notify, assign a new list instance.
        /// </summary>
        List<DocUndwr> undwr;

        /// <summary>
        /// Surname of ADMIN HOLDER
        /// </summary>
        public string FAM { get => fam; set { if (string.Equals(fam, value)) return; var oldValue = FAM; var oldFio = Fio; fam = value; OnPropertyChanged(nameof(Fio), oldFio, Fio); OnPropertyChanged(nameof(FAM), oldValue, FAM); } }
        /// <summary>
        /// Name of ADMIN HOLDER
        /// </summary>
        public string IM { get => im; set { if (string.Equals(im, value)) return; var oldValue = IM; var oldFio = Fio; im = value; OnPropertyChanged(nameof(Fio), oldFio, Fio); OnPropertyChanged(nameof(IM), oldValue, IM); } }
        /// <summary>
        /// To name of ADMIN HOLDER
        /// </summary>
        public string OT { get => ot; set { if (string.Equals(ot, value)) return; var oldValue = OT; var oldFio = Fio; ot = value; OnPropertyChanged(nameof(Fio), oldFio, Fio); OnPropertyChanged(nameof(OT), oldValue, OT); } }
        /// <summary>
        /// Birt date of ADMIN HOLDER
        /// </summary>
        public DateTime DR { get => dr; set { if (DateTime.Equals(dr, value)) return; var old = dr; dr = value; OnPropertyChanged(nameof(DR), old, DR); } }
        /// <summary>
        /// NPOLIS document in system
        /// </summary>
        public string NPOLIS { get => npolis; set { if (string.Equals(npolis, value)) return; var old = npolis; npolis = value; OnPropertyChanged(nameof(NPOLIS), old, NPOLIS); } }
        /// <summary>
        /// ENP
        /// </summary>
        public string ENP { get => enp; set { if (string.Equals(enp, value)) return; var old = enp; enp = value; OnPropertyChanged(nameof(ENP), old, ENP); } }
        /// <summary>
        /// Product filter
        /// </summary>
        public string BOX { get => box; set { if (string.Equals(box, value)) return; var old = box; box = value; OnPropertyChanged(nameof(BOX), old, BOX); } }

        /// <summary>
        /// Fio of ADMIN HOLDER
        /// </summary>
        [JsonIgnore]
        public string Fio => FAM + " " + IM + " " + OT;
        /// <summary>
        /// Parent task
        /// </summary>
        [JsonIgnore]
        public DocTask Task { get => task; set { if (Equals(task, value)) return; var old = task; task = value; OnPropertyChanged(nameof(Task), old, Task); } }
        /// <summary>
        /// PRODUCT_ID
        /// </summary>
        public string PRODUCT_ID { get => productId; set { if (string.Equals(productId, value)) return; var old = productId; productId = value; OnPropertyChanged(nameof(PRODUCT_ID), old, PRODUCT_ID); } }
        /// <summary>
        /// TASK flags
        /// </summary>
        public int CAN_TASK { get => canTask; set { if (canTask == value) return; var oldValue = CAN_TASK; var oldCanTask = CanTask; canTask = value; OnPropertyChanged(nameof(CanTask), oldCanTask, CanTask); OnPropertyChanged(nameof(CAN_TASK), oldValue, CAN_TASK); } }
        /// <summary>
        /// SIGN flags
        /// </summary>
        public int CAN_ACTIVATE { get => canActivate; set { if (canActivate == value) return; var oldValue = CAN_ACTIVATE; var oldCanActivate = CanActivate; canActivate = value; OnPropertyChanged(nameof(CanActivate), oldCanActivate, CanActivate); OnPropertyChanged(nameof(CAN_ACTIVATE), oldValue, CAN_ACTIVATE); } }
        /// <summary>
        /// PRODUCT_NAME the name of the insurance product
        /// </summary>
        public string PRODUCT_NAME { get => productName; set { if (string.Equals(productName, value)) return; var old = productName; productName = value; OnPropertyChanged(nameof(PRODUCT_NAME), old, PRODUCT_NAME); } }
        /// <summary>
        /// HOLDER_ID applicant code
        /// </summary>
        public string HOLDER_ID { get => holderId; set { if (string.Equals(holderId, value)) return; var old = holderId; holderId = value; OnPropertyChanged(nameof(HOLDER_ID), old, HOLDER_ID); } }
        /// <summary>
        /// HOLDER_NAME the applicant's surname
        /// </summary>
        public string HOLDER_NAME { get => holderName; set { if (string.Equals(holderName, value)) return; var old = holderName; holderName = value; OnPropertyChanged(nameof(HOLDER_NAME), old, HOLDER_NAME); } }
        /// <summary>
        /// PERS_INN applicant's INN
        /// </summary>
        public string PERS_INN { get => persInn; set { if (string.Equals(persInn, value)) return; var old = persInn; persInn = value; OnPropertyChanged(nameof(PERS_INN), old, PERS_INN); } }
        /// <summary>
        /// OBJECT_NAME insurance premium
        /// </summary>
        public string OBJECT_NAME { get => objectName; set { if (string.Equals(objectName, value)) return; var old = objectName; objectName = value; OnPropertyChanged(nameof(OBJECT_NAME), old, OBJECT_NAME); } }
        /// <summary>
        /// BLANKSERIA
        /// </summary>
        public string BLANKSERIA { get => blankSeria; set { if (string.Equals(blankSeria, value)) return; var oldValue = BLANKSERIA; var oldBlank = Blank; var oldHasBlank = HasBlank; blankSeria = value; OnPropertyChanged(nameof(Blank), oldBlank, Blank); OnPropertyChanged(nameof(HasBlank), oldHasBlank, HasBlank); OnPropertyChanged(nameof(BLANKSERIA), oldValue, BLANKSERIA); } }
        /// <summary>
        /// BLANKNO
        /// </summary>
        public string BLANKNO { get => blankNo; set { if (string.Equals(blankNo, value)) return; var oldValue = BLANKNO; var oldBlank = Blank; var oldHasBlank = HasBlank; blankNo = value; OnPropertyChanged(nameof(Blank), oldBlank, Blank); OnPropertyChanged(nameof(HasBlank), oldHasBlank, HasBlank); OnPropertyChanged(nameof(BLANKNO), oldValue, BLANKNO); } }
        /// <summary>
        /// informational field
        /// </summary>
        public string INFO1 { get => info1; set { if (string.Equals(info1, value)) return; var old = info1; info1 = value; OnPropertyChanged(nameof(INFO1), old, INFO1); } }
        /// <summary>
        /// informational field
        /// </summary>
        public string INFO2 { get => info2; set { if (string.Equals(info2, value)) return; var old = info2; info2 = value; OnPropertyChanged(nameof(INFO2), old, INFO2); } }
        /// <summary>
        /// informational field
        /// </summary>
        public string INFO3 { get => info3; set { if (string.Equals(info3, value)) return; var oldValue = INFO3; var oldHasINFO3 = HasINFO3; info3 = value; OnPropertyChanged(nameof(HasINFO3), oldHasINFO3, HasINFO3); OnPropertyChanged(nameof(INFO3), oldValue, INFO3); } }
        /// <summary>
        /// HOLDER_PHONE the applicant's phone number
        /// </summary>
        public string HOLDER_PHONE { get => holderPhone; set { if (string.Equals(holderPhone, value)) return; var oldValue = HOLDER_PHONE; var oldHasPhone = HasPhone; holderPhone = value; OnPropertyChanged(nameof(HasPhone), oldHasPhone, HasPhone); OnPropertyChanged(nameof(HOLDER_PHONE), oldValue, HOLDER_PHONE); } }
        /// <summary>
        /// HOLDER_MAIL applicant's email
        /// </summary>
        public string HOLDER_MAIL { get => holderMail; set { if (string.Equals(holderMail, value)) return; var old = holderMail; holderMail = value; OnPropertyChanged(nameof(HOLDER_MAIL), old, HOLDER_MAIL); } }
        /// <summary>
        /// AGENTID agent's FENDABEX code
        /// </summary>
        public string AGENTID { get => agentId; set { if (string.Equals(agentId, value)) return; var old = agentId; agentId = value; OnPropertyChanged(nameof(AGENTID), old, AGENTID); } }
        /// <summary>
        /// AGENT_NAME the name of the agent
        /// </summary>
        public string AGENT_NAME { get => agentName; set { if (string.Equals(agentName, value)) return; var old = agentName; agentName = value; OnPropertyChanged(nameof(AGENT_NAME), old, AGENT_NAME); } }
        /// <summary>
        /// CMSAGENTID dealer GCS code
        /// </summary>
        public string CMSAGENTID { get => cmsAgentId; set { if (string.Equals(cmsAgentId, value)) return; var old = cmsAgentId; cmsAgentId = value; OnPropertyChanged(nameof(CMSAGENTID), old, CMSAGENTID); } }
        /// <summary>
        /// CMSAGENT_NAME the name of the dealer GFS
        /// </summary>
        public string CMSAGENT_NAME { get => cmsAgentName; set { if (string.Equals(cmsAgentName, value)) return; var old = cmsAgentName; cmsAgentName = value; OnPropertyChanged(nameof(CMSAGENT_NAME), old, CMSAGENT_NAME); } }
        /// <summary>
        /// SIGNDATE document signing date
        /// </summary>
        public DateTime SIGNDATE { get => signDate; set { if (DateTime.Equals(signDate, value)) return; var old = signDate; signDate = value; OnPropertyChanged(nameof(SIGNDATE), old, SIGNDATE); } }
        /// <summary>
        /// STATE - service status code
        /// </summary>
        public string STATE { get => state; set { if (string.Equals(state, value)) return; var old = state; state = value; OnPropertyChanged(nameof(STATE), old, STATE); } }
        /// <summary>
        /// STATE_NAME - service status value
        /// </summary>
        public string STATE_NAME { get => stateName; set { if (string.Equals(stateName, value)) return; var old = stateName; stateName = value; OnPropertyChanged(nameof(STATE_NAME), old, STATE_NAME); } }
        /// <summary>
        /// ACTUALFROM the beginning of the policy's validity period
        /// </summary>
        public string ACTUALFROM { get => actualFrom; set { if (string.Equals(actualFrom, value)) return; var old = actualFrom; actualFrom = value; OnPropertyChanged(nameof(ACTUALFROM), old, ACTUALFROM); } }
        /// <summary>
        /// ACTUALTILL end of the policy's validity period
        /// </summary>
        public string ACTUALTILL { get => actualTill; set { if (string.Equals(actualTill, value)) return; var old = actualTill; actualTill = value; OnPropertyChanged(nameof(ACTUALTILL), old, ACTUALTILL); } }
        /// <summary>
        /// VLT currency
        /// </summary>
        public string VLT { get => vlt; set { if (string.Equals(vlt, value)) return; var old = vlt; vlt = value; OnPropertyChanged(nameof(VLT), old, VLT); } }
        /// <summary>
        /// INSSUM insurance amount
        /// </summary>
        public double INSSUM { get => insSum; set { if (insSum == value) return; var old = insSum; insSum = value; OnPropertyChanged(nameof(INSSUM), old, INSSUM); } }
        /// <summary>
        /// DOCTYPE document type
        /// </summary>
        public string DOCTYPE { get => docType; set { if (string.Equals(docType, value)) return; var old = docType; docType = value; OnPropertyChanged(nameof(DOCTYPE), old, DOCTYPE); } }
        /// <summary>
        /// CANCELRSN is the reason for cancellation
        /// </summary>
        public string CANCELRSN { get => cancelRsn; set { if (string.Equals(cancelRsn, value)) return; var old = cancelRsn; cancelRsn = value; OnPropertyChanged(nameof(CANCELRSN), old, CANCELRSN); } }
        /// <summary>
        /// CANCELDATE cancellation date
        /// </summary>
        public string CANCELDATE { get => cancelDate; set { if (string.Equals(cancelDate, value)) return; var old = cancelDate; cancelDate = value; OnPropertyChanged(nameof(CANCELDATE), old, CANCELDATE); } }
        /// <summary>
        /// AGENCY branch code
        /// </summary>
        public string AGENCY { get => agency; set { if (string.Equals(agency, value)) return; var old = agency; agency = value; OnPropertyChanged(nameof(AGENCY), old, AGENCY); } }
        /// <summary>
        /// The name of the branch
        /// </summary>
        public string MAIN_AGENCY { get => mainAgency; set { if (string.Equals(mainAgency, value)) return; var old = mainAgency; mainAgency = value; OnPropertyChanged(nameof(MAIN_AGENCY), old, MAIN_AGENCY); } }
        /// <summary>
        /// List of underwriters
        /// </summary>
        public List<DocUndwr> UNDWR { get => undwr; set { if (Equals(UNDWR, value)) return; var old = undwr; undwr = value; OnPropertyChanged(nameof(UNDWR), old, UNDWR); } }
        /// <summary>
        /// Formatted form
        /// </summary>
        [JsonIgnore]
        public string Blank => BLANKSERIA + " " + BLANKNO;
        /// <summary>
        /// Flag that the document can be opened for inspection
        /// </summary>
        [JsonIgnore]
        public bool CanTask => CAN_TASK == 1;
        /// <summary>
        /// Flag indicating that the document can be completed
        /// </summary>
        [JsonIgnore]
        public bool CanActivate => CAN_ACTIVATE == 1;
        /// <summary>
        /// Flag that INFO3 has a value
        /// </summary>
        [JsonIgnore]
        public bool HasINFO3 => !string.IsNullOrEmpty(INFO3);
        /// <summary>
        /// Flag that BLANK has a value
        /// </summary>
        [JsonIgnore]
        public bool HasBlank => !string.IsNullOrWhiteSpace(Blank);
        /// <summary>
        /// Has a flag for the phone number
        /// </summary>
        [JsonIgnore]
        public bool HasPhone => !string.IsNullOrEmpty(HOLDER_PHONE);
    }
}

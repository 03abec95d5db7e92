using System;
using System.Collections.Generic;
using System.Linq;
using TaltaRex.Models.BaseModels;
using FreshMvvm;
using Newtonsoft.Json;
using PropertyChanged;
using LorbeRo.Models;

namespace TaltaRex.Models.TaskModels
{
    /// <summary>
    /// Parameters of an outgoing task (the application for a policy). The *ID fields are ids of
    /// the login's dictionaries DT_DCT_*.
    /// </summary>
    public class PlcParams : AIS_OBJECT
    {
        private string _PHONE;
        public string PHONE
        {
            get { return _PHONE; }
            set { if (_PHONE == value) return; OnPropertyChanged(nameof(PHONE), _PHONE, _PHONE = value); }
        }

        private string _VS;
        /// <summary>
        /// Number of the temporary certificate.
        /// </summary>
        public string VS
        {
            get { return _VS; }
            set { if (_VS == value) return; OnPropertyChanged(nameof(VS), _VS, _VS = value); }
        }

        private string _DESCRIPTION;
        public string DESCRIPTION
        {
            get { return _DESCRIPTION; }
            set { if (_DESCRIPTION == value) return; OnPropertyChanged(nameof(DESCRIPTION), _DESCRIPTION, _DESCRIPTION = value); }
        }

        private int? _BLANKTYPEID;
        public int? BLANKTYPEID
        {
            get { return _BLANKTYPEID; }
            set { if (_BLANKTYPEID == value) return; OnPropertyChanged(nameof(BLANKTYPEID), _BLANKTYPEID, _BLANKTYPEID = value); }
        }

        private int? _CATEGORYID;
        public int? CATEGORYID
        {
            get { return _CATEGORYID; }
            set { if (_CATEGORYID == value) return; OnPropertyChanged(nameof(CATEGORYID), _CATEGORYID, _CATEGORYID = value); }
        }

        private int? _DELEGATTYPEID;
        public int? DELEGATTYPEID
        {
            get { return _DELEGATTYPEID; }
            set { if (_DELEGATTYPEID == value) return; OnPropertyChanged(nameof(DELEGATTYPEID), _DELEGATTYPEID, _DELEGATTYPEID = value); }
        }

        private int? _ISSUEREASONID;
        public int? ISSUEREASONID
        {
            get { return _ISSUEREASONID; }
            set { if (_ISSUEREASONID == value) return; OnPropertyChanged(nameof(ISSUEREASONID), _ISSUEREASONID, _ISSUEREASONID = value); }
        }

        private int? _OPERATIONTYPEID;
        public int? OPERATIONTYPEID
        {
            get { return _OPERATIONTYPEID; }
            set { if (_OPERATIONTYPEID == value) return; OnPropertyChanged(nameof(OPERATIONTYPEID), _OPERATIONTYPEID, _OPERATIONTYPEID = value); }
        }

        /// <summary>
        /// True while none of the five dictionaries has a chosen value.
        /// </summary>
        public bool IsDictsEmpty()
        {
            return BLANKTYPEID == null && CATEGORYID == null && DELEGATTYPEID == null && ISSUEREASONID == null && OPERATIONTYPEID == null;
        }

        /// <summary>
        /// Электронный полис: the chosen blank type's name speaks of an electronic one. Like
        /// IsPredstavitel it reads the login through the IoC container, so the woven setters must not
        /// read it (DoNotNotify).
        /// </summary>
        [JsonIgnore, DoNotNotify]
        public bool IsEP => DictNameContains(GetLoginInfo()?.DT_DCT_BLANKTYPE, BLANKTYPEID, "электрон");

        /// <summary>
        /// Через представителя: the chosen delegate type's name speaks of a representative.
        /// </summary>
        [JsonIgnore, DoNotNotify]
        public bool IsPredstavitel => DictNameContains(GetLoginInfo()?.DT_DCT_DELEGATTYPE, DELEGATTYPEID, "представ");

        private static Login.ReceiveInfo GetLoginInfo()
        {
            return FreshIOC.Container.Resolve<IAisService>().GetLoginResult()?.receiveInfo;
        }

        private static bool DictNameContains(List<DictObject> dict, int? id, string part)
        {
            var name = id == null ? null : dict?.FirstOrDefault(o => o.ID == id)?.NAME;
            return name != null && name.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}

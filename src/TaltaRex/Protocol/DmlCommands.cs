/*
 * Builds a list of data-change commands (del, ins, upd) for a DML request. Each DmlCommand names a
 * table, a record ID and a list of fields, whose values may be bracketed templates ending in
 * .nextval or .currval. DmlCommands adds deletes without duplicates, finds a parent by nesting
 * Level, and is carried by ARequest.DML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaltaRex.Extensions.JSON;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LorbeRo;

namespace TaltaRex.Protocol
{
    public class DmlCommand
    {
        public string OPER { get; set; }
        public string TABLENAME { get; set; }
        public int ID { get; set; }
        public DmlFields FIELDS { get; set; }

        /// <summary>
        /// Level and Token stay out of the JSON; Level is the nesting depth GetParent compares.
        /// </summary>
        [JsonIgnore] public int Level { get; set; }
        [JsonIgnore] public JToken Token { get; set; }

        public class DmlFields : List<DmlField>
        {
            public DmlField GetByName(string fieldname)
                => this.FirstOrDefault(f => String.Equals(f.NAME, fieldname, StringComparison.OrdinalIgnoreCase));

            public DmlField GetIdField()
                => GetByName("ID");

            /// <summary>
            /// Each field is followed by "#", for example "ID = 5#NAME = &lt;NULL&gt;#".
            /// </summary>
            public override string ToString()
            {
                return this.Aggregate(String.Empty, (current, field) => current + (field + "#"));
            }
        }

        public class DmlField
        {
            public string NAME { get; set; }
            public object VALUE { get; set; }

            public DmlField(string name, object value)
            {
                NAME = name;
                VALUE = value;
            }

            public override string ToString()
            {
                // Null, empty and DBNull values all print as <NULL>.
                string value = VALUE != null && !String.IsNullOrEmpty(VALUE.ToString()) && VALUE != DBNull.Value
                    ? VALUE.ToString()
                    : "<NULL>";
                return NAME + " = " + value;
            }
        }

        /// <summary>
        /// Only del, ins and upd add details; any other OPER leaves the part after the last colon
        /// empty.
        /// </summary>
        public override string ToString()
        {
            var res = $"{OPER} : {TABLENAME}";
            string subRes = String.Empty;
            switch (OPER)
            {
                case "del":
                    subRes = $"id = {ID}";
                    break;
                case "ins":
                    subRes = $"fields = {FIELDS}";
                    break;
                case "upd":
                    subRes = $"id = {ID} . fields = {FIELDS}";
                    break;
            }

            return $"{res} : {subRes}";
        }

        /// <summary>
        /// For TABLENAME "ORDERS" this gives "[ORDERS.nextval]"; SetVal treats any old value
        /// starting with "[" as such a template and keeps it.
        /// </summary>
        public string GetTemplateNextVal()
        {
            return $"[{TABLENAME}.nextval]";
        }

        public string GetTemplateCurVal(string currvalTableName)
        {
            return $"[{currvalTableName}.currval]";
        }

        /// <summary>
        /// Targets the field named ID inside FIELDS, not the ID property.
        /// </summary>
        public object SetIdVal(object value)
            => SetVal(nameof(ID), value);

        /// <summary>
        /// An existing field keeps a template or a positive integer, and only a null, zero or
        /// negative value is replaced; a missing field is appended. The result is the kept positive
        /// value, otherwise 0: old "15" returns "15" unchanged, old "0" is replaced and returns 0,
        /// old "[T.nextval]" is kept and returns 0. A non-numeric old value makes int.Parse throw,
        /// and FIELDS must not be null.
        /// </summary>
        public object SetVal(string fieldname, object value)
        {
            var field = FIELDS.GetByName(fieldname);
            if (field != null)
            {
                object oldValue = field.VALUE;
                if (oldValue != null)
                {
                    if (oldValue.ToString().StartsWith("[")) return 0;

                    var toInt = int.Parse(oldValue.ToString());
                    if (toInt > 0) return oldValue;
                }

                field.VALUE = value;
                return 0;
            }

            FIELDS.Add(new DmlField(fieldname, value));
            return 0;
        }

        public object SetValNext(string fieldname)
        {
            var tpl = GetTemplateNextVal();
            return SetVal(fieldname, tpl);
        }

        public object SetValCurr(string fieldname, string currvalTableName)
        {
            var tpl = GetTemplateCurVal(currvalTableName);
            return SetVal(fieldname, tpl);
        }

        public object SetIdNextVal()
            => SetValNext(nameof(ID));

        public object SetIdCurrVal(string currvalTableName)
            => SetValCurr(nameof(ID), currvalTableName);
    }

    public class DmlCommands : List<DmlCommand>
    {
        /// <summary>
        /// Returns null and adds nothing when a delete for the same table and ID already exists;
        /// table and operation match case-insensitively.
        /// </summary>
        public DmlCommand AddDel(string tableName, int recId)
        {
            if (GetByOperAndTableAndId("del", tableName, recId) != null) return null;
            DmlCommand cmd = new DmlCommand {OPER="del", TABLENAME=tableName, ID=recId};
            Add(cmd);
            return cmd;
        }

        /// <summary>
        /// Scans the whole list from the end and returns the last command one level above curItem:
        /// for levels 0,1,1,2 and a level-2 item it returns the third command; null if none
        /// matches.
        /// </summary>
        public DmlCommand GetParent(DmlCommand curItem)
        {
            for (var i = Count; i > 0; i--)
            {
                if (this[i-1].Level == curItem.Level-1) return this[i - 1];
            }

            return null;
        }

        public DmlCommand GetByOperAndTableAndId(string oper, string table, int id)
        {
            return this.FirstOrDefault(item => String.Equals(item.OPER, oper, StringComparison.OrdinalIgnoreCase) 
                && String.Equals(item.TABLENAME, table, StringComparison.OrdinalIgnoreCase) && item.ID == id);
        }

        public string AsJString()
        {
            return MyJsonConverter.GetAsString(this, false);
        }

        public void ToDebug()
        {
            App.Dbg($"------ LOG DML COMMANDS ------");
            for (var index = 0; index < Count; index++)
            {
                var item = this[index];
                App.Dbg($"({index+1}) {item}");
            }

            App.Dbg($"------ \\\\\\ LOG DML COMMANDS ------");
        }
    }
}

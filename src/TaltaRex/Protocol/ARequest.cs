/*
 * Defines the request sent to the server as JSON, together with its named parameters. A new
 * ARequest gets a random SOMEID, a fixed handler type and a log id from the registered
 * IAisService, and starts with an empty PARAMS list; the DML and PING factories fill in the
 * command, and AsJson produces the text Transfer.ProcessDataAsync sends. Properties marked to
 * ignore nulls are left out of the JSON when unset, while the others are written as null.
 */
using System;
using System.Collections.Generic;
using TaltaRex.Common;
using TaltaRex.Models;
using TaltaRex.Services;
using FreshMvvm;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Splat;

namespace TaltaRex.Protocol
{
    public class AParam
    {
        public string NAME { get; set; }
        public object VALUE { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public AParamType? PARAMTYPE { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public AParamDataType? DATATYPE { get; set; }

        public AParam() { }

        public AParam(string name, object value)
        {
            NAME = name;
            VALUE = value;
        }

        /// <summary>
        /// This form turns a null or empty-string value into null, so VALUE goes out as JSON null;
        /// the two-argument form keeps the value as given and leaves PARAMTYPE and DATATYPE null,
        /// which drops them from the JSON.
        /// </summary>
        public AParam(string name, object value, AParamType paramtype, AParamDataType datatype)
        {
            NAME = name;
            if (value == null || value.ToString() == string.Empty) value = null;
            VALUE = value;
            PARAMTYPE = paramtype;
            DATATYPE = datatype;
        }
    }

    public class ARequest
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public int? SOMEID { get; set; }
        public ACommandType COMMAND { get; set; }
        public int? LOGID { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public string CODE { get; set; }
        public int? HANDLERTYPEID { get; set; }
        public int? REPORTID { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public AExportStyle[] EXPSTYLES { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public int? ONLYDATA { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public List<AParam> PARAMS { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public string[] MAILLIST { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public int? DONTSENDIFEMPTY { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public int? SENDERTYPEID { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public string MAILSUBJECT { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public string MAILBODY { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public int? ADDPARAMSTOBODY { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public int? SENDSMS { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public string SMSPHONE { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public int? LOGREPORTID { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public string SQL { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public DmlCommands DMLCOMMANDS { get; set; }

        /// <summary>
        /// VERSION is a plain int, so the null-ignoring setting never applies and it is always
        /// written, as 0 unless set.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public int VERSION { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public int? AGREEID { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public int? CLNID { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public int? TASKID { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public object BLOBS { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public int? BLOBID { get; set; }

        /// <summary>
        /// Construction resolves IAisService through FreshIOC, so that service must be registered
        /// before any request is built. Random.Next yields a non-negative SOMEID.
        /// </summary>
        public ARequest()
        {
            SOMEID = new Random().Next();
            HANDLERTYPEID = 4;
            LOGID = GetLogId();
            CreateParams();
        }

        /// <summary>
        /// Keeps an existing list, so parameters added earlier survive repeated calls.
        /// </summary>
        public void CreateParams()
        {
            if (PARAMS == null) PARAMS = new List<AParam>();
        }

        public void AddParam(string name, object value)
        {
            CreateParams();
            PARAMS.Add(new AParam(name, value));
        }

        public void AddParam(string name, object value, AParamType paramtype, AParamDataType datatype)
        {
            CreateParams();
            PARAMS.Add(new AParam(name, value, paramtype, datatype));
        }

        public int? GetLogId()
        {
            return FreshIOC.Container.Resolve<IAisService>().GetLogId();
        }

        /// <summary>
        /// Asks for the result in the JSON export style; the commands travel inside the request as
        /// its DMLCOMMANDS property.
        /// </summary>
        public static ARequest DML(DmlCommands commands)
        {
            ARequest result = new ARequest();
            result.COMMAND = ACommandType.DML;
            result.DMLCOMMANDS = commands;
            result.EXPSTYLES = new []{ AExportStyle.JSON };
            return result;
        }

        public static ARequest PING()
        {
            ARequest result = new ARequest();
            result.COMMAND = ACommandType.PING;
            return result;
        }

        /// <summary>
        /// Dates are written as year-month-day, a literal T and 24-hour time to the second, with no
        /// fraction or time zone.
        /// </summary>
        public string AsJson()
        {
            JsonSerializerSettings jss = new JsonSerializerSettings() { DateFormatString = "yyyy-MM-ddTHH:mm:ss" };
            return JsonConvert.SerializeObject(this, Formatting.Indented, jss);
        }
    }
}

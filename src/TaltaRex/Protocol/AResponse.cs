/*
 * Holds the server's reply, which Transfer parses from the first package of an exchange. STATE
 * decides success, and FILELIST names the packages that follow, in order.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using TaltaRex.Common;
using Newtonsoft.Json;

namespace TaltaRex.Protocol
{
    public class AResponse
    {
        public AisResponseState STATE { get; set; }
        public string ERRMESSAGE { get; set; }
        public int? LOGREPORTID { get; set; }
        public List<AParam> PARAMS { get; set; }
        public string SERVERINFO { get; set; }
        public string[] FILELIST { get; set; }
        public int? VERSION { get; set; }
        public int? BLOBID { get; set; }
        public object BLOBS { get; set; }

        /// <summary>
        /// Each check tests a single state, so a state other than OK and ERROR makes both return
        /// false.
        /// </summary>
        public bool IsOk()
        {
            return STATE == AisResponseState.OK;
        }

        public bool IsError()
        {
            return STATE == AisResponseState.ERROR;
        }

        /// <summary>
        /// Set by Transfer.ProcessDataAsync to the connection the reply came on; that connection is
        /// disposed when the exchange ends.
        /// </summary>
        public TcpClient client;

        public static AResponse FromJson(string jstring)
        {
            return JsonConvert.DeserializeObject<AResponse>(jstring);
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static AResponse GetOk()
        {
            return new AResponse() {STATE = AisResponseState.OK};
        }

        /// <summary>
        /// Adds only the parts that are set, giving for example "STATE = OK, FILELIST.Length = 2".
        /// </summary>
        public override string ToString()
        {
            var res = $"STATE = {STATE}";
            if (!string.IsNullOrEmpty(ERRMESSAGE)) res += $", ERRMESSAGE = {ERRMESSAGE}";
            if (LOGREPORTID != null) res += $", LOGREPORTID = {LOGREPORTID}";
            if (PARAMS != null && PARAMS.Count > 0) res += $", PARAMS.Count = {PARAMS.Count}";
            if (!string.IsNullOrEmpty(SERVERINFO)) res += $", SERVERINFO = {SERVERINFO}";
            if (FILELIST != null && FILELIST.Length > 0) res += $", FILELIST.Length = {FILELIST.Length}";
            return res;
        }
    }
}

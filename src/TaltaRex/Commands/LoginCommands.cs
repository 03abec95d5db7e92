/*
 * Builds a login request, sends it through ACommand and returns the first record of the reply's
 * DATA array. DoLogin and DoLoginEx differ only in the command code they hand to Do. Do fills the
 * request parameters, runs the command with three callbacks for response, data and failure, and
 * reads the result set by the data callback. Errors reported by the server and failures of the
 * command are turned into exceptions thrown from those callbacks.
 */
using System;
using System.Threading.Tasks;
using TaltaRex.Models;
using TaltaRex.Protocol;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TaltaRex.Commands
{
    /// <summary>
    /// Login as a GET command without a session: one parameter per SendInfo field under its server
    /// name; the reply's data frame is {"DATA":[ReceiveInfo]}.
    /// </summary>
    public static class LoginCommands
    {
        public static async Task<Login.ReceiveInfo> DoLogin(Login.SendInfo info)
        {
            return await Do("DoLogin", info);
        }

        public static async Task<Login.ReceiveInfo> DoLoginEx(Login.SendInfo info)
        {
            return await Do("DoLoginEx", info);
        }

        private static async Task<Login.ReceiveInfo> Do(string code, Login.SendInfo info)
        {
            ACommand comm = new ACommand();
            comm.Request.COMMAND = ACommandType.GET;
            comm.Request.CODE = code;
            comm.Request.LOGID = null;
            comm.Request.EXPSTYLES = new AExportStyle[] { AExportStyle.JSON };
            comm.Request.ONLYDATA = -1;

            comm.Request.AddParam("LOGIN", info.User);
            comm.Request.AddParam("PASS", info.Pass);
            comm.Request.AddParam("USER", info.WinUser);
            comm.Request.AddParam("DEVICE_IPADDR", info.IpAddr);
            comm.Request.AddParam("OS_TYPE", info.OsType);
            comm.Request.AddParam("PROGRAM_TYPE", info.ProgrammType);
            comm.Request.AddParam("DEVICE_MACADDR", info.MacAddr);
            comm.Request.AddParam("DEVICEIN_ID", info.DeviceId);
            comm.Request.AddParam("APP_VERSION", info.AppVersion);
            // The flag is sent as the number 1 or 0, not as a bool.
            comm.Request.AddParam("DO_CONFIRM", info.DoConfirm ? 1 : 0);
            comm.Request.AddParam("CONFIRM_CODE", info.ConfirmCode);
            comm.Request.AddParam("TOKEN", info.Token);

            // Stays null when the data callback never runs, and null is then returned.
            Login.ReceiveInfo res = null;

            await comm.Do(aResponse =>
            {
                // A reply flagged as an error becomes an exception carrying the server's message.
                if (aResponse.IsError())
                {
                    throw new Exception(aResponse.ERRMESSAGE);
                }
            }, item =>
            {
                string json = Transfer.Reader.StringFromBytes(item.Bytes);
                // A missing DATA array or an empty one makes the data[0] read below throw.
                JArray data = JObject.Parse(json).GetValue("DATA") as JArray;
                res = JsonConvert.DeserializeObject<Login.ReceiveInfo>(data[0].ToString());
            }, exception =>
            {
                // Failures reported by the command are thrown on from this callback.
                throw exception;
            });

            return res;
        }
    }
}

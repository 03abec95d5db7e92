/*
 * Response states carried in JSON by name; OK is 0 and so the default of an unset field.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TaltaRex.Protocol
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum AisResponseState
    {
        OK,
        ERROR,
        CHANGEPASS,
        WAITING,
        EXECUTING,
        SESSIONTERMINATED,
        NEWVERSION,
        TRYLATER
    }
}

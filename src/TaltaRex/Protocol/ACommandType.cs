/*
 * Server command types; StringEnumConverter makes Json.NET write and read them by name, such as
 * "PING", instead of by number.
 */
using TaltaRex.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TaltaRex.Protocol
{
	// типы команд для сервера
	[JsonConverter(typeof(StringEnumConverter))]
	public enum ACommandType
	{
		GET,
		DML,
		SQL,
		CHECKRESULT,
		GETINFO,
		PING,
		DATAMODEL,
		BLOBUPLOAD,
		BLOBLIST2,
		BLOBFULL,
	}
}

/*
 * Enums for request parameter data types, parameter directions and export formats;
 * StringEnumConverter puts member names such as "CLOB" in the JSON instead of numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TaltaRex.Protocol
{
	[JsonConverter(typeof(StringEnumConverter))]
	public enum AParamDataType
	{
		STRING,
		NUMBER,
		DATE,
		TIME,
		CURSOR,
		DATETIME,
		CLOB
	}

	[JsonConverter(typeof(StringEnumConverter))]
	public enum AParamType
	{
		IN, OUT, INOUT, RESULT
	}


	[JsonConverter(typeof(StringEnumConverter))]
	public enum AExportStyle
	{
		XLS,
		RTF,
		TXT,
		HTML,
		PDF,
		CSV,
		JPG,
		XML,
		BMP,
		TIF,
		GIF,
		ODS,
		ODT,
		DBF,
		HtmlNavigator,
		FP3,
		PNG,
		JSON
	}
}

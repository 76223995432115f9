/*
 * Kinds of conditions, their use, directive kinds and log levels of the section model, which
 * ServerModel stores as XML attributes.
 */
namespace TallaNix.Data
{
	public enum ConditionOperationType
	{
		TsEq0,
		TsEq1,
		TtMore,
		TtLess,
	}

	public enum ConditionUsageType
	{
		CheckOnStart,
		CheckOnExecute,
		SuperCheck,
	}

	public enum DirectiveType
	{
		SwitchOn,
		SwitchOff,
		TsEq0,
		TsEq1,
		TtEq,
		TtInc1,
		TtDec1,
		TtAddInt,
		TtAddFloat,
		EventLog,
	}

	public enum LogImportance
	{
		Info,
		Warn2,
		Warn1,
		Emergency,
	}
}

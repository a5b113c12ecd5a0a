using System.Collections.Generic;

/// <summary>
/// Base of every table; TableManager fills it from rows of column name to cell text.
/// </summary>
public abstract class TableBase
{
	public abstract void Setup(Dictionary<string, Dictionary<string, string>> dicTableObj);
}

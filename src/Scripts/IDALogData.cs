using System.Collections.Generic;

public interface IDALogData
{
	Dictionary<string, string> ToDictionary();
}

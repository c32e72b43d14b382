/// <summary>
/// Text language: GameStrings and Hints return Spanish only for SPANISH, English otherwise.
/// </summary>
public enum Language
{
	ENGLISH = 0,
	SPANISH = 1
}

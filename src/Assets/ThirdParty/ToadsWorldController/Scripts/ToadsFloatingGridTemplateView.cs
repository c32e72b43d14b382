/// <summary>
/// Template view values for a floating grid, with explicit values 3 and 4.
/// </summary>
public enum ToadsFloatingGridTemplateView
{
	Composite = 3,
	Num = 4
}

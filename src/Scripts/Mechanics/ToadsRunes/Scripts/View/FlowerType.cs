public enum FlowerType
{
	DIAMOND = 0,
	FLOWER = 1,
	CROSS = 2
}

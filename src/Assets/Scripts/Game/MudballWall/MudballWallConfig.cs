/*
 * Serializable puzzle settings; _attempts is how many mud units FillMudContainer loads.
 */
using System;

[Serializable]public class MudballWallConfig
{
	public int _attempts = 0;
	public int _3dotTiles = 0;
	public int _2dotTiles = 0;
	public int _1dotTiles = 0;
}

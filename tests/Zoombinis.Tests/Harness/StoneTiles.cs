using System.Collections.Generic;
using UnityEngine;

// Stone Rise's board as its scene holds it: 12 staggered rows of stone tiles (x 0..8 on even rows, 0..9 on odd rows, odd rows half a stone
// to the left; row 0 at the top), each a drop target with its column Animator, highlight Animator, glyph and connection sprites, under the
// StoneRiseGrid that holds the glyph and connection art.
public static class StoneTiles
{
	public const int Rows = 12;
	public const float Width = 144f;
	public const float Height = 72f;
	public static readonly Vector3 Origin = new Vector3(-600f, 400f, 0f);

	public static Vector3 Position(int x, int row)
	{
		// Odd rows shift half a stone left, e.g. Position(1, 1) = (-600 + 144 - 72, 400 - 72) =
		// (-528, 328).
		return Origin + new Vector3(x * Width - (row % 2 == 1 ? Width / 2f : 0f), -row * Height, 0f);
	}

	public static StoneRiseGrid Build(Transform parent = null)
	{
		GameObject gridObject = GameBoot.At("Grid", Vector3.zero, parent);
		for (int row = 0; row < Rows; row++)
		{
			// Even rows get 9 tiles and odd rows 10, so 6 × 9 + 6 × 10 = 114 tiles.
			for (int x = 0; x <= (row % 2 == 1 ? 9 : 8); x++)
			{
				Tile(gridObject.transform, x, row);
			}
		}
		StoneRiseGrid grid = gridObject.AddComponent<StoneRiseGrid>();
		foreach (string field in new[] { "_nose", "_noseActive", "_hair", "_hairActive", "_eyes", "_eyesActive", "_feet", "_feetActive",
			"_connectionDiagonalLeft", "_connectionDiagonalLeftActive", "_connectionDiagonalRight", "_connectionDiagonalRightActive",
			"_connectionHorizontal", "_connectionHorizontalActive" })
		{
			// The resource name is the field name without its underscore, e.g. "_noseActive" loads
			// "StoneRise/noseActive".
			SceneFields.Set(grid, field, Resources.Load<Sprite>("StoneRise/" + field.TrimStart('_')));
		}
		return grid;
	}

	static void Tile(Transform grid, int x, int row)
	{
		GameObject go = GameBoot.At("Tile " + x + "," + row, Position(x, row), grid);
		go.layer = LayerMask.NameToLayer("DropTarget");
		go.AddComponent<SpriteRenderer>();
		go.AddComponent<Animator>();
		// At 120 × 60 the collider is smaller than the 144 × 72 spacing, so neighbouring tiles'
		// colliders never overlap.
		go.AddComponent<BoxCollider2D>().size = new Vector2(120f, 60f);
		StoneRiseTile tile = go.AddComponent<StoneRiseTile>();
		SceneFields.Set(tile, "_gridX", x);
		SceneFields.Set(tile, "_gridY", row);
		tile._highlight = GameBoot.At("Highlight", go.transform.position, go.transform).AddComponent<Animator>();
		tile._glyph = GameBoot.At("Glyph", go.transform.position, go.transform).AddComponent<SpriteRenderer>();
		tile._diagonalLeft = Flap(go, "DiagonalLeft");
		tile._horizontal = Flap(go, "Horizontal");
		tile._diagonalRight = Flap(go, "DiagonalRight");
		go.AddComponent<StoneRiseTileDropTarget>();
	}

	static SpriteRenderer Flap(GameObject tile, string name)
	{
		GameObject go = GameBoot.At(name, tile.transform.position, tile.transform);
		// Connection flaps start hidden; only whatever activates them later shows them.
		go.SetActive(false);
		return go.AddComponent<SpriteRenderer>();
	}

	public static StoneRiseTile At(StoneRiseGrid grid, int x, int row)
	{
		return (StoneRiseTile)grid.GetTile(x, row);
	}

	// The board the level laid out: every node by its grid position.
	public static Dictionary<Vector2, StoneRiseNode> Nodes(StoneRiseGrid grid)
	{
		return SceneFields.Get<Dictionary<Vector2, StoneRiseNode>>(grid, "_nodeLookup");
	}

	public static List<StoneRiseNode> Roots(StoneRiseGrid grid)
	{
		return SceneFields.Get<List<StoneRiseNode>>(grid, "_roots");
	}
}

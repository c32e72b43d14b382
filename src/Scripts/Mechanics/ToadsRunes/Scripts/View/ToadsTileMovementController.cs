/*
 * Moves toads and crabs across the puzzle grid one tile at a time. PrepareMovementController must
 * run first: it clears the active list and builds the shared static occupancy grid that every
 * other query reads. StartGridNavigation registers an entity and marks its tile. Each frame,
 * Update either picks a next tile for entities whose move timer has expired or advances the jump
 * already in progress. Candidate tiles are scored from the entity's visit record and filtered by
 * edge and tile-match checks, and occupancy is reserved when a move starts and released in the
 * arrival callback handed to the entity.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ToadsTileMovementController : MonoBehaviour
{
	/// <summary>
	/// Entities stay in this list, and keep being animated every frame, after _isNavigatingGrid is
	/// cleared, so they finish their last jump; only RemoveFromGridNavigation takes them out.
	/// </summary>
	public static List<ToadsTileMovementEntity> _activeEntities = new List<ToadsTileMovementEntity>();
	/// <summary>
	/// Indexed [x][y] with GRID_SIZE + 1 entries per axis, so valid coordinates run from 0 to
	/// GRID_SIZE inclusive, matching the bounds tests in SetGridTileOccupied and GetNextTileStatus;
	/// null until RebuildOccupancyGrid runs.
	/// </summary>
	private static bool[][] _gridOccupancy;

	/// <summary>
	/// Resets the entity's visit record and move timer, so its first jump waits about one loop
	/// interval and all four neighbours start with a score of 0.
	/// </summary>
	public static void StartGridNavigation(ToadsTileMovementEntity entity, int xPosition, int yPosition)
	{
		entity._isNavigatingGrid = true;
		entity._currentTile = new MathfEx.IntVector2(xPosition, yPosition);
		entity.SetInitialWorldPosition();
		ToadsTileMovementController._activeEntities.Add(entity);
		entity.TimesUsed++;
		entity.Draggable = false;
		entity.ResetTileMoveCounts();
		entity.ResetMoveTime();

		// is a crab performing bridge tile
		if (entity._entityType == ToadsTileMovementEntity.EntityType.CRAB && !ToadsTileMovementController.IsGridTileOccupied(xPosition, yPosition))
		{
			// A crab on a free tile takes that tile's type. The grid value is shifted into
			// ToadsTileType's range, whose ints index the entity's _partNames: lily values are
			// used as they are, flower values get +4 and color values +7, so a flower value of 0
			// shows "diamond" and a color value of 0 shows "blue". On an occupied tile the crab
			// keeps its current type.
			int tileValue = -1;
			switch (entity._crabGridType)
			{
				case ToadsTileMovementEntity.CrabGridType.LILY:
					tileValue = ToadsController.LilyGrid._tiles[ToadsController.ConvertTwoToOneDimension(xPosition, yPosition)];
					entity.TileType = (ToadsTileType)tileValue;
					break;
				case ToadsTileMovementEntity.CrabGridType.COLOR:
					tileValue = ToadsController.ColorGrid._tiles[ToadsController.ConvertTwoToOneDimension(xPosition, yPosition)];
					entity.TileType = (ToadsTileType)(tileValue + 7);
					break;
				case ToadsTileMovementEntity.CrabGridType.FLOWER:
					tileValue = ToadsController.FlowerGrid._tiles[ToadsController.ConvertTwoToOneDimension(xPosition, yPosition)];
					entity.TileType = (ToadsTileType)(tileValue + 4);
					break;
			}
		}
		// Marked after the lookup, because the lookup above only runs while the tile is still
		// free.
		SetGridTileOccupied(new MathfEx.IntVector2(xPosition, yPosition), true);
	}

	/// <summary>
	/// Does not release the tile the entity holds; toads also play their jump-to-smiling animation.
	/// </summary>
	public static void RemoveFromGridNavigation(ToadsTileMovementEntity entity)
	{
		_activeEntities.Remove(entity);

		if (entity._entityType == ToadsTileMovementEntity.EntityType.TOAD)
		{
			entity.GoToAndPlay(ToadsCharge.Jumping, ToadsCharge.EndingSmiling);
		}
	}

	public static bool CanOccupyTile(ToadsTileType tileType, MathfEx.IntVector2 rank)
	{
		return CanOccupyTile(tileType, rank.x, rank.y);
	}

	/// <summary>
	/// A tile can be entered only when its value in the grid that belongs to the entity's type
	/// equals that type's own value and no entity holds it. NONE and any type without a case return
	/// false. There is no range check, so callers must pass in-bounds coordinates.
	/// </summary>
	public static bool CanOccupyTile(ToadsTileType tileType, int xRank, int yRank)
	{
		switch (tileType)
		{
			// determine whether tile is a color toad in a color tile
			case ToadsTileType.BLUE:
				return VerifyColor( (int)CommonColorsEx.CommonColors.BLUE, xRank, yRank) && !ToadsTileMovementController.IsGridTileOccupied(xRank, yRank);
			case ToadsTileType.YELLOW:
				return VerifyColor( (int)CommonColorsEx.CommonColors.YELLOW, xRank,yRank) && !ToadsTileMovementController.IsGridTileOccupied(xRank, yRank);
			case ToadsTileType.AQUA:
				return VerifyColor((int)CommonColorsEx.CommonColors.AQUA, xRank, yRank) && !ToadsTileMovementController.IsGridTileOccupied(xRank, yRank);
			case ToadsTileType.PINK:
				return VerifyColor((int)CommonColorsEx.CommonColors.PINK, xRank, yRank) && !ToadsTileMovementController.IsGridTileOccupied(xRank, yRank);
			case ToadsTileType.RED:
				return VerifyColor((int)CommonColorsEx.CommonColors.RED, xRank, yRank) && !ToadsTileMovementController.IsGridTileOccupied(xRank, yRank);
			// determine whether tile is a flower type toad in a flower tile
			case ToadsTileType.DIAMOND:
				return VerifyFlower((int)FlowerType.DIAMOND, xRank, yRank) && !ToadsTileMovementController.IsGridTileOccupied(xRank, yRank);
			case ToadsTileType.FLOWER:
				return VerifyFlower((int)FlowerType.FLOWER, xRank,yRank) && !ToadsTileMovementController.IsGridTileOccupied(xRank, yRank);
			case ToadsTileType.CROSS:
				return VerifyFlower((int)FlowerType.CROSS, xRank,yRank) && !ToadsTileMovementController.IsGridTileOccupied(xRank, yRank);
			// determine whether tile is a lily type toad in a lily tile
			case ToadsTileType.LILY1:
				return VerifyLily((int)LilyPadType.LILY1, xRank, yRank) && !ToadsTileMovementController.IsGridTileOccupied(xRank, yRank);
			case ToadsTileType.LILY2:
				return VerifyLily((int)LilyPadType.LILY2, xRank, yRank) && !ToadsTileMovementController.IsGridTileOccupied(xRank, yRank);
			case ToadsTileType.LILY3:
				return VerifyLily((int)LilyPadType.LILY3, xRank, yRank) && !ToadsTileMovementController.IsGridTileOccupied(xRank, yRank);
			case ToadsTileType.LILY4:
				return VerifyLily((int)LilyPadType.LILY4, xRank, yRank) && !ToadsTileMovementController.IsGridTileOccupied(xRank, yRank);
		}

		return false;
	}

	/// <summary>
	/// Debug dump with one text row per y and one column per x, O for occupied and X for free; it
	/// covers indices below GRID_SIZE.
	/// </summary>
	static void PrintOccupancyGrid()
	{
		string printString = "Occ Grid: " + Environment.NewLine;

		for (int y = 0; y < ToadsController.GRID_SIZE; y++)
		{
			for (int x = 0; x < ToadsController.GRID_SIZE; x++)
			{
				printString += _gridOccupancy[x][y] ? "O" : "X";
			}

			printString += Environment.NewLine;
		}
		Debug.Log(printString);
	}

	/// <summary>
	/// These three helpers read the flat tile array through ConvertTwoToOneDimension and compare
	/// raw ints, so the enum value passed in must use the same numbering as the grid.
	/// </summary>
	private static bool VerifyLily(int tileValue, int xRank, int yRank)
	{
		return  ToadsController.LilyGrid._tiles[ToadsController.ConvertTwoToOneDimension(xRank, yRank)] == tileValue;
	}

	private static bool VerifyColor(int tileValue, int xRank, int yRank)
	{
		return  ToadsController.ColorGrid._tiles[ToadsController.ConvertTwoToOneDimension(xRank, yRank)] == tileValue;
	}

	private static bool VerifyFlower(int tileValue, int xRank, int yRank)
	{
		return  ToadsController.FlowerGrid._tiles[(ToadsController.ConvertTwoToOneDimension(xRank, yRank))] == tileValue;
	}

	// Called when a new puzzle is created or reset
	public static void PrepareMovementController()
	{
		// A new list replaces the old one, so entities from a previous puzzle are no longer
		// updated.
		ToadsTileMovementController._activeEntities = new List<ToadsTileMovementEntity>();
		RebuildOccupancyGrid();
	}

	private static void RebuildOccupancyGrid()
	{
		// The grid is re-created on every reset so occupancy never carries over; the inner loop
		// only restates bool's default of false.
		_gridOccupancy = new bool[ToadsController.GRID_SIZE + 1][];

		for (int x = 0; x < ToadsController.GRID_SIZE + 1; x++)
		{
			_gridOccupancy[x] = new bool[ToadsController.GRID_SIZE + 1];

			for (int y = 0; y < ToadsController.GRID_SIZE + 1; y++)
			{
				_gridOccupancy[x][y] = false;
			}
		}
	}

	public static bool IsGridTileOccupied(int x, int y)
	{
		// No bounds check: x or y outside 0..GRID_SIZE throws IndexOutOfRangeException, so callers
		// test the edges first, as GetNextTileStatus does.
		return _gridOccupancy[x][y];
	}

	public static void SetGridTileOccupied(MathfEx.IntVector2 rank, bool isOccupied)
	{
		// Out-of-range coordinates are logged and not written, for example (GRID_SIZE + 1, 3) when
		// a move heads past the right edge.
		if (rank.x > ToadsController.GRID_SIZE || rank.x < 0 || rank.y > ToadsController.GRID_SIZE || rank.y < 0)
		{
			Debug.LogWarning(rank.ToString());		
		}
		else
		{
			_gridOccupancy[rank.x][rank.y] = isOccupied;
		}
	}

	void Update()
	{
		UpdateGridEntities();
	}

	private void UpdateGridEntities()
	{
		// In any one frame an entity either chooses a tile or animates, never both. Once its timer
		// expires, UpdatePosition is skipped until a move is chosen, so an entity with no open
		// neighbour stays ready and retries every frame.
		for (int i = 0; i < _activeEntities.Count; i++)
		{
			if (_activeEntities[i].ReadyToMove && _activeEntities[i]._isNavigatingGrid)
			{
				SetNextLocation(_activeEntities[i]);
			}
			else
			{
				_activeEntities[i].UpdatePosition();
			}
		}
	}

	private void SetNextLocation(ToadsTileMovementEntity entity)
	{
		// While fairy mode forbids movement the entity stays ready, so it is evaluated again next
		// frame.
		if (ToadsFairyModeController.CanMove == false)
			return;
		
		PathStatus topStatus = PathStatus.BLOCKED;
		PathStatus leftStatus = PathStatus.BLOCKED;
		PathStatus bottomStatus = PathStatus.BLOCKED;
		PathStatus rightStatus = PathStatus.BLOCKED;
		// Each score is the move number at which the entity last entered that neighbour, or 0 if
		// never, so the lowest score favours unvisited tiles and then the least recently visited.
		// Example: after move 1 to (3,2) and move 2 to (4,2), an unvisited right neighbour of
		// (4,2) scores 0 and beats left at 1.
		int topValue = 0;
		int rightValue = 0;
		int bottomValue = 0;
		int leftValue = 0;

		// y grows toward the bottom of the board: top is y - 1 and bottom is y + 1.
		MathfEx.IntVector2 top = new MathfEx.IntVector2(entity._currentTile.x, entity._currentTile.y - 1);
		MathfEx.IntVector2 right = new MathfEx.IntVector2(entity._currentTile.x + 1, entity._currentTile.y);
		MathfEx.IntVector2 left = new MathfEx.IntVector2(entity._currentTile.x - 1, entity._currentTile.y);
		MathfEx.IntVector2 bottom = new MathfEx.IntVector2(entity._currentTile.x, entity._currentTile.y + 1);

		// Right first
		rightValue += entity.GetTileMoveCount(right);		
		// Blocked and edge neighbours get int.MaxValue so they lose every comparison; the status
		// tests below still reject them when all four scores tie at MaxValue.
		rightStatus = GetNextTileStatus(entity, right);

		if (rightStatus == PathStatus.BLOCKED || rightStatus == PathStatus.HIT_RIGHT)
		{
			rightValue = int.MaxValue;
		}

		// Right is resolved before the other sides so an entity leaving the board to the right
		// frees its tile and stops navigating at once; the entity's HitRight override decides
		// whether leaving is allowed, and it returns false by default.
		if (rightStatus == PathStatus.HIT_RIGHT && entity.HitRight())
		{
			SetGridTileOccupied(entity._currentTile, false);
			entity._isNavigatingGrid = false;
			return;
		}

		// Top
		topValue += entity.GetTileMoveCount(top);
		topStatus = GetNextTileStatus(entity, top);

		if (topStatus == PathStatus.BLOCKED || topStatus == PathStatus.HIT_TOP)
		{
			topValue = int.MaxValue;
		}

		// Bottom
		bottomValue += entity.GetTileMoveCount(bottom);
		bottomStatus = GetNextTileStatus(entity, bottom);

		if (bottomStatus == PathStatus.BLOCKED || bottomStatus == PathStatus.HIT_BOTTOM)
		{
			bottomValue = int.MaxValue;
		}

		// Leaving through the bottom is checked only after top has been scored; as on the right,
		// the tile is freed and navigation ends.
		if (bottomStatus == PathStatus.HIT_BOTTOM && entity.HitBottom())
		{
			SetGridTileOccupied(entity._currentTile, false);
			entity._isNavigatingGrid = false;
			return;
		}

		// left
		leftValue += entity.GetTileMoveCount(left);
		leftStatus = GetNextTileStatus(entity, left);
		
		if (leftStatus == PathStatus.BLOCKED || leftStatus == PathStatus.HIT_LEFT)
		{
			leftValue = int.MaxValue;
		}

		// Each branch requires its own score to be no larger than the others, so when scores tie
		// the first direction listed wins.
		if (entity._entityType == ToadsTileMovementEntity.EntityType.TOAD)
		{
			// Comparison Directions: Right > Bottom > Top > Left
			if (rightValue <= topValue &&
			    rightValue <= bottomValue &&
			    rightValue <= leftValue &&
			    rightStatus != PathStatus.BLOCKED &&
			    rightStatus != PathStatus.HIT_RIGHT)
			{
				SetMove(JumpDirection.RIGHT, entity, right);
			}
			else if (bottomValue <= topValue &&
			         bottomValue <= rightValue &&
			         bottomValue <= leftValue &&
			         bottomStatus != PathStatus.BLOCKED &&
			         bottomStatus != PathStatus.HIT_BOTTOM)
			{
				SetMove(JumpDirection.DOWN, entity, bottom);
			}
			else if (topValue <= rightValue &&
			         topValue <= bottomValue &&
			         topValue <= leftValue &&
			         topStatus != PathStatus.BLOCKED &&
			         topStatus != PathStatus.HIT_TOP)
			{
				SetMove(JumpDirection.UP, entity, top);
			}
			else if (leftValue <= topValue &&
			         leftValue < bottomValue &&
			         leftValue <= rightValue &&
			         leftStatus != PathStatus.BLOCKED &&
			         leftStatus != PathStatus.HIT_LEFT)
			{
				SetMove(JumpDirection.LEFT, entity, left);
			}
		}
		else if (entity.TileType != ToadsTileType.NONE)
		{
			// Comparison Directions: Bottom > Right > Left > Top
			if (bottomValue <= topValue &&
				bottomValue <= rightValue &&
				bottomValue <= leftValue &&
				bottomStatus != PathStatus.BLOCKED &&
				bottomStatus != PathStatus.HIT_BOTTOM)
			{
				SetMove(JumpDirection.DOWN, entity, bottom);
			}
			else if (rightValue <= topValue &&
					 rightValue <= bottomValue &&
					 rightValue <= leftValue &&
					 rightStatus != PathStatus.BLOCKED &&
					 rightStatus != PathStatus.HIT_RIGHT)
			{
				SetMove(JumpDirection.RIGHT, entity, right);
			}
			else if (leftValue <= topValue &&
					 leftValue <= bottomValue &&
					 leftValue <= rightValue &&
					 leftStatus != PathStatus.BLOCKED &&
					 leftStatus != PathStatus.HIT_LEFT)
			{
				SetMove(JumpDirection.LEFT, entity, left);
			}
			else if (topValue <= rightValue &&
					 topValue <= bottomValue &&
					 topValue <= leftValue&&
					 topStatus != PathStatus.BLOCKED &&
					 topStatus != PathStatus.HIT_TOP)
			{
				SetMove(JumpDirection.UP, entity, top);
			}
		}
		else
		{
			// A crab with no tile type ignores scores and statuses and always steps down.
			SetMove(JumpDirection.DOWN, entity, bottom);
		}
	}

	private void SetMove(JumpDirection toDirection, ToadsTileMovementEntity entity, MathfEx.IntVector2 nextTile)
	{
		// Copied before MoveTo overwrites _currentTile, so the callback frees the tile that was
		// left.
		MathfEx.IntVector2 oldTile = new MathfEx.IntVector2(entity._currentTile.x, entity._currentTile.y);

		// if toad or inherited toad type
		if (entity._entityType == ToadsTileMovementEntity.EntityType.TOAD || 
		    (entity._entityType == ToadsTileMovementEntity.EntityType.CRAB && entity.TileType != ToadsTileType.NONE))
		{
			// Typed movers reserve the destination at once, so no other mover can pick it during
			// the jump.
			SetGridTileOccupied(nextTile, true);
		}

		entity.MoveTo(nextTile, toDirection, () =>
		{
			// The type is read on arrival, so whatever type the entity has then decides which
			// branch runs.
			if (entity.TileType != ToadsTileType.NONE)
			{
				ToadsTileMovementController.SetGridTileOccupied(oldTile, false);
			}
			else if (entity._entityType == ToadsTileMovementEntity.EntityType.CRAB)
			{
				// If it's a crab and the next square isn't currently occupied (as in, a toad hasn't beat the crab to the spot)
				if (!ToadsTileMovementController.IsGridTileOccupied(nextTile.x, nextTile.y))
				{
					// Same shift into ToadsTileType as in StartGridNavigation.
					int tileValue = -1;
					switch (entity._crabGridType)
					{
						case ToadsTileMovementEntity.CrabGridType.LILY:
							tileValue = ToadsController.LilyGrid._tiles[ToadsController.ConvertTwoToOneDimension(nextTile.x, nextTile.y)];
							entity.TileType = (ToadsTileType)tileValue;
							break;
						case ToadsTileMovementEntity.CrabGridType.COLOR:
							tileValue = ToadsController.ColorGrid._tiles[ToadsController.ConvertTwoToOneDimension(nextTile.x, nextTile.y)];
							entity.TileType = (ToadsTileType)(tileValue + 7);
							break;
						case ToadsTileMovementEntity.CrabGridType.FLOWER:
							tileValue = ToadsController.FlowerGrid._tiles[ToadsController.ConvertTwoToOneDimension(nextTile.x, nextTile.y)];
							entity.TileType = (ToadsTileType)(tileValue + 4);
							break;
					}
				}
			
				// Marked occupied on arrival whether or not the crab took a type.
				ToadsTileMovementController.SetGridTileOccupied(nextTile, true);
			}
		});
	}

	private PathStatus GetNextTileStatus(ToadsTileMovementEntity entity, MathfEx.IntVector2 rank)
	{
		// A neighbour differs from the current tile on one axis only, so at most one edge test can
		// match; only in-range tiles reach CanOccupyTile, which keeps its unchecked array reads in
		// bounds.
		if (rank.x < 0) return PathStatus.HIT_LEFT;
		if (rank.x > ToadsController.GRID_SIZE) return PathStatus.HIT_RIGHT;
		if (rank.y < 0) return PathStatus.HIT_TOP;
		if (rank.y > ToadsController.GRID_SIZE) return PathStatus.HIT_BOTTOM;
		if (ToadsTileMovementController.CanOccupyTile(entity.TileType, rank)) return PathStatus.CONTINUE;

		return PathStatus.BLOCKED;
	}
}

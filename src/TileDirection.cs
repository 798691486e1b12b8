/*
 * Tile-side helpers for edge tests, opposite sides and neighbour index steps; Offset assumes tiles
 * are stored column by column with height tiles per column, so at height 7 the right neighbour of
 * index 10 is 17.
 */
using Game.Container;

public static class TileSideExt
{
	public static bool EdgeTile(IntPosition pos, int width, int height, TileSide side)
	{
		// && binds tighter than ||, so each side is tested only against its own coordinate.
		return side == TileSide.Bottom && pos.y == 0
			|| side == TileSide.Top && pos.y == height - 1
			|| side == TileSide.Left && pos.x == 0
			|| side == TileSide.Right && pos.x == width - 1;
	}
	
	public static TileSide Opposite(this TileSide side)
	{
		switch(side)
		{
			case TileSide.Top: return TileSide.Bottom;
			case TileSide.Right: return TileSide.Left;
			case TileSide.Bottom: return TileSide.Top;
			case TileSide.Left: return TileSide.Right;
			default: return TileSide.Null;
		}
	}

	public static int Offset(this TileSide side, int height)
	{
		switch(side)
		{
			case TileSide.Top: return 1;
			case TileSide.Right: return height;
			case TileSide.Bottom: return -1;
			case TileSide.Left: return -height;
			default: return 0;
		}
	}
}


public static class TileDirectionExt
{
	public static bool IsStraight(this TileDirection dir)
	{
		// Relies on enum order: every value from Forward to ForwardLeft inclusive counts as
		// straight.
		return dir >= TileDirection.Forward && dir <= TileDirection.ForwardLeft;
	}
}

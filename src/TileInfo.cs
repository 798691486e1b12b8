/*
 * One tile of a level layout with short JSON keys. wallno holds a wall level per side in the order
 * Top, Right, Bottom, Left, and walls presents the nonzero entries as TileSide flags.
 */
using System;
using Game.Container;
using Newtonsoft.Json;

[Serializable]
public class TileInfo
{
	[JsonProperty("c")] public StoneColor color;
	[JsonProperty("t")] public StoneType type;
	[JsonProperty("bl")] public BlockLevel blocklevel;
	[JsonProperty("tm")] public BOFlags modifiers;
	[JsonProperty("pos")] public IntPosition position = new IntPosition();
	[JsonProperty("wn")] public int[] wallno = new int[4];

	[JsonIgnore]
	public TileSide walls
	{
		get
		{
			TileSide res = TileSide.Null;
			res |= (wallno[0] != 0 ? TileSide.Top : 0);
			res |= (wallno[1] != 0 ? TileSide.Right : 0);
			res |= (wallno[2] != 0 ? TileSide.Bottom : 0);
			res |= (wallno[3] != 0 ? TileSide.Left : 0);

			return res;
		}
		// The setter only adds walls, as level -1, for sides in value; sides left out keep their
		// level, so removing a wall takes SetWall with 0.
		set
		{
			if(((value & TileSide.Top) == TileSide.Top))
				wallno[0] = -1;
			if(((value & TileSide.Right) == TileSide.Right))
				wallno[1] = -1;
			if(((value & TileSide.Bottom) == TileSide.Bottom))
				wallno[2] = -1;
			if(((value & TileSide.Left) == TileSide.Left))
				wallno[3] = -1;
		}
	}

	public TileInfo()
	{
	}

	public TileInfo(IntPosition pos)
	{
		position = pos;
	}

	public void SetWall(TileSide wall, int level)
	{
		if(((wall & TileSide.Top) == TileSide.Top))
			wallno[0] = level;
		if(((wall & TileSide.Right) == TileSide.Right))
			wallno[1] = level;
		if(((wall & TileSide.Bottom) == TileSide.Bottom))
			wallno[2] = level;
		if(((wall & TileSide.Left) == TileSide.Left))
			wallno[3] = level;
	}

	public TileInfo Clone()
	{
		// Shallow copy: the clone shares the wallno array, so SetWall on the clone changes the
		// original too.
		return MemberwiseClone() as TileInfo;
	}
}

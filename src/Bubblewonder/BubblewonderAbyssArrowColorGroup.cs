/*
 * Holds one arrow sprite per direction and returns the one that matches a
 * BubblewonderAbyssDirection.
 */
using UnityEngine;

public class BubblewonderAbyssArrowColorGroup
{
	public Sprite up;
	public Sprite down;
	public Sprite left;
	public Sprite right;
	
	public BubblewonderAbyssArrowColorGroup (Sprite up, Sprite down, Sprite left, Sprite right)
	{
		this.up = up;
		this.down = down;
		this.left = left;
		this.right = right;
	}
	
	public Sprite GetSprite(BubblewonderAbyssDirection direction)
	{
		switch(direction) 
		{
			// The default label shares the Up case, so any value outside the four listed
			// directions returns the up sprite.
			default:
			case BubblewonderAbyssDirection.Up:
				return this.up;
				
			case BubblewonderAbyssDirection.Down:
				return this.down;

			case BubblewonderAbyssDirection.Right:
				return this.right;
				
			case BubblewonderAbyssDirection.Left:
				return this.left;
				
		}
	}
}

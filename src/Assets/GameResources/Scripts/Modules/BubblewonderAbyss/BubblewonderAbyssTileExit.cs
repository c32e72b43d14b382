/*
 * A tile that ends a bubble's path: when triggered, it marks the bubble complete and reports the
 * landing to the controller through the handler for its exit type.
 */
using UnityEngine;
using pumpkin.display;
using pumpkin.events;

public class BubblewonderAbyssTileExit : BubblewonderAbyssTile
{
    private BubblewonderAbyssTileData.PuzzleExitTypes _puzzleExit;

    public BubblewonderAbyssTileData.PuzzleExitTypes PuzzleExitType { get { return _puzzleExit; } set { _puzzleExit = value; } }

    public override void Triggered(ZoombiniBubble zb)
    {
        zb.complete = true;
        // Exit and any unlisted value both go to ZoombiniLandedExit; UpperLeft and BottomRight
        // each have their own handler.
        switch (_puzzleExit)
        {
            case BubblewonderAbyssTileData.PuzzleExitTypes.Exit:
            default:
                BubblewonderAbyssController.ZoombiniLandedExit(zb);
                break;
            case BubblewonderAbyssTileData.PuzzleExitTypes.UpperLeft:
                BubblewonderAbyssController.ZoombiniLandedUpperLeft(zb);
                break;
            case BubblewonderAbyssTileData.PuzzleExitTypes.BottomRight:
                BubblewonderAbyssController.ZoombiniLandedBottomRight(zb);
                break;
        }   
    }
}

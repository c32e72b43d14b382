/*
 * Marks a cubby grid spot with public row and column values that ToString reports.
 */
using UnityEngine;

public class CubbySpotMarker : MonoBehaviour
{
    public int row;
    public int col;
    
    public override string ToString() {
        return string.Format("CubbySpotMarker column:{0}, row:{1}", col.ToString(), row.ToString());
    }
}

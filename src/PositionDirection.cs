/*
 * Holds an integer grid position and a 2D direction together as public, mutable fields.
 */
using UnityEngine;

public class PositionDirection
{
    public Vector3Int position;
    public Vector2 direction;
    
    public PositionDirection(Vector3Int pos, Vector2 dir)
    {
        position = pos;
        direction = dir;
    }
}

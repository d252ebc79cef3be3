/*
 * Tile asset that carries the action its button performs on linked doors.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

[CreateAssetMenu(fileName = "New Button Tile", menuName = "2D/Tiles/Button Tile")]

public class ButtonTile : Tile {
    public ButtonActionType buttonActionType;
}

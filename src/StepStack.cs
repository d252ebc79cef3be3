/*
 * Keeps an undo history for a level. Each TakeSnapshot appends copies of the hand, element and
 * button tilemaps, the level buttons and both hands' state. GoBackOne drops the newest entry and
 * writes the one before it back into the Level. The newest snapshot stands for the current state,
 * so undo needs at least three entries and never goes back past index 1. Restart comes from the
 * RestartLevel input or the static ForceRestart action; it trims the list to three entries and
 * then undoes once. Copies are made both on save and on restore, so the stored history never
 * shares lists or buttons with the live level.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

using UnityEngine.Tilemaps;

using System;

/// <summary>
/// Level supplies the tilemaps, hands and button listener that every snapshot reads and restores.
/// </summary>
[RequireComponent(typeof(Level))]
public class StepStack : MonoBehaviour
{
    Level level;

    /// <summary>
    /// Ordered oldest to newest; the last entry mirrors what is on screen.
    /// </summary>
    private List<Snapshot> snapshots = new List<Snapshot>();

    private HandMovementInputActions inputActions;

    /// <summary>
    /// When false, ActuallyRestart returns at once; DoRestartLevel sets it back to true before
    /// restarting.
    /// </summary>
    public bool canRestart = true;
    /// <summary>
    /// Invoking this restarts every enabled StepStack, since each one subscribes in OnEnable and
    /// unsubscribes in OnDisable.
    /// </summary>
    public static Action ForceRestart;

    private void OnEnable()
    {
        level = GetComponent<Level>();

        // A fresh input actions object is built on each enable, and undo and restart are hooked to
        // its GameControl map.
        inputActions = new HandMovementInputActions();
        inputActions.Enable();

        inputActions.GameControl.UndoMove.performed += GoBackOneSnapshot;
        inputActions.GameControl.RestartLevel.performed += RestartLevel;

        ForceRestart += DoRestartLevel;
    }

    private void OnDisable()
    {
        inputActions.Disable();

        inputActions.GameControl.RestartLevel.performed -= RestartLevel;
        inputActions.GameControl.UndoMove.performed -= GoBackOneSnapshot;

        ForceRestart -= DoRestartLevel;
    }

    public void ClearSnapshots()
    {
        snapshots.Clear();
    }

    private void DoRestartLevel()
    {
        Debug.Log("DoRestartLevel");

        // forceReset lets the undo guards pass even while LevelController.controlsEnabled is
        // false; it is cleared right after, so normal undo still respects that flag.
        canRestart = true;
        LevelController.forceReset = true;

        ActuallyRestart();

        LevelController.forceReset = false;
    }

    /// <summary>
    /// True only while GoBackToFirstSnapshot runs its final GoBackOne, so a restart plays the
    /// restart sound and not the undo sound.
    /// </summary>
    private bool resetting = false;

    private void ActuallyRestart()
    {
        if (!canRestart)
        {
            return;
        }

        Debug.Log("ActuallyRestart");

        GoBackToFirstSnapshot();
        SoundEffects.PlaySFX?.Invoke(SFX.restart);
    }

    private void RestartLevel(InputAction.CallbackContext ctx)
    {
        ActuallyRestart();
    }

    public TileData[] GetTileDataFromTilemap(Tilemap tilemap)
    {
        List<TileData> tileDataList = new List<TileData>();

        // Get the bounds of the tilemap
        BoundsInt bounds = tilemap.cellBounds;

        // Scans every cell in cellBounds at z = 0 with max exclusive; bounds from (-2,-1) to (1,2)
        // visit x -2..0 and y -1..1, nine cells.
        for (int x = bounds.min.x; x < bounds.max.x; x++)
        {
            for (int y = bounds.min.y; y < bounds.max.y; y++)
            {
                Vector3Int pos = new Vector3Int(x, y, 0);
                TileBase tile = tilemap.GetTile(pos);

                if (tile != null) // Check if there's a tile at this position
                {
                    // The cell's transform matrix is stored with the tile so that rotated tiles
                    // come back rotated.
                    TileData tileData = new TileData(tile, pos, tilemap.GetTransformMatrix(pos));
                    tileDataList.Add(tileData);
                }
            }
        }

        return tileDataList.ToArray(); // Convert List to Array
    }

    public void PutTileDataIntoTilemap(TileData[] tileData, Tilemap tilemap)
    {
        // Cells not listed are left as they are, so GoBackOne clears each tilemap before calling
        // this.
        foreach (TileData data in tileData)
        {
            tilemap.SetTile(data.pos, data.tile);
            // The matrix is applied after SetTile so that the saved transform is the one the cell
            // keeps.
            tilemap.SetTransformMatrix(data.pos, data.rotation);
        }
    }

    /// <summary>
    /// Appends the current state. Hand step lists and level buttons are deep-copied.
    /// </summary>
    public void TakeSnapshot()
    {
        TileData[] handTilemapSnapshot = GetTileDataFromTilemap(level.handTilemap);
        TileData[] elementTilemapSnapshot = GetTileDataFromTilemap(level.elementTilemap);
        TileData[] buttonTilemapSnapshot = GetTileDataFromTilemap(level.buttonTilemap);
        LevelButton[] levelButtons = CopyLevelButtons(level.buttonListener.levelButtons);

        // Each hand keeps its cell position, its transform's world position, its remaining length
        // and a copied step list.
        HandData leftHandData = new HandData(level.handLeft.currentHandPos, level.handLeft.transform.position, level.handLeft.lengthRemaining, CopyPosDirList(level.handLeft.posDirSteps));
        HandData rightHandData = new HandData(level.handRight.currentHandPos, level.handRight.transform.position, level.handRight.lengthRemaining, CopyPosDirList(level.handRight.posDirSteps));

        Snapshot snapshot = new Snapshot(handTilemapSnapshot, elementTilemapSnapshot, buttonTilemapSnapshot, levelButtons, leftHandData, rightHandData);
        snapshots.Add(snapshot);
    }

    private List<PositionDirection> CopyPosDirList(List<PositionDirection> posDirList)
    {
        // Builds new PositionDirection entries from position and direction, so the copy and the
        // source hold separate objects.
        List<PositionDirection> newPosDirList = new List<PositionDirection>();

        for(int i = 0; i < posDirList.Count; i++)
        {
            var toAdd = new PositionDirection(posDirList[i].position, posDirList[i].direction);

            newPosDirList.Add(toAdd);
        }

        return newPosDirList;
    }

    /// <summary>
    /// Builds new LevelButton objects so the copy shares no isPressed flags with the source array.
    /// </summary>
    private LevelButton[] CopyLevelButtons(LevelButton[] levelButtons)
    {
        LevelButton[] newLevelButtons = new LevelButton[levelButtons.Length];

        for(int i = 0; i < levelButtons.Length; i++)
        {
            newLevelButtons[i] = new LevelButton
            {
                ButtonPosition = levelButtons[i].ButtonPosition,
                ButtonActionPositions = levelButtons[i].ButtonActionPositions,
                isPressed = levelButtons[i].isPressed
            };
        }

        return newLevelButtons;
    }

    public void GoBackOneSnapshot(InputAction.CallbackContext ctx)
    {
        GoBackOne();
    }

    public void RemoveLastSnapshot()
    {
        // Throws ArgumentOutOfRangeException on an empty list, since the index becomes -1.
        snapshots.RemoveAt(snapshots.Count - 1);
    }

    public void GoBackOne()
    {
        // Undo stops at two entries. With three, index 2 is dropped and index 1 restored, leaving
        // two, so a further call returns here.
        if (snapshots.Count <= 2 || (!LevelController.controlsEnabled && !LevelController.forceReset))
        {
            return;
        }

        if (!resetting)
        {
            SoundEffects.PlaySFX?.Invoke(SFX.undo);
        }

        // Remove the current snapshot
        snapshots.RemoveAt(snapshots.Count - 1);

        // Grab the last snapshot (now the most recent)
        Snapshot lastSnapshot = snapshots[snapshots.Count - 1];

        // Bring back the level buttons, so their isPressed state is the same.
        level.buttonListener.levelButtons = CopyLevelButtons(lastSnapshot.levelButtons);

        // Reload the tiledata from before, and place it in the tilemaps
        level.handTilemap.ClearAllTiles();
        PutTileDataIntoTilemap(lastSnapshot.handTilemapSnapshot, level.handTilemap);
        level.elementTilemap.ClearAllTiles();
        PutTileDataIntoTilemap(lastSnapshot.elementTilemapSnapshot, level.elementTilemap);
        level.buttonTilemap.ClearAllTiles();
        PutTileDataIntoTilemap(lastSnapshot.buttonTilemapSnapshot, level.buttonTilemap);

        // Bring back the hand data for left hand
        level.handLeft.transform.position = lastSnapshot.leftHandData.basePosition;
        level.handLeft.lengthRemaining = lastSnapshot.leftHandData.lengthRemaining;
        level.handLeft.currentHandPos = lastSnapshot.leftHandData.currentHandPos;
        // Restoring from a fresh copy means later steps on the hand leave the snapshot's list
        // unchanged, so the same snapshot can be restored again.
        level.handLeft.posDirSteps = CopyPosDirList(lastSnapshot.leftHandData.handPosDirList);
        // Runs after lengthRemaining is restored, so the shown length matches the restored value.
        level.handLeft.UpdateLengthText();

        // Bring back the hand data for right hand
        level.handRight.transform.position = lastSnapshot.rightHandData.basePosition;
        level.handRight.lengthRemaining = lastSnapshot.rightHandData.lengthRemaining;
        level.handRight.currentHandPos = lastSnapshot.rightHandData.currentHandPos;
        level.handRight.posDirSteps = CopyPosDirList(lastSnapshot.rightHandData.handPosDirList);
        level.handRight.UpdateLengthText();

        // Runs last, after buttons, tiles and both hands are back in their stored state.
        level.buttonListener.UpdateButtonStates();

        Debug.Log("GoBackOne");
    }

    public void GoBackToFirstSnapshot()
    {
        // Same guard as GoBackOne, so a restart does nothing until at least three snapshots exist.
        if (snapshots.Count <= 2 || (!LevelController.controlsEnabled && !LevelController.forceReset))
        {
            return;
        }

        resetting = true;

        // Removes entries from index 3 upward, newest first. With seven entries, indices 6 to 3
        // go, leaving three; GoBackOne then drops index 2 and restores index 1.
        for (int j = snapshots.Count - 1; j > 2; j--)
        {
            snapshots.RemoveAt(j);

        }

        GoBackOne();         
 
        resetting = false;

        // Turns controls back on, since a forced reset can reach this point while they are off.
        LevelController.controlsEnabled = true;

        Debug.Log("GoBackToFirstSnapshot");
    }

    public void PrintSteps(List<PositionDirection> posDirList)
    {
        for(int i = 0; i < posDirList.Count; i++)
        {
        }
    }
}

/// <summary>
/// One saved state. The constructor stores the references it is given, and TakeSnapshot passes
/// freshly built copies.
/// </summary>
public class Snapshot
{
    public TileData[] handTilemapSnapshot;
    public TileData[] elementTilemapSnapshot;
    public TileData[] buttonTilemapSnapshot;
    public LevelButton[] levelButtons;

    public HandData leftHandData;
    public HandData rightHandData;

    public Snapshot(TileData[] handTilemapSnapshot, TileData[] elementTilemapSnapshot, TileData[] buttonTilemapSnapshot, LevelButton[] levelButtons, HandData leftHandData, HandData rightHandData)
    {
        this.handTilemapSnapshot = handTilemapSnapshot;
        this.elementTilemapSnapshot = elementTilemapSnapshot;
        this.buttonTilemapSnapshot = buttonTilemapSnapshot;

        this.levelButtons = levelButtons;

        this.leftHandData = leftHandData;
        this.rightHandData = rightHandData;
    }
}

/// <summary>
/// One occupied tilemap cell: its tile, its cell position and the transform matrix read from the
/// tilemap.
/// </summary>
public class TileData
{
    public TileBase tile;
    public Vector3Int pos;
    public Matrix4x4 rotation;

    public TileData(TileBase tile, Vector3Int pos, Matrix4x4 rotation)
    {
        this.tile = tile;
        this.pos = pos;
        this.rotation = rotation;
    }
}

/// <summary>
/// One hand's restorable state; basePosition holds the hand transform's world position and
/// handPosDirList its step list.
/// </summary>
public class HandData
{
    public Vector3Int currentHandPos;
    public Vector3 basePosition;
    public int lengthRemaining;
    public List<PositionDirection> handPosDirList;

    public HandData(Vector3Int currentHandPos, Vector3 basePosition, int lengthRemaining, List<PositionDirection> handPosDirList)
    {
        this.currentHandPos = currentHandPos;
        this.basePosition = basePosition;
        this.lengthRemaining = lengthRemaining;
        this.handPosDirList = handPosDirList;
    }
}

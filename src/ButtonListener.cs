/*
 * Turns pressure on level buttons into door changes on the shared button tilemap.
 * UpdateButtonStates is the entry point. For each configured button it compares the stored
 * isPressed flag with whether a hand or pushable now sits on the button cell. Only when that state
 * changes does it swap the button sprite and run the press or release action on every linked cell.
 * Closing a door also deals with whatever occupies the door cell, and the pass ends by asking hand
 * movement to recheck buttons.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

[RequireComponent(typeof(Level))]
public class ButtonListener : MonoBehaviour {
    [Header("Level Buttons")]
    [SerializeField]public LevelButton[] levelButtons;
    private Level level;

    private void Awake() {
        level = GetComponent<Level>();
    }

    /// <summary>
    /// Does nothing when the target cell has no button-layer tile. Both action types flip the door
    /// on press, so a closed door opens and an open one closes; they differ only on release.
    /// </summary>
    private void DoAction(Vector3Int atPos, ButtonActionType actionType) {
        if(level.buttonTilemap.GetTile(atPos) == null)
            return;
            
        if(actionType == ButtonActionType.DoorToggle) {
            if(Level.Match(level.buttonTilemap, atPos, TilePool.i.doorClosed)) {
                OpenDoor(atPos);
            }            
            else if(Level.Match(level.buttonTilemap, atPos, TilePool.i.doorOpen)) {
                CloseDoor(atPos);
            }
        }

        if(actionType == ButtonActionType.DoorHoldOpen) {
            if(Level.Match(level.buttonTilemap, atPos, TilePool.i.doorClosed)) {
                OpenDoor(atPos);
            }            
            else if(Level.Match(level.buttonTilemap, atPos, TilePool.i.doorOpen)) {
                CloseDoor(atPos);
            }
        }
    }

    /// <summary>
    /// Only hold-open buttons react to release, flipping the door back; toggle doors keep the state
    /// the press gave them.
    /// </summary>
    private void DoReleaseAction(Vector3Int atPos, ButtonActionType actionType) {
        if(actionType == ButtonActionType.DoorHoldOpen) {
            if(Level.Match(level.buttonTilemap, atPos, TilePool.i.doorOpen)) {
                CloseDoor(atPos);
            }            
            else if(Level.Match(level.buttonTilemap, atPos, TilePool.i.doorClosed)) {
                OpenDoor(atPos);
            }
        }
    }

    private void OpenDoor(Vector3Int atPos){
        level.buttonTilemap.SetTile(atPos, TilePool.i.doorOpen);
        SoundEffects.PlaySFX?.Invoke(SFX.doorOpen);
    }

    private void CloseDoor(Vector3Int atPos){
        level.buttonTilemap.SetTile(atPos, TilePool.i.doorClosed);

        //Destroy pushables, if a pushable was between theses doors it will get destroyed, that or if a hand goes through the door it will kill the hand if there is a rulet.
        TileBase elementTile = level.elementTilemap.GetTile(atPos);

        TileBase handTile = level.handTilemap.GetTile(atPos);

        // A hand on the door cell is handled by kind: arm segments and the hand tip are cut at
        // this cell, while a hand base forces the level to restart.
        if(handTile != null) {
            SoundEffects.PlaySFX?.Invoke(SFX.doorOpen);

            //if hand.
            if(Level.Match(handTile, TilePool.i.armLine) || Level.Match(handTile, TilePool.i.hand)) {
                Debug.Log("Door Close");
                HandMovement.ArmCut?.Invoke(atPos);
            }
            else if(Level.Match(handTile, TilePool.i.handBase) || Level.Match(handTile, TilePool.i.handBaseR)) {
                GlobalParticleSpawner.SpawnAtPos?.Invoke(atPos);
                SoundEffects.PlaySFX?.Invoke(SFX.armDisappear);
                level.elementTilemap.SetTile(atPos, null);
                StepStack.ForceRestart?.Invoke();
            }
        }

        if(elementTile != null) {           
            if(Level.Match(elementTile, TilePool.i.pushable) || Level.Match(elementTile, TilePool.i.pushableHand)) {
                GlobalParticleSpawner.SpawnAtPos?.Invoke(atPos);
                SoundEffects.PlaySFX?.Invoke(SFX.armDisappear);
                level.elementTilemap.SetTile(atPos, null);
            }
            SoundEffects.PlaySFX?.Invoke(SFX.doorOpen);
        }
    }

    public void UpdateButtonStates() {
        foreach(LevelButton levelButton in levelButtons) {
            TileBase buttonBaseTile = level.buttonTilemap.GetTile(levelButton.ButtonPosition);
            // The tile at ButtonPosition must be a ButtonTile, or this explicit cast throws.
            ButtonTile buttonTile = (ButtonTile)buttonBaseTile;

            // Press edge: the flag is false but the cell is now occupied. Plain and toggle buttons
            // react here; a tile already showing buttonPressed only has its flag set.
            if(levelButton.isPressed == false && SomethingThatCanPushButtonAtPos(levelButton.ButtonPosition)) {
                levelButton.isPressed = true;
                if(Level.Match(buttonBaseTile, new TileBase[]{TilePool.i.button, TilePool.i.buttonToggle, TilePool.i.buttonTogglePressed })) {
                    ToggleButtonState(buttonBaseTile, levelButton.ButtonPosition);
                    foreach(Vector3Int atPos in levelButton.ButtonActionPositions) {
                        DoAction(atPos, buttonTile.buttonActionType); 
                    }
                }
            }

            // Release edge: only a momentary button, shown as buttonPressed while held, switches
            // back and releases its doors, so toggle buttons stay as the last press left them.
            if(levelButton.isPressed == true && SomethingThatCanPushButtonAtPos(levelButton.ButtonPosition) == false) {
                levelButton.isPressed = false;
                if(Level.Match(buttonBaseTile, TilePool.i.buttonPressed)) {
                    ToggleButtonState(buttonBaseTile, levelButton.ButtonPosition);
                    foreach(Vector3Int atPos in levelButton.ButtonActionPositions) {
                        DoReleaseAction(atPos, buttonTile.buttonActionType); 
                    }
                }
            }
        }

        // Runs once after every button is updated, so the hand logic sees the final tile states.
        HandMovement.CheckForButton?.Invoke();
    }

    /// <summary>
    /// Maps each button tile to its counterpart, for example button to buttonPressed and
    /// buttonTogglePressed back to buttonToggle; any other tile is left unchanged, though the press
    /// sound still plays.
    /// </summary>
    private void ToggleButtonState(TileBase buttonTile, Vector3Int atPos) {
        SoundEffects.PlaySFX?.Invoke(SFX.buttomPress);
        if(Level.Match(buttonTile, TilePool.i.button)) {
            level.buttonTilemap.SetTile(atPos, TilePool.i.buttonPressed);
        }
        else if(Level.Match(buttonTile, TilePool.i.buttonPressed)) {
            level.buttonTilemap.SetTile(atPos, TilePool.i.button);
        }
        else if(Level.Match(buttonTile, TilePool.i.buttonToggle)) {
            level.buttonTilemap.SetTile(atPos, TilePool.i.buttonTogglePressed);
        }
        else if(Level.Match(buttonTile, TilePool.i.buttonTogglePressed)) {
            level.buttonTilemap.SetTile(atPos, TilePool.i.buttonToggle);
        }
    }

    private bool SomethingThatCanPushButtonAtPos(Vector3Int pos) {
        TileBase elementTile = level.elementTilemap.GetTile(pos);
        TileBase handTile = level.handTilemap.GetTile(pos);

        if(elementTile == null && handTile == null) {
            return false;
        }
 
        List<TileBase> checkEqual = new List<TileBase>();
        checkEqual.Add(TilePool.i.hand);
        checkEqual.Add(TilePool.i.handPressButton);
        checkEqual.Add(TilePool.i.pushable);
        checkEqual.Add(TilePool.i.pushableHand);
        checkEqual.Add(TilePool.i.handBase);
        checkEqual.Add(TilePool.i.handBaseR);


        // Tiles are compared by name, not reference, so any tile whose name matches one of these
        // six counts, on either the element or the hand tilemap.
        foreach(TileBase tileToCheck in checkEqual) {
            if(elementTile != null && elementTile.name == tileToCheck.name) {
                return true;
            }
            if(handTile != null && handTile.name == tileToCheck.name) {
                return true;
            }
        }

        return false;
    }
}

/// <summary>
/// ButtonPosition and ButtonActionPositions are cells on the button tilemap; isPressed holds the
/// occupancy seen on the last update, which press and release edges are measured against.
/// </summary>
[System.Serializable]
public class LevelButton {
    public Vector3Int ButtonPosition;
    public Vector3Int[] ButtonActionPositions;
    public bool isPressed;
}

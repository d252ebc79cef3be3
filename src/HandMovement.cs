/*
 * Drives one player-controlled arm on a grid of tilemaps. Input moves the hand tip one cell at a
 * time, either extending the arm and spending length or retracting along its own path to win
 * length back. The arm is stored in posDirSteps, an ordered list with the base at index 0 and the
 * tip last. Each successful move rewrites the hand tilemap to match that list, refreshes buttons
 * and takes a StepStack snapshot. Moves can push element tiles or, through a base, a whole arm,
 * and meeting the other hand head-on completes the level; the static ArmCut event removes an arm
 * past a cut and respawns the hand beside its base.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Tilemaps;

/// <summary>
/// Each instance binds the left or the right action set according to isLeftHand, and reaches the
/// opposite arm through otherHand when it pushes that arm's base.
/// </summary>
public class HandMovement : MonoBehaviour
{
    [Header("Level Info")]
    [SerializeField] private HandDirection handStartDirection;
    [SerializeField] private Level level;
    [SerializeField] private HandMovement otherHand;
    [SerializeField] private StepStack stepStack;
    [SerializeField] private TextPositioner textPositioner;
    [SerializeField] private TMP_Text lengthText;
    [SerializeField] private Transform textTransform;
    /// <summary>
    /// Copied from LevelController in Start and used by UpdateLengthText to tint the count once it
    /// reaches zero.
    /// </summary>
    private Color noLengthRemainingTextColor;

    [SerializeField] private int maxLength = 3;
    /// <summary>
    /// How many more segments the arm may grow; AddNewArmSegment decrements it, RemoveArmSegment
    /// increments it, and ResetLength restores maxLength.
    /// </summary>
    public int lengthRemaining;
    
    /// <summary>
    /// Cell of the hand tip; MoveHand projects every move from here, and the other hand's push code
    /// may overwrite it when it shifts this arm.
    /// </summary>
    public Vector3Int currentHandPos;
   
    
    [Header("Other Stuffs")] 
    [SerializeField] private bool isLeftHand = true;
    
    public static bool preventMovement;
    /// <summary>
    /// Arm path from base (index 0) to tip (last); each entry holds a cell and the direction of
    /// travel that reached it, which the bend and rotation logic reads back.
    /// </summary>
    public List<PositionDirection> posDirSteps = new List<PositionDirection>();
    HandMovementInputActions inputActions;
    /// <summary>
    /// Static events, so a single invoke reaches every enabled hand; each handler then checks
    /// whether the position concerns its own arm.
    /// </summary>
    public static Action<Vector3Int> ArmCut;
    public static Action CheckForButton;

    /// <summary>
    /// True while HeldMovementTick is looping; TryMoveHand refuses to move when it is false.
    /// </summary>
    bool movementHeldDown;
    Vector2 currentHeldDirection;

    /// <summary>
    /// Set by MoveHand just before PushTile so the whole-arm shift inside PushTile runs once per
    /// push and is cleared there.
    /// </summary>
    bool originator;
    /// <summary>
    /// Set only when the pushed tile is a hand base; PushTile refuses to move hand tiles unless it
    /// is true.
    /// </summary>
    bool pushingArm;

    /// <summary>
    /// Created here because OnEnable, which runs after Awake, enables these actions.
    /// </summary>
    private void Awake()
    {
        inputActions = new HandMovementInputActions();
    }


    private void OnEnable()
    {
        inputActions.Enable();
        LevelController.LevelComplete += OnLevelComplete;
        LevelController.PauseToggle += OnPauseToggle;
        CheckForButton += OnCheckForButton;
        ArmCut += OnArmCut;
    }

    private void OnDisable()
    {
        inputActions.Disable();
        LevelController.LevelComplete -= OnLevelComplete;
        LevelController.PauseToggle -= OnPauseToggle;
        CheckForButton -= OnCheckForButton;
        ArmCut -= OnArmCut;
    }

    private void OnDestroy()
    {
        if (isLeftHand)
        {
            inputActions.Movement.LeftMovement.started -= ctx => StartHeldMovement(ctx);
            inputActions.Movement.LeftMovement.canceled -= ctx => CancelHeldMovement(ctx);
            inputActions.Movement.LeftUp.performed -= ctx => InputWantsToMoveHand(Vector2.up);
            inputActions.Movement.LeftDown.performed -= ctx => InputWantsToMoveHand(Vector2.down);
            inputActions.Movement.LeftRight.performed -= ctx => InputWantsToMoveHand(Vector2.right);
            inputActions.Movement.LeftLeft.performed -= ctx => InputWantsToMoveHand(Vector2.left);
        }
        else
        {
            inputActions.Movement.RightMovement.started -= ctx => StartHeldMovement(ctx);
            inputActions.Movement.RightMovement.canceled -= ctx => CancelHeldMovement(ctx);
            inputActions.Movement.RightUp.performed -= ctx => InputWantsToMoveHand(Vector2.up);
            inputActions.Movement.RightDown.performed -= ctx => InputWantsToMoveHand(Vector2.down);
            inputActions.Movement.RightRight.performed -= ctx => InputWantsToMoveHand(Vector2.right);
            inputActions.Movement.RightLeft.performed -= ctx => InputWantsToMoveHand(Vector2.left);
        }
    }
    
    /// <summary>
    /// Bindings are added here rather than in Awake; InitHand then builds the arm, and the snapshot
    /// after it gives StepStack the starting layout.
    /// </summary>
    private void Start()
    {
        noLengthRemainingTextColor = LevelController.noLengthRemainingColor;
        if (isLeftHand)
        {
            inputActions.Movement.LeftMovement.started += ctx => StartHeldMovement(ctx);
            inputActions.Movement.LeftMovement.canceled += ctx => CancelHeldMovement(ctx);
            inputActions.Movement.LeftUp.performed += ctx => InputWantsToMoveHand(Vector2.up);
            inputActions.Movement.LeftDown.performed += ctx => InputWantsToMoveHand(Vector2.down);
            inputActions.Movement.LeftRight.performed += ctx => InputWantsToMoveHand(Vector2.right);
            inputActions.Movement.LeftLeft.performed += ctx => InputWantsToMoveHand(Vector2.left);
        }
        else
        {
            inputActions.Movement.RightMovement.started += ctx => StartHeldMovement(ctx);
            inputActions.Movement.RightMovement.canceled += ctx => CancelHeldMovement(ctx);
            inputActions.Movement.RightUp.performed += ctx => InputWantsToMoveHand(Vector2.up);
            inputActions.Movement.RightDown.performed += ctx => InputWantsToMoveHand(Vector2.down);
            inputActions.Movement.RightRight.performed += ctx => InputWantsToMoveHand(Vector2.right);
            inputActions.Movement.RightLeft.performed += ctx => InputWantsToMoveHand(Vector2.left);
        }

        InitHand();
        stepStack.TakeSnapshot();
    }

    /// <summary>
    /// Pausing disables only this hand's input; held-movement coroutines are not stopped here.
    /// </summary>
    private void OnPauseToggle(bool isPaused)
    {
        if (isPaused)
            inputActions.Disable();
        else 
            inputActions.Enable();
    }

    /// <summary>
    /// Clearing first keeps repeated calls from stacking old steps, and the base must be added
    /// before the hand so they land at indices 0 and 1.
    /// </summary>
    public void InitHand()
    {
        posDirSteps.Clear();
        ResetLength();
        SpawnBase();
        SpawnHand();
    }

    private void OnLevelComplete()
    {
        inputActions.Disable();
    }

    private void ResetLength()
    {
        lengthRemaining = maxLength;
        UpdateLengthText();
    }

    /// <summary>
    /// Swaps the tip sprite between plain and pressing according to what lies under it on the
    /// button tilemap; cells with no hand tile are ignored.
    /// </summary>
    private void OnCheckForButton()
    {
        TileBase handTile = level.handTilemap.GetTile(currentHandPos);
        TileBase buttonTile = level.buttonTilemap.GetTile(currentHandPos);
        
        if (handTile == null)
        {
            return;
        }

        // Leaving a button: a pressing sprite with no button beneath goes back to the plain hand.
        if (buttonTile == null && Level.Match(handTile, TilePool.i.handPressButton))
        {
            level.handTilemap.SetTile(currentHandPos, TilePool.i.hand);
        }
        else if (buttonTile != null && Level.Match(buttonTile, TilePool.i.button, TilePool.i.buttonPressed, TilePool.i.buttonToggle, TilePool.i.buttonTogglePressed))
        {
            level.handTilemap.SetTile(currentHandPos, TilePool.i.handPressButton);
        }
    }

    /// <summary>
    /// Places the base at the cell under this object's transform and records it as the first step
    /// with the start direction.
    /// </summary>
    public void SpawnBase()
    {
        Vector3Int basePos = level.handTilemap.WorldToCell(transform.position);
        posDirSteps.Add(new PositionDirection(basePos, HandDirectionToVector2(handStartDirection)));

        // Net effect: a Left start always uses handBase, a Right start always uses handBaseR, and
        // Up or Down use the sprite matching the hand's side.
        TileBase tileToSpawn = isLeftHand ? TilePool.i.handBase : TilePool.i.handBaseR;
        
        if (handStartDirection == HandDirection.Left && !isLeftHand) 
        {
            tileToSpawn = TilePool.i.handBase;
        }
        else if (handStartDirection == HandDirection.Right && isLeftHand) 
        {
            tileToSpawn = TilePool.i.handBaseR;
        }
        
        level.handTilemap.SetTile(basePos, tileToSpawn);
        RotateTile(basePos, DirectionToEulerForBase(HandDirectionToVector2(handStartDirection)));
        
        // The count label goes beside the arm for vertical starts, on the side that depends on
        // which hand this is, and below it for horizontal starts.
        if (isLeftHand)
        {
            switch (handStartDirection)
            {
                case HandDirection.Up:
                    textPositioner.LeftPos();
                    break;
                case HandDirection.Down:
                    textPositioner.RightPos();
                    break;
                case HandDirection.Left:
                    textPositioner.BotPos();
                    break;
                case HandDirection.Right:
                    textPositioner.BotPos();
                    break;
            }
        }
        else
        {
            switch (handStartDirection)
            {
                case HandDirection.Up:
                    textPositioner.RightPos();
                    break;
                case HandDirection.Down:
                    textPositioner.LeftPos();
                    break;
                case HandDirection.Left:
                    textPositioner.BotPos();
                    break;
                case HandDirection.Right:
                    textPositioner.BotPos();
                    break;
            }
        }
    }

    /// <summary>
    /// Puts the tip one cell from the base in the start direction, converting the direction vector
    /// to a cell offset through WorldToCell.
    /// </summary>
    public void SpawnHand()
    {
        currentHandPos = level.handTilemap.WorldToCell(transform.position) +
                         level.handTilemap.WorldToCell(HandDirectionToVector2(handStartDirection));
        
        // A closed door on the spawn cell leaves the arm without a tip, so a forced restart is
        // requested and controls and restarting are re-enabled instead of adding the step.
        if (level.buttonTilemap.GetTile(currentHandPos) != null && Level.Match(level.buttonTilemap.GetTile(currentHandPos), TilePool.i.doorClosed))
        {
            StepStack.ForceRestart?.Invoke();
            LevelController.controlsEnabled = true;
            stepStack.canRestart = true;
            
            StopCoroutine(nameof(HeldMovementTick));
            movementHeldDown = false;
            return;
        }
        
        posDirSteps.Add(new PositionDirection(currentHandPos, HandDirectionToVector2(handStartDirection)));
        level.handTilemap.SetTile(currentHandPos, TilePool.i.hand);
        RotateTile(currentHandPos, DirectionToEuler(HandDirectionToVector2(handStartDirection)));
        // Clears any held direction so a key held before the respawn does not keep driving the new
        // hand.
        movementHeldDown = false;
        StopCoroutine(nameof(HeldMovementTick));
    }

    /// <summary>
    /// Any value outside the four cases falls back to right.
    /// </summary>
    Vector2 HandDirectionToVector2(HandDirection dir)
        => dir switch
        {
            HandDirection.Up => Vector2.up,
            HandDirection.Down => Vector2.down,
            HandDirection.Left => Vector2.left,
            HandDirection.Right => Vector2.right,
            _ => Vector2.right
        };

    /// <summary>
    /// Runs on every hand; only a hand whose path contains atPos goes on to cut, the others return
    /// after the scan.
    /// </summary>
    void OnArmCut(Vector3Int atPos)
    {
        LevelController.controlsEnabled = false;
        bool shouldCutIt = false;
        stepStack.canRestart = false;
        
        // shouldCutIt turns on at the first step equal to atPos and stays on, so the conversion
        // below affects that step and every later one.
        foreach (PositionDirection posDir in posDirSteps)
        {
            if (posDir.position == atPos)
            {
                shouldCutIt = true;
            }
            
            if (shouldCutIt && posDirSteps.Count == 2) // if these's only 1 arm, if doesn't do anything, and shouldnt reach here anyway
            {
                Debug.Log("Is this here even possible?????????");
                StepStack.ForceRestart?.Invoke();
                // Controls were switched off at the top of this method, so they are switched back
                // on two seconds after the forced restart.
                Invoke(nameof(DelayedActivateControlsAfterCut), 2f); 
                return;
            }

            // Tile cut is the higher segment e.g. dont apply anything, just delete everything until end of this hand array
            if (level.handTilemap.GetTile(atPos) != null &&
                level.handTilemap.GetTile(atPos).name == TilePool.i.hand.name)
            {
                level.handTilemap.SetTile(atPos, null);
            }
            // Tile cut is the lower segment, i.e. we need to keep the higher segment and set it to be a pushable
            else if(shouldCutIt && level.handTilemap.GetTile(posDir.position) != null)
            {
                // A tip cut off from the arm keeps its rotation and becomes a pushable element on
                // the element tilemap, leaving the hand tilemap cell empty.
                if (level.handTilemap.GetTile(posDir.position).name == TilePool.i.hand.name ||
                    level.handTilemap.GetTile(posDir.position).name == TilePool.i.handPressButton.name)
                {
                    Vector3 rotation = level.handTilemap.GetTransformMatrix(posDir.position).rotation.eulerAngles;

                    level.handTilemap.SetTile(posDir.position, null);
                    level.elementTilemap.SetTile(posDir.position, TilePool.i.pushableHand);
                    
                    var matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(rotation), Vector3.one);
                    level.elementTilemap.SetTransformMatrix(posDir.position, matrix);
                }
            }
        }
        
        // The atPos cell is not in this arm, so nothing else changes for this hand.
        if (!shouldCutIt)
        {
            return;
        }
        
        SoundEffects.PlaySFX?.Invoke(SFX.armCut);
        // Input stays off until AnimateOutArmSegments finishes and enables it again.
        inputActions.Disable();
        RemoveArmSegments(atPos);
    }

    public void DelayedActivateControlsAfterCut()
    {
        LevelController.controlsEnabled = true;
        stepStack.canRestart = true;
    }

    /// <summary>
    /// Clears the remaining segments one every 0.2 seconds, first towards the tip and then towards
    /// the base, then rebuilds a fresh hand. Example: steps [B, s1, s2, s3, H] cut at index 2 clear
    /// s3 and then s1; the tip and base are skipped by both loop bounds.
    /// </summary>
    IEnumerator AnimateOutArmSegments(int startingIndex)
    {
        // Stops before the last index because the tip was already cleared or turned into a
        // pushable by OnArmCut.
        for (int i = startingIndex + 1; i < posDirSteps.Count - 1; i++)
        {
            yield return new WaitForSeconds(0.2f);
            level.handTilemap.SetTile(posDirSteps[i].position, null);
            GlobalParticleSpawner.SpawnAtPos?.Invoke(CorrectPositionalOffset(level.handTilemap.CellToWorld(posDirSteps[i].position)));
            SoundEffects.PlaySFX?.Invoke(SFX.armDisappear);
        }

        // Stops above index 0 so the base tile stays.
        for (int i = startingIndex - 1; i > 0; i--)
        {
            yield return new WaitForSeconds(0.2f);
            level.handTilemap.SetTile(posDirSteps[i].position, null);
            GlobalParticleSpawner.SpawnAtPos?.Invoke(CorrectPositionalOffset(level.handTilemap.CellToWorld(posDirSteps[i].position)));
            SoundEffects.PlaySFX?.Invoke(SFX.armDisappear);
        }
        
        // Keeps only the base, so SpawnHand can add the new tip as index 1.
        posDirSteps.RemoveRange(1, posDirSteps.Count - 1);

        SpawnHand();
        ResetLength();
        level.buttonListener.UpdateButtonStates();
        LevelController.controlsEnabled = true;
        inputActions.Enable();
        // The snapshot taken before the cut is replaced by one of the rebuilt arm.
        stepStack.RemoveLastSnapshot();
        stepStack.TakeSnapshot();
        
        stepStack.canRestart = true;
    }

    /// <summary>
    /// CellToWorld gives the cell corner; adding half a unit on x and y gives the centre of a
    /// unit-sized cell, with z flattened to 0.
    /// </summary>
    Vector3 CorrectPositionalOffset(Vector3 toCorrect)
        => new Vector3(toCorrect.x + 0.5f, toCorrect.y + 0.5f, 0);

    /// <summary>
    /// Clears the cut cell at once and passes its index on; with duplicate positions the last match
    /// wins, and with none the index stays 0.
    /// </summary>
    void RemoveArmSegments(Vector3Int fromPos)
    {
        int index = 0;
        for (int i = 0; i < posDirSteps.Count; i++)
        {
            if (posDirSteps[i].position == fromPos)
            {
                index = i;
               level.handTilemap.SetTile(posDirSteps[i].position, null);
            }
        }
        
        StartCoroutine(AnimateOutArmSegments(index));
    }

    /// <summary>
    /// Only records the direction; the movement itself is started by the per-direction performed
    /// bindings through InputWantsToMoveHand.
    /// </summary>
    void StartHeldMovement(InputAction.CallbackContext ctx)
    {
        currentHeldDirection = ctx.ReadValue<Vector2>();
    }

    /// <summary>
    /// Releasing the composite stops the repeat loop and makes TryMoveHand reject any pending tick.
    /// </summary>
    void CancelHeldMovement(InputAction.CallbackContext ctx)
    {
        movementHeldDown = false;
        StopCoroutine(nameof(HeldMovementTick));
    }

    /// <summary>
    /// Moves once at once and then every 0.25 seconds while the flag stays set; if a loop was
    /// already flagged, it waits one frame first.
    /// </summary>
    IEnumerator HeldMovementTick()
    {
        if (movementHeldDown)
        {
            yield return null;
        }

        movementHeldDown = true;
        while (movementHeldDown)
        {
            TryMoveHand(currentHeldDirection);
            yield return new WaitForSeconds(0.25f);
        }
    }

    /// <summary>
    /// Restarting the coroutine makes the newest direction move immediately instead of waiting for
    /// the old loop's next tick.
    /// </summary>
    void InputWantsToMoveHand(Vector2 direction)
    {
        currentHeldDirection = direction;
        StopCoroutine(nameof(HeldMovementTick));
        StartCoroutine(nameof(HeldMovementTick));
    }

    /// <summary>
    /// Plays the move or blocked sound depending on whether MoveHand changed the board.
    /// </summary>
    private void TryMoveHand(Vector2 direction)
    {
        if (!LevelController.controlsEnabled
            || !movementHeldDown)
        {
            return;
        }

        if (MoveHand(direction))
        {
            SoundEffects.PlaySFX?.Invoke(SFX.handMove);
        }
        else
        {
            SoundEffects.PlaySFX?.Invoke(SFX.handNotMove);
        }
    }

    /// <summary>
    /// Returns true when the tip moved. Retracting (moving onto the previous step) is always free
    /// of length and pops the last step; any other move needs length left, may push, and adds a
    /// step.
    /// </summary>
    private bool MoveHand(Vector2 moveDirection)
    {
        bool movingToPreviousPos = isMovingToPreviousSpace(moveDirection);

        // Out of length: the count is re-punched to show why the move failed.
        if (!movingToPreviousPos && lengthRemaining == 0)
        {
            UpdateLengthText();  
            return false;
        }
        
        var projectedPos = GetProjectedPosition(currentHandPos, moveDirection);
        var projectedTile = TilePool.i.hand;
        
        // With only base and tip, the previous cell is the base, so the tip may not retract into
        // it.
        if (movingToPreviousPos && posDirSteps.Count == 2)
        {
            return false;
        }

        if (ProjectedPositionHasBlocker(currentHandPos, moveDirection))
        {
            var handTile = level.handTilemap.GetTile(projectedPos);
            var elementTile = level.elementTilemap.GetTile(projectedPos);
            var buttonTile = level.buttonTilemap.GetTile(projectedPos);

            // When several tilemaps have a tile here, the element tile's name wins over the hand
            // tile's, and the hand tile's over the button tile's.
            string tileName = "";
            if(buttonTile != null)
                tileName = buttonTile.name;
            
            if(handTile != null)
                tileName = handTile.name;
            
            if(elementTile != null)
                tileName = elementTile.name;
            
            if (tileName == TilePool.i.wall.name || tileName == TilePool.i.doorClosed.name)
            {
                return false;
            }

            // Arm tiles block forward moves; when retracting, the target is this arm's own
            // previous segment and is allowed.
            if (!movingToPreviousPos)
            {
                if (tileName == TilePool.i.armBend.name || tileName == TilePool.i.armLine.name || tileName == TilePool.i.handPressButton.name)
                {
                    return false;
                }
            }
            
            
            // Pushing a base sets pushingArm so PushTile will shift a whole arm; a failed push
            // clears the flag and blocks the move.
            if (Level.Match(tileName, TilePool.i.pushable) || Level.Match(tileName, TilePool.i.pushableHand) || Level.Match(tileName, TilePool.i.handBase) || Level.Match(tileName, TilePool.i.handBaseR))
            {
                if (tileName == TilePool.i.handBase.name || tileName == TilePool.i.handBaseR.name )
                {
                    pushingArm = true;
                }
                originator = true;
                if (!PushTile(projectedPos, moveDirection))
                {
                    pushingArm = false;
                    return false;
                }
                SoundEffects.PlaySFX?.Invoke(SFX.blockPush);
            }
            // A plain hand tile still at the target is the other tip; a handshake needs it to face
            // this move. Example: moving right into a tip rotated 90 degrees (facing left)
            // completes the level.
            if (level.handTilemap.GetTile(projectedPos) != null && level.handTilemap.GetTile(projectedPos).name == TilePool.i.hand.name)
            {
                Vector3 foundTileEulerAngles = level.handTilemap.GetTransformMatrix(projectedPos).rotation.eulerAngles;
                Vector2 foundTileDirection = EulerToDirection(foundTileEulerAngles);
                
                if (isApproachingFromOppositeDirection(moveDirection, foundTileDirection))
                {
                    projectedTile = TilePool.i.handshake;
                    SoundEffects.PlaySFX?.Invoke(SFX.endingClap);
                    LevelController.LevelComplete?.Invoke();
                }
                else
                {
                    return false;
                }
            }
        }
        
        // The old tip cell is cleared first; when extending, AddNewArmSegment then paints it as an
        // arm line or bend.
        level.handTilemap.SetTile(currentHandPos, null);

        // When retracting, the tip takes the direction stored on the step it moves onto, so it
        // faces the way the arm arrived there.
        var setDirection = movingToPreviousPos ? DirectionToEuler(previousPosDir.direction) : DirectionToEuler(moveDirection);
        currentHandPos = projectedPos;
        level.handTilemap.SetTile(currentHandPos, projectedTile);
        RotateTile(currentHandPos, setDirection);
        
        if (movingToPreviousPos)
        {
            RemoveArmSegment();
        }
        else
        {
            AddNewArmSegment(moveDirection);
        }

        // Buttons, the undo snapshot and the move counter update only after the board and the step
        // list agree.
        level.buttonListener.UpdateButtonStates();
        
        stepStack.TakeSnapshot();
        
        StatSender.Instance.totalMoves++;

        return true;
    }

    /// <summary>
    /// Casts truncate toward zero, so unit directions map to offsets of -1, 0 or 1.
    /// </summary>
    private Vector3Int v2ToV3Int(Vector2 v2)
        => new Vector3Int((int) v2.x, (int) v2.y, 0);

    /// <summary>
    /// Moves one tile one cell in direction, returning false without changing anything when
    /// blocked. Element tiles move alone; a hand base can carry a whole arm with it.
    /// </summary>
    bool PushTile(Vector3Int position, Vector2 direction)
    {
        var tileToPush = level.elementTilemap.GetTile(position);
        var handTileToPush = level.handTilemap.GetTile(position);
        var newPosition = position + v2ToV3Int(direction);

        // The rotation is captured before any clearing so the moved tile keeps its orientation.
        Vector3 rotation;
        if (handTileToPush != null)
            rotation = level.handTilemap.GetTransformMatrix(position).rotation.eulerAngles;
        else 
            rotation = level.elementTilemap.GetTransformMatrix(position).rotation.eulerAngles;
        
        // An element tile may not be pushed onto an arm, nor onto another element tile or a closed
        // door.
        if (level.elementTilemap.GetTile(position) != null && level.handTilemap.GetTile(newPosition) != null)
        {
            return false;
        }
        if (level.elementTilemap.GetTile(newPosition) != null)
        {
            return false;
        }
        
        if (level.buttonTilemap.GetTile(newPosition) != null && level.buttonTilemap.GetTile(newPosition).name == TilePool.i.doorClosed.name)
        {
            return false;
        }

        // Hand tiles move only as part of a base push, and this hand cannot push its own base.
        if (level.handTilemap.GetTile(position) != null)
        {
            if (!pushingArm)
            {
                return false;
            }

            if ((level.handTilemap.GetTile(position).name == TilePool.i.handBase.name && IsThisHand(position)) || (level.handTilemap.GetTile(position).name == TilePool.i.handBaseR.name && IsThisHand(position)))
            {
                return false;
            }
        }

        if (handTileToPush != null)
        {
            // Decides whether the shifted arm is this hand's own path or the other hand's.
            bool canMoveAllArms = IsThisHand(position);
            
            
            if (originator)
            {
                originator = false;
                    
                if (canMoveAllArms)
                {
                    bool noBlockersFound = true;
                    foreach (var posDir in posDirSteps)
                    {
                        if (HandBasePushArmBlockers(posDir.position, direction))
                        {
                            noBlockersFound = false;
                            break;
                        }
                    }

                    if (!noBlockersFound)
                    {
                        return false;
                    }
                    
                    // Tiles and matrices are gathered and every old cell is emptied before any
                    // tile is placed, because shifting in place would overwrite segments that have
                    // not moved yet (moving right, the segment at x would land on x + 1 before
                    // that one moved).
                    var newPositions = new List<Vector3Int>();
                    var tileList = new List<TileBase>();
                    var matrices = new List<Matrix4x4>();
                    
                    foreach (var posDir in posDirSteps)
                    {
                        var calculatedMovedPos = posDir.position + v2ToV3Int(direction);
                        newPositions.Add(calculatedMovedPos);
                        tileList.Add(level.handTilemap.GetTile(posDir.position));
                        matrices.Add(level.handTilemap.GetTransformMatrix(posDir.position));
                       level.handTilemap.SetTile(posDir.position, null);

                        if (level.handTilemap.GetTile(posDir.position) != null)
                        {
                            if (level.handTilemap.GetTile(posDir.position).name == TilePool.i.hand.name || level.handTilemap.GetTile(posDir.position).name == TilePool.i.handPressButton.name)
                            {
                                currentHandPos = calculatedMovedPos;
                            }
                        }
                    }

                    for (var i = 0; i < newPositions.Count; i++)
                    {
                        posDirSteps[i].position = newPositions[i];
                        level.handTilemap.SetTile(posDirSteps[i].position, tileList[i]);
                        level.handTilemap.SetTransformMatrix(posDirSteps[i].position, matrices[i]);
                    }
                }
                else      // MOVE OTHER HAND
                {
                    // The whole other arm must be able to move one cell: any blocked target
                    // cancels the push before anything changes.
                    bool noBlockersFound = true;
                    // A segment of the other arm cannot move onto a cell of this arm.
                    foreach (var posDir in otherHand.posDirSteps)
                    {
                        if (HandBasePushArmBlockers(posDir.position, direction) || IsThisHand(GetProjectedPosition(posDir.position, direction)))
                        {
                            noBlockersFound = false;
                            break;
                        }
                    }
                    
                    if (!noBlockersFound)
                    {
                        return false;
                    }
                    
                    var newPositions = new List<Vector3Int>();
                    var tileList = new List<TileBase>();
                    var matrices = new List<Matrix4x4>();
                    
                    foreach (var posDir in otherHand.posDirSteps)
                    {
                        var calculatedMovedPos = posDir.position + v2ToV3Int(direction);
                        if (level.handTilemap.GetTile(posDir.position) != null)
                        {
                            if (level.handTilemap.GetTile(posDir.position).name == TilePool.i.hand.name || level.handTilemap.GetTile(posDir.position).name == TilePool.i.handPressButton.name)
                            {
                                // The other hand's tip cell follows its tip tile so its next move
                                // projects from the right place.
                                otherHand.currentHandPos = calculatedMovedPos;
                            }
                        }
                        newPositions.Add(calculatedMovedPos);
                        tileList.Add(level.handTilemap.GetTile(posDir.position));
                        matrices.Add(level.handTilemap.GetTransformMatrix(posDir.position));

                        level.handTilemap.SetTile(posDir.position, null);
                    }

                    for (var i = 0; i < newPositions.Count; i++)
                    {
                        otherHand.posDirSteps[i].position = newPositions[i];
                        level.handTilemap.SetTile(otherHand.posDirSteps[i].position, tileList[i]);
                        level.handTilemap.SetTransformMatrix(otherHand.posDirSteps[i].position, matrices[i]);
                    }

                    // Moves the other hand's transform to the centre of its base's new cell, since
                    // SpawnBase and SpawnHand read positions from that transform.
                    var newTransform = level.handTilemap.CellToWorld(otherHand.posDirSteps[0].position);
                    var newXPos = newTransform.x + 0.5f;
                    var newYPos = newTransform.y + 0.5f;
                    otherHand.transform.localPosition = new Vector3(newXPos, newYPos, 0);
                }
            }

            // Places the pushed hand tile at its new cell with the rotation captured above.
            level.handTilemap.SetTile(position, null);
            level.handTilemap.SetTile(newPosition, handTileToPush);
            var matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(rotation), Vector3.one);
            level.handTilemap.SetTransformMatrix(newPosition, matrix);
        }
        else
        {
            // Element push: the tile moves one cell and keeps its rotation.
            level.elementTilemap.SetTile(position, null);
            level.elementTilemap.SetTile(newPosition, tileToPush);
            var matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(rotation), Vector3.one);
            level.elementTilemap.SetTransformMatrix(newPosition, matrix);
        }

        return true;
    }

    /// <summary>
    /// Linear scan over posDirSteps; the base cell counts too.
    /// </summary>
    bool IsThisHand(Vector3Int pos)
    {
        foreach (PositionDirection posDir in posDirSteps)
        {
            if (posDir.position == pos)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Rotation is applied only about z through the cell's transform matrix, with no offset and
    /// unit scale.
    /// </summary>
    private void RotateTile(Vector3Int tilePos, Vector3 eulerAngle)
    {
        var matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(eulerAngle), Vector3.one);
        level.handTilemap.SetTransformMatrix(tilePos, matrix);
    }

    /// <summary>
    /// Records the new tip step, spends one unit of length and repaints the old tip cell as an arm
    /// piece.
    /// </summary>
    private void AddNewArmSegment(Vector2 direction)
    {
        posDirSteps.Add(new PositionDirection(level.handTilemap.WorldToCell(currentHandPos), direction));
        lengthRemaining--;
        UpdateLengthText();
        
        // New position for the arm
        if (posDirSteps.Count >= 1)
        {
            // The second-to-last step is the cell the tip just left, and its stored direction is
            // how the arm entered it.
            var previousPos = posDirSteps[posDirSteps.Count - 2].position;
            
            // SET PREVIOUS POSITION TILE, not current!
            var rotation = Vector3.zero;
            TileBase tilebase = TilePool.i.armLine;

            // A bend exists when the new direction turns from the entry direction. Example:
            // entered moving up, now moving right, so isBendDownRight holds and the bend tile is
            // set at 0 degrees.
            bool bentArm = isBendDownLeft(direction, posDirSteps[posDirSteps.Count - 2].direction) || isBendDownRight(direction, posDirSteps[posDirSteps.Count - 2].direction) || isBendUpLeft(direction, posDirSteps[posDirSteps.Count - 2].direction) || isBendUpRight(direction, posDirSteps[posDirSteps.Count - 2].direction);

            if (bentArm)
            {
                rotation = BendToEuler(direction, posDirSteps[posDirSteps.Count - 2].direction);
                tilebase = TilePool.i.armBend;
            }
            else if (isLeft(direction) || isRight(direction))
            {
                rotation = DirectionToEuler(Vector3.left);
            }
            else
            {
                rotation = DirectionToEuler(Vector3.up);
            }
            
            level.handTilemap.SetTile(previousPos, tilebase);
            RotateTile(previousPos, rotation);
        }
    }

    /// <summary>
    /// Rewinding first keeps repeated punches from stacking their scale; a zero count is wrapped in
    /// a colour tag built from the hex form of the colour.
    /// </summary>
    public void UpdateLengthText()
    {
        lengthText.transform.DORewind();
        lengthText.transform.DOPunchScale(Vector3.one, 0.2f);
        if (lengthRemaining == 0)
        {
            lengthText.text = "<color=#" + ColorUtility.ToHtmlStringRGB(noLengthRemainingTextColor) + ">" + lengthRemaining + "</color>";
        }
        else
        {
            lengthText.text = lengthRemaining.ToString();
        }
    }

    /// <summary>
    /// Drops the tip step; MoveHand has already moved the tip tile onto the cell the popped step's
    /// predecessor names.
    /// </summary>
    void RemoveArmSegment()
    {
        posDirSteps.RemoveAt(posDirSteps.Count - 1);
        lengthRemaining++;
        UpdateLengthText();
    }

    /// <summary>
    /// z rotation for the tip: up 0, left 90, down 180, and anything else 270.
    /// </summary>
    Vector3 DirectionToEuler(Vector2 direction)
    {
        if (isDown(direction))
        {
            return new Vector3(0, 0, 180);
        }

        if (isUp(direction))
        {
            return new Vector3(0, 0, 0);
        }

        if (isLeft(direction))
        {
            return new Vector3(0, 0, 90);
        }

        return new Vector3(0, 0, 270);
    }
    
    Vector3 DirectionToEulerForBase(Vector2 direction)
    {
        if (isDown(direction))
        {
            if (!isLeftHand)
                return new Vector3(0, 0, 270);
            
            return new Vector3(0, 0, 90);
        }

        if (isUp(direction))
        {
            if (!isLeftHand)
                return new Vector3(0, 0, 90);
            
            return new Vector3(0, 0, 270);
        }

        // Direction left or right doesn't matter for direction, the sprite looks the same
        return Vector3.zero;
    }

    /// <summary>
    /// Inverse of DirectionToEuler; any angle not matching 180, 0 or 90 is read as right.
    /// </summary>
    Vector3 EulerToDirection(Vector3 eulerAngles)
    {
        if (eulerAngles == new Vector3(0, 0, 180))
        {
            return Vector3.down;
        }

        if (eulerAngles == new Vector3(0, 0, 0))
        {
            return Vector3.up;
        }

        if (eulerAngles == new Vector3(0, 0, 90))
        {
            return Vector3.left;
        }

        return Vector3.right;
    }

    /// <summary>
    /// Chooses the bend sprite rotation from the pair of directions: 270, 0, 180, or 90 for the
    /// remaining up-right case.
    /// </summary>
    Vector3 BendToEuler(Vector2 newDir, Vector2 prevDir)
    {
        if (isBendDownLeft(newDir, prevDir))
        {
            return new Vector3(0, 0, 270);
        }

        if (isBendDownRight(newDir, prevDir))
        {
            return new Vector3(0, 0, 0);
        }

        if (isBendUpLeft(newDir, prevDir))
        {
            return new Vector3(0, 0, 180);
        }

        return new Vector3(0, 0, 90);
    }

    /// <summary>
    /// Second-to-last step; needs at least two steps in the list.
    /// </summary>
    PositionDirection previousPosDir => posDirSteps[posDirSteps.Count - 2];

    Vector3Int GetProjectedPosition(Vector3Int posBeingMoved, Vector2 direction) => posBeingMoved + v2ToV3Int(direction);

    /// <summary>
    /// Moving onto the previous step's cell counts as retracting.
    /// </summary>
    bool isMovingToPreviousSpace(Vector2 direction)
    {
        return previousPosDir.position == GetProjectedPosition(currentHandPos, direction);
    }

    /// <summary>
    /// True only when the two directions are exact opposites, so the tips face each other.
    /// </summary>
    bool isApproachingFromOppositeDirection(Vector2 dir, Vector2 buttonDir)
    {
        bool leftRightAppr = isLeft(dir) && isRight(buttonDir);
        bool rightLeftAppr = isRight(dir) && isLeft(buttonDir);
        bool upDownAppr = isUp(dir) && isDown(buttonDir);
        bool downUpAppr = isDown(dir) && isUp(buttonDir);

        return leftRightAppr || rightLeftAppr || upDownAppr || downUpAppr;
    }

    /// <summary>
    /// Used for whole-arm pushes: a segment is blocked by an element tile or a closed door at its
    /// target; arm tiles are not checked here.
    /// </summary>
    bool HandBasePushArmBlockers(Vector3Int posBeingMoved, Vector2 direction)
    {
        if (level.elementTilemap.GetTile(GetProjectedPosition(posBeingMoved, direction)) != null)
        {
            return true;
        }
        
        if (level.buttonTilemap.GetTile(GetProjectedPosition(posBeingMoved, direction)) != null && level.buttonTilemap.GetTile(GetProjectedPosition(posBeingMoved, direction)).name == TilePool.i.doorClosed.name)
        {
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// Any tile on the element, hand or button tilemap counts, so open buttons also route the move
    /// through the tile-name checks.
    /// </summary>
    bool ProjectedPositionHasBlocker(Vector3Int posBeingMoved, Vector2 direction)
        => level.elementTilemap.GetTile(GetProjectedPosition(posBeingMoved, direction)) != null ||
           level.handTilemap.GetTile(GetProjectedPosition(posBeingMoved, direction)) != null ||
           level.buttonTilemap.GetTile(GetProjectedPosition(posBeingMoved, direction)) != null;

    /// <summary>
    /// Same check limited to the given tilemap.
    /// </summary>
    bool ProjectedPositionHasBlocker(Vector3Int posBeingMoved, Vector2 direction, Tilemap tilemap)
        => tilemap.GetTile(GetProjectedPosition(posBeingMoved, direction)) != null;

    bool isLeft(Vector2 direction) => direction == Vector2.left;
    bool isRight(Vector2 direction) => direction == Vector2.right;
    bool isUp(Vector2 direction) => direction == Vector2.up;
    bool isDown(Vector2 direction) => direction == Vector2.down;

    /// <summary>
    /// Each bend predicate matches both travel orders that form the same corner, such as up after
    /// right or left after down.
    /// </summary>
    bool isBendUpLeft(Vector2 direction, Vector3 previousDirection) =>
        (isUp(direction) && isRight(previousDirection)) || (isLeft(direction) && isDown(previousDirection));

    bool isBendUpRight(Vector2 direction, Vector3 previousDirection) =>
        (isUp(direction) && isLeft(previousDirection)) || (isRight(direction) && isDown(previousDirection));

    bool isBendDownLeft(Vector2 direction, Vector3 previousDirection) =>
        (isDown(direction) && isRight(previousDirection)) || (isLeft(direction) && isUp(previousDirection));

    bool isBendDownRight(Vector2 direction, Vector3 previousDirection) =>
        (isDown(direction) && isLeft(previousDirection)) || (isRight(direction) && isUp(previousDirection));

    public void PrintSteps()
    {
        for (int i = 0; i < posDirSteps.Count; i++)
        {
        }
    }
}

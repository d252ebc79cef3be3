/// <summary>
/// Thirteen sound effect identifiers numbered 0 to 12; StepStack passes restart and undo to
/// SoundEffects.PlaySFX.
/// </summary>
public enum SFX
{
    armCut = 0,
    armDisappear = 1,
    blockPush = 2,
    buttomPress = 3,
    doorOpen = 4,
    endingClap = 5,
    endingJingle = 6,
    gameCompleteJingle = 7,
    handMove = 8,
    handNotMove = 9,
    restart = 10,
    undo = 11,
    woosh = 12,
}

/// <summary>
/// Two button action kinds, DoorToggle and DoorHoldOpen, numbered 0 and 1.
/// </summary>
public enum ButtonActionType
{
    DoorToggle = 0,
    DoorHoldOpen = 1,
}

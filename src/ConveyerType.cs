/// <summary>
/// Conveyor orientation: horizontal (LeftRight) or vertical (UpDown).
/// </summary>
public enum ConveyerType
{
    LeftRight,
    UpDown,
}

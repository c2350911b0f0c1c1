/// <summary>
/// Graphics quality steps, ordered and numbered 0 to 3 from lowest to highest.
/// </summary>
public enum QualityLevelType
{
    Low = 0,
    Medium = 1,
    High = 2,
    Extreme = 3,
}

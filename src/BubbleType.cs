/// <summary>
/// Kinds of bubble, with None as the default value.
/// </summary>
public enum BubbleType {
    None,
    Star,
    Band
}

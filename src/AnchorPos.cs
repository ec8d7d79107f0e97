/// <summary>
/// The corner of a rect a label position is measured from.
/// </summary>
public enum AnchorPos
{
    TL,
    TR,
    BL,
    BR
}

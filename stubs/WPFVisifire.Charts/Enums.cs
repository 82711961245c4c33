// Stand-in for the Visifire charts' enumerations, with only the members Dorsavo uses.
namespace Visifire.Charts
{
    /// <summary>How a series is drawn; the stand-in draws columns.</summary>
    public enum RenderAs
    {
        Column
    }

    /// <summary>Where a data point's label stands: above its column.</summary>
    public enum LabelStyles
    {
        OutSide
    }
}

namespace Jalterex.WPF.Base.UserControls.ButtonAsync
{
    /// <summary>
    /// A cell of the button's three by three grid, around the content in the middle.
    /// </summary>
    public enum AnimationLocation
    {
        Center,
        Top,
        Bottom,
        Left,
        Right,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }
}

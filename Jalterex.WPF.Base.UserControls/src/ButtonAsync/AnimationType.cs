namespace Jalterex.WPF.Base.UserControls.ButtonAsync
{
    /// <summary>
    /// How the animating content moves while the command runs.
    /// </summary>
    public enum AnimationType
    {
        Rotation
    }
}

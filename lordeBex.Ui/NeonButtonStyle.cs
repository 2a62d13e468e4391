namespace lordeBex.Ui
{
    internal enum NeonButtonStyle
    {
        Primary,
        Secondary,
        Ghost
    }
}

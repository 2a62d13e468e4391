namespace lordeBex.Ui
{
    internal enum IndicatorState
    {
        /// <summary>The resting state, drawn in the neutral colour.</summary>
        Idle,
        Ok,
        Warning,
        Error,
        Busy
    }
}

namespace lordeBex.Ui
{
    internal enum MessageKind
    {
        Info,
        Success,
        Warning,
        Error,
        Question
    }
}

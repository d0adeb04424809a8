namespace ControlStartUp
{
    /// <summary>
    /// Where the program is set to start with the system, from the --startup option: None, for
    /// every user (OS) or for the current user only.
    /// </summary>
    public enum LevelStartUp
    {
        None,
        OS,
        User
    }
}

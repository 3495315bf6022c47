namespace PanaCastAPI.PanaCast
{
    /// <summary>
    /// Reports a camera update's progress per component.
    /// </summary>
    public delegate void ProgressHandler(string updateComponent, int percent);
}

namespace BradeZo.Dispatch.LowCode
{
    /// <summary>
    /// The editor view an endpoint shows (Endpoint.EditorView); Init binds the view to its model.
    /// </summary>
    public interface IEditor
    {
        void Init();
    }
}

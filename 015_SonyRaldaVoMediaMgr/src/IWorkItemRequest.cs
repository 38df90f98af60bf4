namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>Uses to signal that you want us to "draw" a new item in the thread that is doing drawing.</summary>
    public interface IWorkItemRequest
    {
        /// <summary>Returns the next item.</summary>
        IItem Next();
    }
}

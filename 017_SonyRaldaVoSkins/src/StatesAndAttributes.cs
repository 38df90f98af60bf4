namespace Sony.RaldaVo.Skins.StatesAndAttributes
{
    /// <summary>
    /// The look a skinned item (a tab, a button face) is drawn in.
    /// </summary>
    public enum ItemState
    {
        Normal,
        Hot,
        Pressed,
        Disabled
    }
}

namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// Criteria linking OR, AND
    /// </summary>
    public enum LinkOperator
    {
        /// <summary>
        /// Logical AND
        /// </summary>
        AND = 0,

        /// <summary>
        /// Logical OR
        /// </summary>
        OR = 1
    }
}

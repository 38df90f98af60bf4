namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// Criteria Operator >, >=, <, <=, =, <>, ~
    /// </summary>
    public enum Operator
    {
        /// <summary>
        /// Great Than
        /// </summary>
        GreaterThan = 0,

        /// <summary>
        /// Greater Than Equals
        /// </summary>
        GreaterThanOrEquals = 1,

        /// <summary>
        /// Less Than
        /// </summary>
        LessThan = 2,

        /// <summary>
        /// Less Than Equals
        /// </summary>
        LessThanOrEquals = 3,

        /// <summary>
        /// Equals
        /// </summary>
        Equals = 4,

        /// <summary>
        /// Wildcard Text Match
        /// </summary>
        WildcardTextMatch = 5,

        /// <summary>
        /// Has Tag
        /// </summary>
        HasTag = 6
    }
}

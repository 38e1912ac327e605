namespace ALVITIA.Logging {

    /// <summary>
    /// Stands between a log call's own parameters and the caller-info parameters the compiler
    /// fills, so a caller never passes those by position.
    /// </summary>
    public struct LogWithOptionalParameterList {
    }

}

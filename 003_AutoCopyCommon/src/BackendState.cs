/*
 * Overall service states; Unknow, as the first member, is the enum's default value.
 */
namespace AutoCopyCommon
{
    public enum BackendState
    {
        Unknow,
        Standby,
        Ready,
        Running,
        Error
    }
}

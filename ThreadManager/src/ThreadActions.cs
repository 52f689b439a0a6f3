/*
 * Lists five job operations: stop, restart, start, resume and suspend.
 */
namespace ThreadManager
{
    public enum ThreadActions
    {
        Stop,
        Restart,
        Start,
        Resume,
        Suspend
    }
}

/*
 * Message carrying a task's stage; CalibrateAcc sends RESULTS when its timer ends.
 */
namespace ZenveRen.Sessions
{
    public class CheckTaskFinished
    {
        public enum Status { RUN, RESULTS, FINISHED }
        public Status TaskStatus { get; set; }
    }
}

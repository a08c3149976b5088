/*
 * Holds sessions keyed by name and derives counts from them: TotalSessions is the entry count and
 * SessionsCompleted counts those whose Passed flag is set, both computed from TaskList each time
 * they are read.
 */
using System.Collections.Generic;
using System.Linq;

namespace ZenveRen.Sessions
{
    public class SessionManager
    {
        public Dictionary<string, SessionBase> TaskList;
        public int TotalSessions { get { return TaskList.Count; } }
        public bool SessionsSaved { get; set; }
        public int CurrentSensor { get; set; }
        public int SessionsCompleted
        {
            get
            {
                return TaskList.Count(session => session.Value.Passed);
            }
        }

        public int FinalIdx { get; set; }

        public SessionManager()
        {
            TaskList = new Dictionary<string, SessionBase>();
            CurrentSensor = -1;
        }
    }
}

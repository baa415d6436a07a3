/*
 * Daily task state: a Circle counter and a list of TaskDef id and count pairs, which starts out
 * empty.
 */
using System.Collections.Generic;

namespace Girl
{
    public class TaskInfo
    {
        public int Circle { get; set; }
        public List<TaskDef> DailyTasksLst { get; set; } = new List<TaskDef>();


    }

    public class TaskDef
    {
        public int Id;
        public int Count;
    }

}

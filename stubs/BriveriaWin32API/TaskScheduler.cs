// Replacement for the maker's BriveriaWin32API.TaskScheduler (not in the project, served by no registry):
// registers and runs a logon task, handing the work on to the NuGet package TaskScheduler.
using System;
using System.Security.Principal;
using System.Xml;
using Microsoft.Win32.TaskScheduler;

namespace BriveriaWin32API.TaskScheduler
{
    /// <summary>
    /// The run levels of Task Scheduler (TASK_RUNLEVEL_LUA, TASK_RUNLEVEL_HIGHEST).
    /// </summary>
    public enum TASK_RUNLEVEL_TYPE
    {
        LUA = 0,
        HIGHEST = 1
    }

    public struct TaskSchedulerConfigure
    {
        public string TriggerId;
        /// <summary>
        /// Logon delay as an XML duration (e.g. PT30S); empty for none.
        /// </summary>
        public string DelayTime;
        public string TaskName;
        /// <summary>
        /// The group whose logon starts the task.
        /// </summary>
        public string Builtin;
        public TASK_RUNLEVEL_TYPE runlevel;
        public string FullPathOfExeFile;
        public string Parameter;
    }

    public class TaskSchedulerClass
    {
        private readonly string g_FolderPath;

        private TaskService g_TaskService;

        private TaskFolder g_TaskFolder;

        public TaskSchedulerClass(string FolderPath)
        {
            g_FolderPath = FolderPath;
        }

        /// <summary>
        /// Connects to Task Scheduler and opens the folder; false when it can't be reached.
        /// </summary>
        public bool Initialization()
        {
            try
            {
                g_TaskService = new TaskService();
                g_TaskFolder = g_TaskService.GetFolder(g_FolderPath);
            }
            catch (Exception)
            {
                CloseTask();
            }
            return g_TaskFolder != null;
        }

        public void InitConfigure(ref TaskSchedulerConfigure Configure)
        {
            Configure.TriggerId = string.Empty;
            Configure.DelayTime = string.Empty;
            Configure.TaskName = string.Empty;
            Configure.Builtin = string.Empty;
            Configure.runlevel = TASK_RUNLEVEL_TYPE.LUA;
            Configure.FullPathOfExeFile = string.Empty;
            Configure.Parameter = string.Empty;
        }

        /// <summary>
        /// The built-in Users group, named in the system's own language.
        /// </summary>
        public string GetUserGroupIDForMultiLanguage()
        {
            var usersSid = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
            return usersSid.Translate(typeof(NTAccount)).Value;
        }

        /// <summary>
        /// Registers (or replaces) a task that runs the program at logon of the group Builtin.
        /// </summary>
        public bool CreateTask(ref TaskSchedulerConfigure Configure)
        {
            try
            {
                var definition = g_TaskService.NewTask();
                var trigger = new LogonTrigger();
                trigger.Id = Configure.TriggerId;
                if (!string.IsNullOrEmpty(Configure.DelayTime))
                {
                    trigger.Delay = XmlConvert.ToTimeSpan(Configure.DelayTime);
                }
                definition.Triggers.Add(trigger);
                definition.Actions.Add(new ExecAction(Configure.FullPathOfExeFile, Configure.Parameter, null));
                definition.Principal.GroupId = Configure.Builtin;
                definition.Principal.RunLevel = (TaskRunLevel) Configure.runlevel;
                g_TaskFolder.RegisterTaskDefinition(Configure.TaskName, definition, TaskCreation.CreateOrUpdate, Configure.Builtin, null, TaskLogonType.Group, null);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool RunTask(string TaskName)
        {
            try
            {
                var task = g_TaskFolder.Tasks[TaskName];
                return (task != null) && (task.Run() != null);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void CloseTask()
        {
            if (g_TaskService != null)
            {
                g_TaskService.Dispose();
            }
            g_TaskService = null;
            g_TaskFolder = null;
        }
    }
}

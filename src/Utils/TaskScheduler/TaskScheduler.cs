/*
 * Keeps scheduled jobs in two places. One is an application-side Tasks list that is saved after
 * each change. The other, for jobs whose type includes the External flag, is the Windows Task
 * Scheduler root folder, reached through a lazily created TaskService. When asked to, CreateTask
 * updates the internal list before registering the Windows task, and RemoveTask undoes both. The
 * TaskInfo overload and CreateWeeklyTask build a trigger and pass it to the same CreateTask, and
 * Autorun uses it with a logon trigger.
 */
using Microsoft.Win32.TaskScheduler;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace ValvoZa.DW.Utils.TaskScheduler
{
    public class Scheduler
    {
        #region Constants

        /// <summary>
        /// Name of the Windows task that Autorun looks up, creates and deletes; disabling finds the
        /// existing task only by this exact name.
        /// </summary>
        const string TaskName_Autorun = "RC_ValvoZa_Autorun";
        #endregion Constants

        #region Properties
        /// <summary>
        /// Created on first need by CheckService and reused after that; while it is null, every
        /// check tries to create it again.
        /// </summary>
        static TaskService taskService;
        static Tasks tasks;
        public static Tasks Tasks 
        {
            get 
            { 
                return tasks; 
            }
            private set 
            {
                tasks = value;
            }
        }
        #endregion Properties

        /// <summary>
        /// The bit values match the library's DaysOfTheWeek (Sunday 1 through Saturday 64), which
        /// makes the direct cast to DaysOfTheWeek work. For example, MON | WED | FRI = 0x2 | 0x8 |
        /// 0x20 = 0x2A, and ALL is all seven bits together.
        /// </summary>
        [Flags]
        public enum Days
        {
            None = 0x0,
            SUN = 0x1,
            MON = 0x2,
            TUE = 0x4,
            WED = 0x8,
            THU = 0x10,
            FRI = 0x20,
            SAT = 0x40,
            ALL = 0x7F,
        }

        #region Methods

        /// <summary>
        /// Tries to create the service when it is missing, so callers only need the boolean result.
        /// </summary>
        private static bool CheckService()
        {
            if (taskService == null)
            {
                CreateTaskService();
            }

            return taskService != null;
        }

        private static void PrepareTaskDefinitionFlags(ref TaskDefinition td)
        {
            // Principal and run-level settings exist only from scheduler version 1.2 on. There the
            // task runs with highest privileges under the well-known BUILTIN Administrators group
            // SID, and a missed start is not run late.
            if (taskService.HighestSupportedVersion >= new Version(1,2))
            {
                td.Principal.RunLevel = TaskRunLevel.Highest;
                td.Settings.StartWhenAvailable = false;
                td.Principal.GroupId = "S-1-5-32-544";
                td.Principal.LogonType = TaskLogonType.Group;
            }
            
            // These apply to every version: the task may start and keep running on battery power
            // and neither waits for idle time nor stops when it ends.
            td.Settings.DisallowStartIfOnBatteries = false;
            td.Settings.IdleSettings.StopOnIdleEnd = false;
            td.Settings.StopIfGoingOnBatteries = false;
            td.Settings.RunOnlyIfIdle = false;
        }

        private static string GetCurrentUser()
        {
            if (string.IsNullOrEmpty(Environment.UserDomainName))
                return Environment.UserName;
            else
                return string.Format("{0}\\{1}", Environment.UserDomainName, Environment.UserName);
        }

        private static void CreateTaskService()
        {
            try
            {
                taskService = new TaskService();
            }
            catch (Exception err)
            {
                Logger.Report_Error(err, "Scheduler\nCreateTaskService");
            }
        }

        /// <summary>
        /// Removes the name from the internal list and saves it, but only when that list has been
        /// loaded. It then deletes any matching task in the scheduler root folder; scheduler errors
        /// go to Notifier rather than the log.
        /// </summary>
        public static void RemoveTask(string taskName)
        {
            if (string.IsNullOrEmpty(taskName)) return;
            if (!CheckService()) return;

            if (tasks != null)
            {
                tasks.Remove(taskName);
                tasks.Save();
            }

            try
            {
                foreach (var task in taskService.RootFolder.GetTasks())
                {
                    if (task.Name == taskName)
                    {
                        taskService.RootFolder.DeleteTask(taskName);
                    }
                }
            }
            catch (Exception ex)
            {
                Notifier.DebugError(ex);
            }
        }

        /// <summary>
        /// The empty pattern matches every task name. A task counts when any of its triggers has
        /// exactly the same runtime type as the sample trigger, so subclasses do not match. Tasks
        /// whose definition cannot be read are skipped, and a null sample makes every comparison
        /// throw, giving an empty list. Null is returned only when no service is available.
        /// </summary>
        public static List<Task> EnumerateTasks(Trigger trigger)
        {
            if (!CheckService()) return null;

            var matchingTasks = new List<Task>();
            foreach (var task in taskService.FindAllTasks(new System.Text.RegularExpressions.Regex("")))
            {
                try
                {
                    if (task.Definition == null) continue;
                    if (task.Definition.Triggers == null) continue;
                    if (task.Definition.Triggers.Count < 1) continue;

                    bool foundMatch = false;
                    foreach (var taskTrigger in task.Definition.Triggers)
                    {
                        if (taskTrigger.GetType() == trigger.GetType())
                        {
                            foundMatch = true;
                            break;
                        }
                    }

                    if (foundMatch)
                        matchingTasks.Add(task);
                }
                catch (Exception) { }
            }

            return matchingTasks;
        }

        public static void CreateTask(string taskName, string execPath, string args, string description, Trigger trigger, TaskType type, bool addToTasks = true)
        {
             // Internal
            if (type == TaskType.None) return;
            if (string.IsNullOrEmpty(taskName)) return;
            if (string.IsNullOrEmpty(execPath)) return;
            if (args == null) args = "";
            if (description == null) description = "";

            // With addToTasks set, an entry of the same name is replaced and the list is saved
            // before any Windows registration, so the internal entry exists even if registration
            // later fails.
            if (addToTasks)
            {
                if (tasks == null)
                    tasks = new Tasks();

                if (tasks != null)
                {
                    if (tasks.HasTask(taskName))
                    {
                        tasks.Remove(taskName);
                    }
                    tasks.Add(new TaskInfo(taskName, execPath, args, description, trigger, type));
                    tasks.Save();
                }
            }

            // Only types carrying the External flag reach the Windows scheduler; all other types
            // are stored internally only.
            if ((type & TaskType.External) != TaskType.External) return;

            // External
            if (!CheckService()) return;

            try
            {
                var td = taskService.NewTask();

                td.RegistrationInfo.Description = description;
                td.Triggers.Add(trigger);
                // The working directory is the executable's own folder.
                td.Actions.Add(new ExecAction(execPath, args, Path.GetDirectoryName(execPath)));
                PrepareTaskDefinitionFlags(ref td);

                // Version 1.2 and later register with no explicit user and rely on the group
                // principal set above; older versions register as the current user. CreateOrUpdate
                // already includes the Create flag, so an existing task with the same name is
                // overwritten.
                bool newVersion = taskService.HighestSupportedVersion >= (new Version(1, 2));
                taskService.RootFolder.RegisterTaskDefinition(taskName, td, TaskCreation.CreateOrUpdate | TaskCreation.Create, newVersion ? null : GetCurrentUser(), null, TaskLogonType.InteractiveToken, null);
            }
            catch (SchedulerException ex)
            {
                Notifier.DebugError(ex);
            }
            catch (Exception ex)
            {
                Logger.Report_Error(ex, "Scheduler\nCreateWeeklyTask");
            }
        }

        /// <summary>
        /// Maps the stored trigger kind to a new trigger with default settings; Weekly uses the
        /// saved day bits, and any other kind passes a null trigger on.
        /// </summary>
        public static void CreateTask(TaskInfo taskInfo, bool addToTasks = true)
        {
            if (taskInfo == null) return;
            try
            {
                Trigger trigger = null;

                switch (taskInfo.TriggerType)
                {
                    case TaskTriggerType.Time:
                        trigger = new TimeTrigger();
                        break;

                    case TaskTriggerType.Daily:
                        trigger = new DailyTrigger();
                        break;

                    case TaskTriggerType.Weekly:
                        trigger = new WeeklyTrigger((DaysOfTheWeek)taskInfo.Days);
                        break;

                    case TaskTriggerType.Logon:
                        trigger = new LogonTrigger();
                        break;
                }

                CreateTask(taskInfo.Name, taskInfo.ExecPath, taskInfo.Args, taskInfo.Description, trigger, taskInfo.Type, addToTasks);
            }
            catch (Exception ex)
            {
                Logger.Report_Error(ex, "Scheduler\nCreateTask");
            }
        }

        /// <summary>
        /// Days.None returns without creating anything. The start time becomes the trigger's start
        /// boundary, and the default addToTasks also puts the task into the internal list unless
        /// its type is None.
        /// </summary>
        public static void CreateWeeklyTask(string taskName, string execPath, string args, string description, Days days, DateTime start, TaskType taskType)
        {
            if (string.IsNullOrEmpty(taskName)) return;
            if (string.IsNullOrEmpty(execPath)) return;
            if (args == null) args = "";
            if (description == null) description = "";

            if (days == Days.None) return;
            try
            {
                var trigger = new WeeklyTrigger((DaysOfTheWeek)days);
                trigger.StartBoundary = start;

                CreateTask(taskName, execPath, args, description, trigger, taskType);
            }
            catch (SchedulerException ex)
            {
                Notifier.DebugError(ex);
            }
            catch (Exception ex)
            {
                Logger.Report_Error(ex, "Scheduler\nCreateWeeklyTask");
            }
        }

        /// <summary>
        /// Enabling creates the logon-triggered task for the current executable only when no task
        /// with that name is found; disabling removes it from both the list and the scheduler.
        /// </summary>
        private static void Autorun(bool enable)
        {
            if (!CheckService()) return;

            try
            {
                Task autorunTask = taskService.FindTask(TaskName_Autorun);

                if (enable)
                {
                    if (autorunTask == null)
                    {
                        CreateTask(
                            TaskName_Autorun,
                            Application.ExecutablePath, "", "Launches ValvoZa after Windows Boot",
                            new LogonTrigger(),
                            TaskType.External,
                            true
                            );
                    }
                }
                else
                {
                    RemoveTask(TaskName_Autorun);
                }
            }
            catch (Exception err)
            {
                Logger.Report_Error(err, "Scheduler\nAutorun");
            }
        }

        #endregion Methods

        /// <summary>
        /// Caught separately in CreateTask and CreateWeeklyTask and sent to Notifier.DebugError
        /// instead of the error log.
        /// </summary>
        public class SchedulerException : Exception
        {
            public SchedulerException() { }
            public SchedulerException(string message) : base(message) { }
        }
    }

    /// <summary>
    /// Carries an executable path and its argument string; both are set only through the
    /// constructor.
    /// </summary>
    public class TaskInfoEventArgs : EventArgs
    {
        public string ExecPath { get; private set; }
        public string Args { get; private set; }

        public TaskInfoEventArgs(string execPath, string args)
        {
            ExecPath = execPath;
            Args = args;
        }
    }
}

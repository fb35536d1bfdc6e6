/*
 * Keeps a list of scheduled tasks that is saved to and loaded from an XML file, and fires
 * in-process timers for tasks flagged Internal. Each TaskInfo computes the delay to its next start
 * and arms its own timer; when that timer elapses, it stops and raises the static Activated event
 * with the task's path and arguments. The list's own timer fires just after midnight, re-arms
 * itself and calls Update on every task to recompute that day's schedule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32.TaskScheduler;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using System.Timers;
using System.Threading;

namespace ValvoZa.DW.Utils.TaskScheduler {
    [Serializable]
    public class TaskInfo {
		#region Properties
        string _taskName;
        public string Name {
            get { return _taskName; }
            set { _taskName = value; }
        }

        string _execPath;
        public string ExecPath {
            get { return _execPath; }
            set { _execPath = value; }
        }

        string _args;
        public string Args {
            get { return _args; }
            set { _args = value; }
        }

        string _description;
        public string Description {
            get { return _description; }
            set { _description = value; }
        }

        TaskTriggerType _triggerType;
        public TaskTriggerType TriggerType {
            get { return _triggerType; }
            set { _triggerType = value; }
        }

        TaskType _type;
        public TaskType Type {
            get { return _type; }
            set { _type = value; }
        }
		
        DateTime _start;
        public DateTime Start {
            get { return _start; }
            set { _start = value; }
        }

        Scheduler.Days _days;
        public Scheduler.Days Days {
            get { return _days; }
            set { _days = value; }
        }
		#endregion
		
		/// <summary>
		/// Internal so Tasks.Remove can stop it; XmlSerializer saves only public members, so the
		/// timer is not persisted.
		/// </summary>
		internal System.Timers.Timer timer = new System.Timers.Timer();
        public TaskInfo(string taskName, string execPath, string args, string description,
                TaskTriggerType type, DateTime start, Scheduler.Days days, TaskType taskType) {
            try {
                Name = taskName;
                ExecPath = execPath;
                Args = args;
                Description = description;
                TriggerType = type;
				Type = taskType;
                Days = days;
                Start = start;
				
				timer.Elapsed += new ElapsedEventHandler(OnTimer);
				Update();
            } catch (Exception e) {
                Logger.Report_Error(e, ToString() + "\nConstructor1");
            }
        }

        /// <summary>
        /// Needed by XmlSerializer. With TaskType.None, Update returns at once, and the property
        /// setters used by deserialization arm nothing, so loaded tasks stay idle until
        /// Tasks.Update runs.
        /// </summary>
        public TaskInfo() : this("", "", "", "", TaskTriggerType.Custom, DateTime.MinValue, Scheduler.Days.None, TaskType.None) {}
		
        /// <summary>
        /// Copies the schedule from a trigger: logon clears Start and Days, daily takes the start,
        /// weekly takes start and days. Types match exactly, so other trigger types or a null
        /// trigger leave these fields at their defaults.
        /// </summary>
        public TaskInfo(string taskName, string execPath, string args, string description, Trigger trigger, TaskType taskType) {
            try {
                Name = taskName;
                ExecPath = execPath;
                Args = args;
                Description = description;
				Type = taskType;
				if (trigger != null) {
					_triggerType = trigger.TriggerType;
					if (trigger.GetType() == typeof(LogonTrigger)) {
						Start = DateTime.MinValue;
						Days = Scheduler.Days.None;
					} else if (trigger.GetType() == typeof(DailyTrigger)) {
						Start = ((DailyTrigger)trigger).StartBoundary;
					} else if (trigger.GetType() == typeof(WeeklyTrigger)) {
						Start = ((WeeklyTrigger)trigger).StartBoundary;
						// The cast keeps bit values; Update tests bit 2^DayOfWeek, matching the
						// library's DaysOfWeek where Sunday is 1 and Saturday is 64.
						Days = (Scheduler.Days)((WeeklyTrigger)trigger).DaysOfWeek;
					}
				}
				
				timer.Elapsed += new ElapsedEventHandler(OnTimer);
				Update();
				
            } catch (Exception e) {
                Logger.Report_Error(e, ToString() + "\nConstructor2");
            }
        }
		
		public void Update() {
			if ((Type & TaskType.Internal) != TaskType.Internal) {
				return;
			}
			
			timer.Stop();
			
            if (TriggerType == TaskTriggerType.Daily) {
                var now = DateTime.Now;
                // Only Start's time of day is used, on today's date. At 14:00 with Start 18:00 the
                // interval is 14,400,000 ms; with Start 09:30 it is negative, no timer is armed,
                // and the task waits for the midnight refresh.
                var timeToGo = new DateTime(now.Year, now.Month, now.Day, Start.Hour,
						Start.Minute, Start.Second) - DateTime.Now;
                int milliseconds = (int)timeToGo.TotalMilliseconds;
                if (milliseconds >= 0) {
                    timer.Interval = milliseconds;
                    timer.Start();
                }
            } else if (TriggerType == TaskTriggerType.Weekly) {
                var now = DateTime.Now;
				var day = DateTime.Now;

                // Days is a bit mask tested at bit 2^DayOfWeek, with Sunday as 0: on a Wednesday
                // (3) it tests Days & 8. If today's bit is unset, tomorrow is tried; if both are
                // unset, the timer stays stopped.
                if ((((int)Days) & (int)Math.Pow(2, (int)now.DayOfWeek)) != (int)Math.Pow(2, (int)now.DayOfWeek)) {
                    if ((((int)Days) & (int)Math.Pow(2, (int)now.AddDays(1).DayOfWeek)) != (int)Math.Pow(2, (int)now.AddDays(1).DayOfWeek)) { return; }
					day = now.AddDays(1);
                }

				// If today's bit is set but its time has passed, the result is negative and
				// nothing is armed; tomorrow is not tried in that case.
				var timeToGo = new DateTime(day.Year, day.Month, day.Day, Start.Hour, Start.Minute, Start.Second) - DateTime.Now;

                int milliseconds = (int)timeToGo.TotalMilliseconds;
                if (milliseconds >= 0) {
                    timer.Interval = milliseconds;
                    timer.Start();
                }
            }
		}
		
		/// <summary>
		/// Static, so one subscription hears every TaskInfo; the sender is the string
		/// "TaskActivated", and handlers run on the timer's thread-pool thread.
		/// </summary>
		public static event EventHandler<TaskInfoEventArgs> Activated;
		
		private static void OnActivated(TaskInfoEventArgs e) {
			EventHandler<TaskInfoEventArgs> handler = Activated;
			if (handler != null) {
				handler("TaskActivated", e);
			}
		}
		
		private void OnTimer(object sender, ElapsedEventArgs e) {
			// System.Timers.Timer repeats by default, so it is stopped to fire only once; only a
			// later Update re-arms it.
			timer.Stop();
			OnActivated(new TaskInfoEventArgs(ExecPath, Args));
		}
    }

    public class Tasks : List<TaskInfo> {
		System.Timers.Timer timer = new System.Timers.Timer();
        public static string DefaultFileName { get { return defFileName; } set { defFileName = value; } }
        static string defFileName = "schtasks.bin";
		public Tasks() {
			timer.Elapsed += new ElapsedEventHandler(OnTimer);
			UpdateInterval();
		}
		
		private void UpdateInterval() {
			timer.Stop();
			var tomorrow = DateTime.Now.AddDays(1);
			// One second past the coming midnight, so the refresh runs on the new date. At
			// 22:15:00 the interval is 1 h 45 min 1 s = 6,301,000 ms.
			timer.Interval = (int)(new DateTime(tomorrow.Year, tomorrow.Month, tomorrow.Day, 0, 0, 1) - DateTime.Now).TotalMilliseconds;
			timer.Start();
		}
		
        public static Tasks Load(string fileName) {
            Tasks tasks = new Tasks();

            // A missing name or file, or a deserialization exception, returns an empty list, never
            // null, because tasks still points at that list.
            if (string.IsNullOrEmpty(fileName)) return tasks;
            if (!File.Exists(fileName)) return tasks;

            try {
                XmlSerializer serializer = new XmlSerializer(typeof(Tasks));
                if (serializer != null) {
                    using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read)) {
                        // Deserializing creates a new Tasks, which starts its own midnight timer,
                        // and its items are built through the parameterless TaskInfo constructor;
                        // the empty list's timer is released.
                        Tasks empty = tasks;
                        tasks = serializer.Deserialize(stream) as Tasks;
                        empty.timer.Dispose();
                    }
                    if (tasks == null) { tasks = new Tasks(); }
                }
            } catch (Exception e) {
                Notifier.DebugError(e);
            }

            return tasks;
        }
		
        public static Tasks Load() {
			return Load(DefaultFileName);
		}
        public static void Save(Tasks tasks) {
            Save(DefaultFileName, tasks);
		}
        public void Save(string fileName) {
            Save(fileName, this);
        }
        public void Save() {
            this.Save(DefaultFileName);
        }
        /// <summary>
        /// An empty list is written too, so removing the last task empties the file.
        /// </summary>
        public static void Save(string fileName, Tasks tasks) {
            if (string.IsNullOrEmpty(fileName)) return;
            if (tasks == null) return;

            try {
                XmlSerializer serializer = new XmlSerializer(typeof(Tasks));
                if (serializer != null) {
                    using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write)) {
                        serializer.Serialize(stream, tasks);
                    }
                }
            } catch (Exception e) {
                Notifier.DebugError(e);
            }
        }

        /// <summary>
        /// Changes only the in-memory list; Save must be called to persist the removal.
        /// </summary>
        public void Remove(string taskName) {
            try {
                // Walks backwards so RemoveAt does not shift the items still to be checked; every
                // entry with that name is removed, and its timer stopped.
                for (int i = Count - 1; i >= 0; i--) {
                    if (this[i].Name == taskName) {
                        this[i].timer.Stop();
                        this.RemoveAt(i);
                    }
                }
            } catch (Exception) { }
        }

        public bool HasTask(string taskName) {
            try {
                for (int i = Count - 1; i >= 0; i--) {
                    if (this[i].Name == taskName)
                        return true;
                }
            } catch (Exception) { }
            return false;
        }
		
		private void OnTimer(object sender, ElapsedEventArgs e) {
			// The midnight timer is re-armed before the tasks refresh, so the next run stays
			// scheduled even if a task's Update throws.
			UpdateInterval();
			Update();
		}
		
		public void Update() {
			foreach(var task in this) {
				task.Update();
			}
		}
    }
}

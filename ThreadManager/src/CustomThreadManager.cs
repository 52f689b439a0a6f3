/*
 * Registers jobs, starts them under memory and thread-count limits, watches them and reports
 * changes as events. A Windows Forms timer ticks every 100 ms and reads CPU use, free physical
 * memory, managed heap size and the number of live jobs. It raises a manager-wide event with the
 * old and new value whenever one of these differs from the stored one. For each registered
 * CustomThread, it compares SharedData with a snapshot kept in OldSharedData and raises per-job
 * events for fields that changed. Each tick then calls ManageThreadsWithPriority, which rebuilds
 * or starts continuous jobs and starts waiting ordinary jobs, Highest priority band first. Jobs
 * added through AddThread are started only by later ticks, while StartCustomThread starts its job
 * at once and never puts it in the watched list.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Threading;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.Devices;
using System.Linq.Expressions;
using ThreadState = System.Threading.ThreadState;

namespace ThreadManager
{
    public class CustomThreadManager
    {
        #region Public Variables
        /// <summary>
        /// Per-job events pass the CustomThread and a ThreadEventArgs whose Value holds the field's
        /// new value, already copied into the snapshot.
        /// </summary>
        public delegate void ThreadEventHandler(CustomThread sender, ThreadEventArgs e);
        public event ThreadEventHandler ExceptionThrown;
        public event ThreadEventHandler OutputChanged;
        public event ThreadEventHandler ParameterObjectChanged;
        public event ThreadEventHandler ProcessorNumberChanged;
        public event ThreadEventHandler ThreadStatusChanged;
        public event ThreadEventHandler ProgressChanged;

        /// <summary>
        /// Manager-wide events pass the property name as a string plus the previous and new
        /// readings, boxed as object.
        /// </summary>
        public delegate void ValueEventHandler(string PropertyName,object OldValue,object NewValue);
        public event ValueEventHandler CPUUsageChanged;
        public event ValueEventHandler AvailableMemoryChanged;
        public event ValueEventHandler TotalMemoryUsedChanged;
        public event ValueEventHandler NoOfThreadsRunningChanged;
        /// <summary>
        /// Last free physical memory reading in bytes, written only by the timer tick.
        /// </summary>
        public ulong AvailableMemory;
        /// <summary>
        /// Live ManagedThreads at the last tick, counting continuous and ordinary jobs alike.
        /// </summary>
        public int NoOfThreadsRunning;
        public float CpuUsage;
        #endregion

        #region Private Variables
        /// <summary>
        /// Jobs the manager watches and starts; the tick, both AddThread overloads, RestartThread
        /// and StopAllThreads read and change it with no lock taken in this class.
        /// </summary>
        public List<CustomThread> CustomThreads = new List<CustomThread>();
        private System.Windows.Forms.Timer threaderManageTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Free physical memory below this many bytes, about 100 MB, blocks starting jobs and
        /// marks them with an error.
        /// </summary>
        public ulong MinimumMemoryRequired = 100000000;
        /// <summary>
        /// Set to true by RunThreadsOfPriority when no ordinary job is alive, and set to false
        /// after a continuous job is started or rebuilt.
        /// </summary>
        public bool AllThreadsStopped = true;
        /// <summary>
        /// When false, continuous jobs are neither started nor rebuilt, but ordinary jobs are still
        /// scheduled.
        /// </summary>
        public bool RunContininousThread = true;
        private ComputerInfo cInfo = new ComputerInfo();
        private PerformanceCounter cpuCounter;

        public string ContinousThreadOutput = "";
        /// <summary>
        /// Log of scheduling failures written by the tick, as a timestamp line followed by an
        /// "message innerExc: inner" line.
        /// </summary>
        public string ManagerThreadOutput = "";
        public int AvailableCPUs = 1;
        /// <summary>
        /// Default processor count for a job when cpusToUse is passed as 0.
        /// </summary>
        private int NoOfCPUsToUse = 1;
        /// <summary>
        /// Incremented with Interlocked; AddThread uses the incremented value as the job's
        /// SerialNo.
        /// </summary>
        private int NoOfThreads = 0;
        /// <summary>
        /// -1 means no cap; otherwise a new ordinary job starts only while fewer than this many
        /// ordinary jobs are alive, and continuous jobs are not counted.
        /// </summary>
        public int MaxThreadsToRun = -1;
        /// <summary>
        /// -1 means no limit; otherwise it is compared in bytes with GC.GetTotalMemory, and a heap
        /// at or above it blocks starting jobs.
        /// </summary>
        public long MaxMemorySize = -1;
        /// <summary>
        /// Managed heap size in bytes after the forced collections of the last tick.
        /// </summary>
        public long TotalMemoryUsed{ get; set; }
        #endregion

        /// <summary>
        /// Constructor that sets up the cpu counter and the manager timer
        /// </summary>
		#region Constructor
        public CustomThreadManager()
		{
			// Logical processor count, which is also the default width of every job's affinity
			// mask.
			AvailableCPUs = Environment.ProcessorCount;
            NoOfCPUsToUse = AvailableCPUs;

            // Total processor time over all processors as a percentage; a rate counter like this
            // returns 0 on its first NextValue, because it needs two samples.
            cpuCounter = new PerformanceCounter();
            cpuCounter.CategoryName = "Processor";
            cpuCounter.CounterName = "% Processor Time";
            cpuCounter.InstanceName = "_Total";  

            //Set up the timer 
            threaderManageTimer.Interval = 100;
            // A Forms timer raises Tick through the message loop of the thread that created the
            // manager, so ticks and every event raised from them run on that thread.
            threaderManageTimer.Tick += new EventHandler(threaderManageTimer_Tick);
            threaderManageTimer.Enabled = true;
        }
        #endregion
        /// <summary>
        /// Runs one monitoring and scheduling pass; the outer catch means a failure ends only the
        /// current pass, and the next tick tries again.
        /// </summary>
        private void threaderManageTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                //start Checking the Performance Counters
                var cpuusage = getCurrentCpuUsage();
                // The float is compared exactly, so any change in the counter raises
                // CPUUsageChanged.
                if (CpuUsage != cpuusage)
                {
                    float tempcpu = CpuUsage;
                    CpuUsage = cpuusage;
                    OnCPUUsageChanged("CpuUsage", tempcpu, cpuusage);
                }
                var memavailable = cInfo.AvailablePhysicalMemory;
                if (memavailable != AvailableMemory)
                {
                    ulong tempmem = AvailableMemory;
                    AvailableMemory = memavailable;
                    OnAvailableMemoryChanged("AvailableMemory", tempmem, memavailable);
                }
                //forcing garbage collection to get proper values
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                var totalmemoryused = GC.GetTotalMemory(true);
                if (totalmemoryused != TotalMemoryUsed)
                {
                    long tempmem = TotalMemoryUsed;
                    TotalMemoryUsed = totalmemoryused;
                    OnTotalMemoryUsedChanged("TotalMemoryUsed", tempmem, TotalMemoryUsed);
                }
                // A job counts as running only while its managed thread is alive, so unstarted and
                // finished jobs are both excluded.
                var threadsrunning = CustomThreads.Where(t => t.ManagedThread.IsAlive).Count();
                if (threadsrunning != NoOfThreadsRunning)
                {
                    int tempcount = NoOfThreadsRunning;
                    NoOfThreadsRunning = threadsrunning;
                    OnNoOfThreadsRunningChanged("NoOfThreadsRunning", tempcount, threadsrunning);
                }
                // The loop walks a copy, so handlers raised inside it may change CustomThreads;
                // the lookup below skips jobs removed in the meantime and throws if two jobs share
                // a name, which ends the tick in the outer catch.
                List<CustomThread> temp = new List<CustomThread>();
                temp.AddRange(CustomThreads);
                foreach (CustomThread thread in temp)
                {
                    if (CustomThreads.SingleOrDefault(t => t.ThreadName == thread.ThreadName) != null)
                    {
                        // The first tick that sees a job only takes the snapshot, so its changes
                        // are reported from the next tick on.
                        if (thread.OldSharedData == null)
                        {
                            thread.OldSharedData = new ThreadSharedData()
                            {
                                CPUUsage = thread.SharedData.CPUUsage,
                                MemoryAvailable = thread.SharedData.MemoryAvailable,
                                Output = thread.SharedData.Output,
                                ParameterObject = thread.SharedData.ParameterObject,
                                ProcessorNumber = thread.SharedData.ProcessorNumber,
                                ThreadException = thread.SharedData.ThreadException,
                                ThreadName = thread.SharedData.ThreadName,
                                ThreadStatus = thread.SharedData.ThreadStatus,
                                WaitHandle = thread.SharedData.WaitHandle
                            };
                        }
                        else
                        {
                            // Each field follows the same pattern: the snapshot is updated before
                            // the event is raised, so one change is reported once and handlers see
                            // the snapshot already current.
                            if (thread.OldSharedData.Output != thread.SharedData.Output)
                            {
                                thread.OldSharedData.Output = thread.SharedData.Output;
                                OnOutputChanged(thread, new ThreadEventArgs() { Value = thread.SharedData.Output });
                            }
                            if (thread.OldSharedData.ThreadException != thread.SharedData.ThreadException)
                            {
                                thread.OldSharedData.ThreadException = thread.SharedData.ThreadException;
                                OnExceptionThrown(thread, new ThreadEventArgs() { Value = thread.SharedData.ThreadException });
                            }
                            if (thread.OldSharedData.ParameterObject != thread.SharedData.ParameterObject)
                            {
                                thread.OldSharedData.ParameterObject = thread.SharedData.ParameterObject;
                                OnParameterObjectChanged(thread, new ThreadEventArgs() { Value = thread.SharedData.ParameterObject });

                            }
                            // The status written by the job itself is replaced by the real state
                            // of the managed thread before it is compared.
                            thread.SharedData.ThreadStatus = thread.ManagedThread.ThreadState;
                            if (thread.OldSharedData.ThreadStatus != thread.SharedData.ThreadStatus)
                            {
                                thread.OldSharedData.ThreadStatus = thread.SharedData.ThreadStatus;
                                OnThreadStatusChanged(thread, new ThreadEventArgs() { Value = thread.SharedData.ThreadStatus });
                            }
                            if (thread.OldSharedData.Progress != thread.SharedData.Progress)
                            {
                                thread.OldSharedData.Progress = thread.SharedData.Progress;
                                OnProgressChanged(thread, new ThreadEventArgs() { Value = thread.SharedData.Progress });
                            }
                            //user cannot fetch the processorNumber of the thread in thread.
                            if (thread.ManagedThread.IsAlive)
                            {
                                thread.SharedData.ProcessorNumber = thread.GetProcessorNumber;
                                if (thread.OldSharedData.ProcessorNumber != thread.SharedData.ProcessorNumber)
                                {
                                    thread.OldSharedData.ProcessorNumber = thread.SharedData.ProcessorNumber;
                                    OnProcessorNumberChanged(thread, new ThreadEventArgs() { Value = thread.SharedData.ProcessorNumber });
                                }
                            }
                        }
                    }
                }
                // Scheduling errors go into ManagerThreadOutput instead of the console, so a
                // caller can show them.
                try
                {
   
                        //this is used by the function so that it will never get into deadlock state. This is the main function that decides
                        //if a thread should run
                        ManageThreadsWithPriority();
                  
                }
                catch (Exception exc)
                {
                    string innerMessage = exc.InnerException != null ? exc.InnerException.Message : "";
                    string err = exc.Message + " innerExc: " + innerMessage + Environment.NewLine;
                    // When the error repeats the last logged message (the last line that is not a
                    // timestamp), only a new timestamp is appended, so repeated failures do not
                    // repeat the message.
                    if (ManagerThreadOutput != "")
                    {
                        // Splits the log into non-empty lines and takes the last one that does not
                        // parse as a date, which is the last message. Example: if that line plus a
                        // newline equals err, only the new time is added, so a repeating failure
                        // grows the log by one timestamp per tick.
                        if (ManagerThreadOutput.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Last(line => !DateTime.TryParse(line, out DateTime time)) + Environment.NewLine != err)
                        {
                            //add the time of the output
                            ManagerThreadOutput = ManagerThreadOutput + System.DateTime.Now + Environment.NewLine;
                            //add the exception message
                            ManagerThreadOutput = ManagerThreadOutput + err;

                        }
                        else
                        {
                            //add the time of the output
                            ManagerThreadOutput = ManagerThreadOutput + System.DateTime.Now + Environment.NewLine;
                        }
                    }
                    else
                    {
                        //add the time of the output
                        ManagerThreadOutput = System.DateTime.Now + Environment.NewLine;
                        //add the exception message
                        ManagerThreadOutput = ManagerThreadOutput + err;
                    }
                }
            }
            catch (Exception exc)
            {
                // Only the message is written; the failing tick is dropped.
                Console.WriteLine(exc.Message);
            }
        }

        /// <summary>
        /// Blocks the caller: each live job is stopped and polled every 100 ms with no timeout, so
        /// ticks on the same thread wait too. The list is cleared only when no job is alive
        /// afterwards; otherwise it throws and keeps the list.
        /// </summary>
        public void StopAllThreads()
        {
            foreach (var thread in CustomThreads)
            {
                if (thread.ManagedThread.IsAlive)
                {
                    thread.StopThread();
                    while (thread.ManagedThread.IsAlive) { Thread.Sleep(100); }
                } 
            }
            if (CustomThreads.Where(t => t.ManagedThread.IsAlive).Count() == 0)
            {
                CustomThreads.Clear();
                return;
            }
            throw new Exception("Could not close all the threads!");
        }

        /// <summary>
        /// Adds the given job as it is, with no duplicate-name check, unlike the overload below.
        /// </summary>
        public void AddThread(CustomThread thread)
        {
            CustomThreads.Add(thread);
        }

        /// <summary>
        /// Each On method raises its event only when a handler is attached; they are public, so
        /// other code can raise them as well.
        /// </summary>
        public void OnExceptionThrown(CustomThread sender, ThreadEventArgs e)
        {
            if (ExceptionThrown != null)
            {
                ExceptionThrown(sender, e);
            }
        }
        public void OnProcessorNumberChanged(CustomThread sender, ThreadEventArgs e)
        {
            if (ProcessorNumberChanged != null)
            {
                ProcessorNumberChanged(sender, e);
            }
        }

        public void OnParameterObjectChanged(CustomThread sender, ThreadEventArgs e)
        {
            if (ParameterObjectChanged != null)
            {
                ParameterObjectChanged(sender, e);
            }
        }

        public void OnThreadStatusChanged(CustomThread sender, ThreadEventArgs e)
        {
            if (ThreadStatusChanged != null)
            {
                ThreadStatusChanged(sender, e);
            }
        }

        public void OnProgressChanged(CustomThread sender, ThreadEventArgs e)
        {
            if (ProgressChanged != null)
            {
                ProgressChanged(sender, e);
            }
        }

        public void OnOutputChanged(CustomThread sender, ThreadEventArgs e)
        {
            if (OutputChanged != null)
            {
                OutputChanged(sender, e);
            }
        }
        /// <summary>
        /// The manager-wide On methods raise only from the tick, and only when the reading differs
        /// from the stored value.
        /// </summary>
        public void OnCPUUsageChanged(string PropertyName,object OldValue, object NewValue)
        {
            if (CPUUsageChanged != null)
            {
                CPUUsageChanged(PropertyName,OldValue, NewValue);
            }
        }
        public void OnAvailableMemoryChanged(string PropertyName, object OldValue, object NewValue)
        {
            if (AvailableMemoryChanged != null)
            {
                AvailableMemoryChanged(PropertyName, OldValue, NewValue);
            }
        }
        public void OnTotalMemoryUsedChanged(string PropertyName, object OldValue, object NewValue)
        {
            if (TotalMemoryUsedChanged != null)
            {
                TotalMemoryUsedChanged(PropertyName, OldValue, NewValue);
            }
        }
        public void OnNoOfThreadsRunningChanged(string PropertyName, object OldValue, object NewValue)
        {
            if (NoOfThreadsRunningChanged != null)
            {
                NoOfThreadsRunningChanged(PropertyName, OldValue, NewValue);
            }
        }

        public int test { get; set; }
        /// <summary>
        /// Used to add a new thread to the ThreadManager.This CustomThread will be managed by the manager, which starts it.
        /// </summary>
        /// <param name="functionName">the name of the method to call in the thread</param>
        /// <param name="threaddata">the shared data used for the method</param>
        /// <param name="cpusToUse">how many cpus to use for this thread</param>
        /// <param name="priority">what is the priority of the thread</param>
        /// <param name="isContiniousThread">run this thread without ending</param>
        /// <param name="threadname">what is the name of the thread that you want to use</param>
        /// <returns>new CustomThread</returns>
        public CustomThread AddThread(Action<ThreadSharedData> functionName, ThreadSharedData threaddata, int cpusToUse = 0, ThreadPriority priority = ThreadPriority.Normal, bool isContiniousThread = false, string threadname = "")
        {
            // Only registers the job in the Unstarted state; a later tick starts it through
            // RunThreadsOfPriority, or through ManageThreadsWithPriority for continuous jobs.
            try
            {
                // The name is checked against existing managed thread names; a duplicate throws
                // before anything is created or counted.
                if(CustomThreads.Where(t => t.ManagedThread.Name == threadname).ToList().Count > 0)
                {
                    throw new Exception("Thread Name " + threadname + " already exists in the list");
                }
                   
                //check and assign the number of cpus to use
                if (cpusToUse == 0)
                {
                    // Passing 0 means use NoOfCPUsToUse, which is every logical processor by
                    // default.
                    cpusToUse = NoOfCPUsToUse;
                }
                //create the thread object here
                CustomThread th = new CustomThread(delegate()
                {
                    // The wrapper stores any exception from the job in its shared data, so the
                    // failure surfaces as ExceptionThrown on a later tick instead of escaping the
                    // thread.
                    try
                    {
                        //execute the required method here
                        functionName(threaddata);
                    }
                    catch (Exception e)
                    {
                        threaddata.ThreadException = new ThreadException(e, threaddata.ThreadName);
                    }
                    finally
                    {
                        // Runs whether the job ended normally or threw, although the tick later
                        // replaces this value with the real thread state.
                        threaddata.ThreadStatus = ThreadState.Stopped;
                    }
                }
                );
                // The counter is incremented when the job is added, so every job gets its own
                // SerialNo and each unnamed one its own name, e.g. "thread2" for the second job.
                th.SerialNo = Interlocked.Increment(ref NoOfThreads);
                th.Function = functionName;
                th.SharedData = threaddata;
                th.IsContiniousThread = isContiniousThread;
                // The mask sets the low cpusToUse bits. Example: cpusToUse = 4 gives 2^4 - 1 = 15,
                // binary 1111, which is processors 0 to 3.
                th.ProcessorAffinity = (int)Math.Pow(2, cpusToUse) - 1; //this is the bitmask to run the thread on particular processor

                //set the name of the managed thread
                if (threadname != "")
                {
                    // An empty name becomes "thread" plus SerialNo. Example: the third job added
                    // gets "thread3".
                    th.ManagedThread.Name = threadname;
                }
                else
                {
                    th.ManagedThread.Name = "thread" + th.SerialNo;
                }

                // The tick and RestartThread(CustomThread) look jobs up by ThreadName, while the
                // name-based Stop, Suspend, Resume and RestartThread look them up by
                // SharedData.ThreadName.
                th.ThreadName = th.ManagedThread.Name;
                //set the priority of the thread
                th.ManagedThread.Priority = priority;
                
                // The job stays Unstarted here and becomes eligible from the next tick.
                CustomThreads.Add(th);
                return th;
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        //This function is used when you want some other thread to change a value and you dont   know the name of the thread
        public void RestartThread(string threadname)
        {
            // Looks up the job by SharedData.ThreadName; no match passes null to the overload,
            // which throws "Thread not found!", and more than one match makes SingleOrDefault
            // throw.
            try
            {
                //find the required thread by thread name
                CustomThread th = CustomThreads.SingleOrDefault(t => t.SharedData.ThreadName == threadname);
                RestartThread(th);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
         
        //used by the manager for internal functionality
        public CustomThread RestartThread(CustomThread th)
        {
            // A finished managed thread cannot be started again, so a restart stops the job, drops
            // it, and registers a new unstarted job with the same function, shared data,
            // continuous flag and name. The returned job is the new one, and a later tick starts
            // it.
            try
            {
                //when the thread is found
                if (th != null)
                {
                    th.StopThread();
                    //removed th from the customThreads before starting a new thread
                    CustomThreads.Remove(CustomThreads.SingleOrDefault(t => t.ThreadName == th.ThreadName));

                    // Clearing the error and progress lets the tick report both resets as changes.
                    th.SharedData.ThreadException = null;
                    th.SharedData.Progress = 0;
                    // The new job gets Normal priority and the default processor count, not the
                    // old settings. If SharedData.ThreadName is empty, it also gets a fresh
                    // "threadN" name.
                    th = AddThread(th.Function, th.SharedData, 0, ThreadPriority.Normal, th.IsContiniousThread, th.SharedData.ThreadName);

                    return th;
                }
                else
                {
                    throw new Exception("Thread not found!");
                }

            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void StopThread(string threadname)
        {
            try
            {
                // Matched by SharedData.ThreadName; an unknown name throws instead of doing
                // nothing.
                CustomThread th = CustomThreads.SingleOrDefault(t => t.SharedData.ThreadName == threadname);
                if (th != null)
                {
                    th.StopThread();
                }
                else
                {
                    throw new Exception("Thread not found");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void SuspendThread(string threadname)
        {
            try
            {
                // Same lookup rule as StopThread(string); only an existing job is suspended.
                CustomThread th = CustomThreads.SingleOrDefault(t => t.SharedData.ThreadName == threadname);
                if (th != null)
                {
                    th.SuspendThread();
                }
                else
                {
                    throw new Exception("Thread not found!");
                }
            }
            catch (Exception e)
            {

                throw e;
            }
        }

        public void ResumeThread(string threadname)
        {
            try
            {
                // Same lookup rule as StopThread(string); only an existing job is resumed.
                CustomThread th = CustomThreads.SingleOrDefault(t => t.SharedData.ThreadName == threadname);
                if (th != null)
                {
                    th.ResumeThread();
                }
                else
                {
                    throw new Exception("Thread not found!");
                }
            }
            catch (Exception e)
            {

                throw e;
            }
        }

        /// <summary>
        /// Rebuilds every dead continuous job through RestartThread, so the rebuilt jobs start on
        /// later ticks. A failure is stored on that job, and the loop goes on with the rest.
        /// </summary>
        public void StartAllContiniousThreads()
        {
            try
            {
                if (RunContininousThread)
                {
                    var continousThreads = CustomThreads.Where(t => t.IsContiniousThread && !t.ManagedThread.IsAlive).ToList();
                    foreach (CustomThread th in continousThreads)
                    {
                        try
                        {
                            RestartThread(th);
                        }
                        catch (Exception exc)
                        {
                            th.SharedData.ThreadException = new ThreadException("Failed to start thread!", exc);
                        }

                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        #region Current Counters
        public float getCurrentCpuUsage()
        {
            // Percentage of total processor time over all processors, read from the counter set up
            // in the constructor.
            return cpuCounter.NextValue();
        }
        #endregion

        /// <summary>
        /// Runs once per tick. Continuous jobs are handled first, then ordinary jobs by priority
        /// band; any exception is rethrown to the tick, which logs it.
        /// </summary>
        public void ManageThreadsWithPriority()
        {
            try
            {
                if (RunContininousThread)
                {

                    // Picks continuous jobs whose thread is not alive and whose state is
                    // Unstarted, Aborted or Stopped, working from a copy so RestartThread may
                    // change CustomThreads.
                    var continousThreads = CustomThreads.Where(t => !t.ManagedThread.IsAlive &&
                        (t.ManagedThread.ThreadState == ThreadState.Unstarted || t.ManagedThread.ThreadState == ThreadState.Aborted || t.ManagedThread.ThreadState == ThreadState.Stopped) &&
                   t.IsContiniousThread).ToList();
                    foreach (CustomThread th in continousThreads)
                    {
                        var cpu = getCurrentCpuUsage();
                        var mem = cInfo.AvailablePhysicalMemory;
                        var memUsed = GC.GetTotalMemory(true);
                        // Low memory records an error and leaves the job unstarted until a later tick.
                        if (mem < MinimumMemoryRequired)
                        {
                            th.SharedData.ThreadException = new ThreadException("Sufficient memory not available!");
                        }
                        else if (MaxMemorySize == -1 || MaxMemorySize > memUsed)
                        {
                            th.SharedData.ThreadException = null;
                            th.SharedData.Progress = 0;
                            th.SharedData.WaitHandle.Set();
                            // An unstarted job is started directly. A stopped one is rebuilt
                            // instead, unless DoNotRun is true, and the rebuilt job is started as
                            // Unstarted by the next tick, about 100 ms later.
                            if (th.ManagedThread.ThreadState == ThreadState.Unstarted)
                            {
                                th.SharedData.DoNotRun = false;
                                th.Start();
                            }
                            else
                            {
                                if (th.SharedData.DoNotRun == false)
                                {
                                    RestartThread(th);
                                }
                            }
                            AllThreadsStopped = false;
                        }
                        else
                        {
                            th.SharedData.ThreadException = new ThreadException("Memory Size exceded the Maximum size!");
                        }
                    }
                }
                //start threads that are created by user and not managed by the manager
                RunThreadsOfPriority(ThreadPriority.Highest);
                RunThreadsOfPriority(ThreadPriority.AboveNormal);
                RunThreadsOfPriority(ThreadPriority.Normal);
                RunThreadsOfPriority(ThreadPriority.BelowNormal);
                RunThreadsOfPriority(ThreadPriority.Lowest);
            }
            catch (Exception e)
            {

                throw e;
            }
        }
        /// <summary>
        /// Starts waiting ordinary jobs of one priority while memory and the thread cap allow it.
        /// </summary>
        private void RunThreadsOfPriority(ThreadPriority priority)
        {
            //when there are custom thread in the CustomThreads list and in unstarted state then run those threads first.. the below line checks 
            //for the active threads in the program
            int currentactivethreads = CustomThreads.Where(t => t.ManagedThread.IsAlive && !t.IsContiniousThread).Count();
            if (currentactivethreads == 0)
            {
                AllThreadsStopped = true;
            }
            // Takes unstarted ordinary jobs of this priority ordered by ManagedThreadId, and works
            // on a copy of them.
            foreach (var th in CustomThreads.Where(t => !t.IsContiniousThread && t.ManagedThread.ThreadState == ThreadState.Unstarted &&
                !t.ManagedThread.IsAlive && t.ManagedThread.Priority == priority).ToList().OrderBy(t => t.ManagedThread.ManagedThreadId))
            {
                try
                {
                    var cpuusage = getCurrentCpuUsage();
                    var mem = cInfo.AvailablePhysicalMemory;
                    var memUsed = GC.GetTotalMemory(true);
                    // Low memory or a heap at the cap puts the error on the first waiting job only
                    // and stops this band; the remaining bands make the same checks.
                    if (mem < MinimumMemoryRequired)
                    {
                        th.SharedData.ThreadException = new ThreadException("Sufficient memory not available!");
                        break;
                    }
                    if (MaxMemorySize != -1 && MaxMemorySize <= memUsed)
                    {
                        th.SharedData.ThreadException = new ThreadException("Memory Size exceded the Maximum size!");
                        break;
                    }
                    //start the thread when the maximum number of running threads is not reached
                    if (MaxThreadsToRun > currentactivethreads || MaxThreadsToRun == -1)
                    {
                        th.SharedData.ThreadException = null;
                        th.SharedData.Progress = 0;
                        // Resetting MemoryAvailable to 0 before the start means the reading is
                        // taken again once the thread runs.
                        th.SharedData.MemoryAvailable = 0; //seeing the memory availability after a thread is created. 
                        th.SharedData.WaitHandle.Set();
                        th.Start();
                        currentactivethreads++;

                    }
                    else
                    {
                        break;
                    }
                }
                catch (Exception exc)
                {
                    // A failing start marks that job and moves on to the next one.
                    th.SharedData.ThreadException = new ThreadException("Failed to start thread!", exc);

                }
            }
        }
        /// <summary>
        /// Starts the job at once without adding it to CustomThreads, so it gets no change events
        /// and does not count toward MaxThreadsToRun. Unnamed jobs are called "CustomThread", and
        /// NoOfThreads is raised only when the thread body begins.
        /// </summary>
        public CustomThread StartCustomThread(Action<ThreadSharedData> functionName, ThreadSharedData threaddata, int cpusToUse = 0, ThreadPriority priority = ThreadPriority.Normal, bool isContiniousThread = false, string threadname = "")
        {
            try
            {

                //check and assign the number of cpus to use
                if (cpusToUse == 0)
                {
                    cpusToUse = NoOfCPUsToUse;
                }
                //create the thread object here
                CustomThread th = new CustomThread(delegate()
                {
                    Interlocked.Increment(ref NoOfThreads);
                    try
                    {
                        //execute the required method here
                        functionName(threaddata);
                    }
                    catch (Exception e)
                    {
                        threaddata.ThreadException = new ThreadException(e, threaddata.ThreadName);
                    
                    }
                }
                );

                th.SharedData = threaddata;
                th.IsContiniousThread = isContiniousThread;
                // Same mask as in AddThread; for example, 2 processors give 3, which is processors
                // 0 and 1.
                th.ProcessorAffinity = (int)Math.Pow(2, cpusToUse) - 1; //this is the bitmask to run the thread on particular processor


                //set the name of the managed thread
                if (threadname != "")
                {
                    th.ManagedThread.Name = threadname;
                }
                else
                {
                    th.ManagedThread.Name = "CustomThread";
                }

                th.ThreadName = th.ManagedThread.Name;
                //start the thread
                th.ManagedThread.Priority = priority;
                th.Start();
                return th;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}

/*
 * Runs a delegate on a new thread that is held to one OS thread and limited to a
 * processor-affinity mask, and turns changes in a shared, observable data object into typed
 * events. ThreadSharedData raises PropertyChanged only when a notifying property gets a different
 * value. Once CustomThread has subscribed through its SharedData setter, it maps each property
 * name to one of its own events, carrying the new value. Suspend and resume work by resetting and
 * setting that object's ManualResetEvent, which affects the worker only if the worker's code waits
 * on it. The usual order is: construct with a delegate, assign SharedData and ProcessorAffinity,
 * then call the matching Start overload once.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.Linq;
using System.Diagnostics;
using System.ComponentModel;
namespace ThreadManager
{
    /// <summary>
    /// Carries the new value of whichever shared property changed, boxed as object, so handlers
    /// must cast it according to the event they subscribed to.
    /// </summary>
    public class ThreadEventArgs:EventArgs
    {
        public object Value { get; set; }        
    }
    public class ThreadException : Exception
    {
        public int ThreadID { get; set; }
        public String ThreadName { get; set; }
        public ThreadActions ActionToTake { get; set; }
        public ThreadException(string msg) : base(msg)
        {
        }
        public ThreadException(string msg, Exception innerex) : base(msg, innerex)
        {           
        }
        /// <summary>
        /// Copies only the message and inner exception of ex, not ex itself, so ex's own type and
        /// stack trace are not kept; ThreadID is 0 when omitted.
        /// </summary>
        public ThreadException(Exception ex,string threadName,int threadID=0) : base(ex.Message, ex.InnerException)
        {
            this.ThreadID = threadID;
            this.ThreadName=threadName;
        }
    }
    public class CustomThread
    {
        #region Native Code Methods
        //Get the current thread ID

        [DllImport("kernel32.dll")]
        public static extern int GetCurrentThreadId();
        //Retrieves the number of the processor the current thread was running
        //on during the call to this function.
        [DllImport("kernel32.dll")]
        public static extern int GetCurrentProcessorNumber();
        #endregion Native Code Methods

        #region Private property and objects
        /// <summary>
        /// Exactly one of these two delegates is set, depending on which public constructor was
        /// used, and each Start overload checks that its own delegate is the one present.
        /// </summary>
        private ThreadStart threadStart;
        private ParameterizedThreadStart parameterizedThreadStart;
        private Thread thread;
        private ThreadSharedData _SharedData;
        #endregion Private property and objects

        public ThreadSharedData OldSharedData;
        public Action<ThreadSharedData> Function;
        
        #region Thread event declaration
        /// <summary>
        /// These events are raised synchronously on whichever thread assigned the shared property,
        /// which is usually the worker rather than the thread that subscribed.
        /// </summary>
        public event ThreadEventHandler ExceptionThrown;
        public event ThreadEventHandler OutputChanged;
        public event ThreadEventHandler ParameterObjectChanged;
        public event ThreadEventHandler ProcessorNumberChanged;
        public event ThreadEventHandler ThreadStatusChanged;
        public event ThreadEventHandler MemoryAvailableChanged;
        public event ThreadEventHandler CPUUsageChanged;
        public event ThreadEventHandler ProgressChanged;
        #endregion Thread event declaration

        public delegate void ThreadEventHandler(CustomThread sender, ThreadEventArgs e);      
        public int SerialNo { get; set; }
        public DateTime StartTime { get; set; }
        public bool IsContiniousThread { get; set; }
        public string ThreadName { get; set; }
        /// <summary>
        /// A null assignment is ignored, so once set, the shared data cannot be cleared. Replacing
        /// it first unsubscribes from the previous instance, so that instance no longer raises this
        /// object's events. The constructors' null assignments therefore have no effect.
        /// </summary>
        public ThreadSharedData SharedData
        {
            get
            {
                return _SharedData;
            }
            set
            {
                if (value != null)
                {
                    if(_SharedData!=null)
                    {
                        _SharedData.PropertyChanged-=_SharedData_PropertyChanged;
                    }
                    _SharedData = value;
                    _SharedData.PropertyChanged+= _SharedData_PropertyChanged;
                }
            }
        }
        /// <summary>
        /// Covers all eight notifying properties of ThreadSharedData; any other name is ignored.
        /// The handler is only ever attached to ThreadSharedData instances, so the cast is expected
        /// to succeed.
        /// </summary>
        private void _SharedData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ThreadSharedData tsd= sender as ThreadSharedData;

            switch (e.PropertyName)
            {
                case "ThreadException":
                    OnExceptionThrown(this, new ThreadEventArgs() { Value = tsd.ThreadException });
                    break;
                case "Output":
                    OnOutputChanged(this, new ThreadEventArgs() { Value = tsd.Output });
                    break;
                case "ProcessorNumber":
                    OnProcessorNumberChanged(this, new ThreadEventArgs() { Value = tsd.ProcessorNumber });
                    break;
                case "ParameterObject":
                    OnParameterObjectChanged(this, new ThreadEventArgs() { Value = tsd.ParameterObject });
                    break;
                case "ThreadStatus":
                    OnThreadStatusChanged(this, new ThreadEventArgs() { Value = tsd.ThreadStatus });
                    break;
                case "MemoryAvailable":
                    OnMemoryAvailableChanged(this, new ThreadEventArgs() { Value = tsd.MemoryAvailable });
                    break;
                case "CPUUsage":
                    OnCPUUsageChanged(this,new ThreadEventArgs() { Value=tsd.CPUUsage});
                    break;
                case "Progress":
                    OnProgressChanged(this, new ThreadEventArgs() { Value = tsd.Progress });
                    break;
            }
        }
        
        /// <summary>
        /// Bitmask of allowed processors, read on the worker thread when it starts, so it must be
        /// set before Start. Zero leaves the OS default in place. The constructors set it to 2^1 -
        /// 1 = 1, meaning only processor 0.
        /// </summary>
        public int ProcessorAffinity { get; set; }
        public Thread ManagedThread
        {
            get
            {
                return thread;
            }
        }
        #region All event declared in this class
        /// <summary>
        /// Each On method does nothing when no handler is attached.
        /// </summary>
        public void OnExceptionThrown(CustomThread sender,ThreadEventArgs e)
        {
            if (ExceptionThrown != null)
            {
                ExceptionThrown(sender,e);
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
        public void OnOutputChanged(CustomThread sender, ThreadEventArgs e)
        {
            if (OutputChanged != null)
            {
                OutputChanged(sender, e);
            }
        }
        public void OnThreadStatusChanged(CustomThread sender, ThreadEventArgs e)
        {
            if (ThreadStatusChanged != null)
            {
                ThreadStatusChanged(sender, e);
            }
        }
        public void OnMemoryAvailableChanged(CustomThread sender, ThreadEventArgs e)
        {
            if (MemoryAvailableChanged != null)
            {
                MemoryAvailableChanged(sender, e);
            }
        }
        public void OnCPUUsageChanged(CustomThread sender, ThreadEventArgs e)
        {
            if (CPUUsageChanged != null)
            {
                CPUUsageChanged(sender, e);
            }
        }
        public void OnProgressChanged(CustomThread sender, ThreadEventArgs e)
        {
            if (ProgressChanged != null)
            {
                ProgressChanged(sender, e);
            }
        }
        #endregion All event declared in this class

        /// <summary>
        /// The Thread is created around CustomThreadStart, which matches ParameterizedThreadStart,
        /// so the parameterless Thread.Start passes null as its parameter.
        /// </summary>
        private CustomThread()
        {
            this.thread = new Thread(this.CustomThreadStart);
            this.SharedData = null;            
            this.thread.Priority = ThreadPriority.Normal;
            this.ProcessorAffinity = (int)Math.Pow(2, 1) - 1;
            this.IsContiniousThread = false;
        }
        /// <summary>
        /// Chains to the private constructor and then repeats the same defaults for priority,
        /// affinity and the continuous flag.
        /// </summary>
        public CustomThread(ThreadStart threadStart) : this()
        {
            this.threadStart = threadStart;
            this.SharedData = null;
            this.thread.Priority = ThreadPriority.Normal;
            this.ProcessorAffinity = (int)Math.Pow(2,1)-1;
            this.IsContiniousThread = false;
        }
        public CustomThread(ParameterizedThreadStart threadStart) : this()
        {
            this.parameterizedThreadStart = threadStart;
            this.SharedData = null;
            this.thread.Priority = ThreadPriority.Normal;
            this.ProcessorAffinity = (int)Math.Pow(2, 1) - 1;
            this.IsContiniousThread = false;
        }


        /// <summary>
        /// Start Thread, call this method to run a non parameterized thread
        /// </summary>
        public void Start()
        {
            // Throws if this instance was built with a parameterized delegate. A second call fails
            // inside Thread.Start because a thread can only be started once. StartTime is recorded
            // after the thread has been launched.
            if (this.threadStart == null)
            {
                throw new InvalidOperationException();
            }
            this.thread.Start();            
            this.StartTime = DateTime.Now;
        }

        /// <summary>
        /// Start thread, call this method to run a parameterized thread
        /// </summary>
        /// <param name="parameter">Object Type parameter to be passed to the called function</param>
        public void Start(object parameter)
        {
            if (this.parameterizedThreadStart == null)
            {
                throw new InvalidOperationException();
            }
            // The parameter reaches CustomThreadStart on the new thread and is passed on unchanged
            // to the parameterized delegate.
            this.thread.Start(parameter);
            this.StartTime = DateTime.Now;
        }

        /// <summary>
        /// Stop Thread, force to stop the running thread
        /// </summary>
        public void StopThread()
        {
            try
            {
                ManagedThread.Abort();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Suspend thread, pause a thread so that it can be resumed later
        /// </summary>
        public void SuspendThread()
        {
            try
            {
                // Resetting makes the handle non-signaled, so the worker blocks only when its code
                // next waits on WaitHandle. This throws NullReferenceException if SharedData was
                // never assigned.
                this.SharedData.WaitHandle.Reset();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Resume thread, resume a suspended thread that has been suspended for a while
        /// </summary>
        public void ResumeThread()
        {
            try
            {
                // Setting the handle releases any worker blocked on it and lets later waits pass
                // immediately until the next reset.
                this.SharedData.WaitHandle.Set();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Runs on the new thread. BeginThreadAffinity tells the runtime this managed code must
        /// stay on the current OS thread. That keeps the ProcessThread found by OS thread id the
        /// same thread that runs the delegate, so the affinity change applies to it.
        /// </summary>
        private void CustomThreadStart(object parameter)
        {
            try
            {
                Thread.BeginThreadAffinity();
                //Change processor affinity to wanted one
                if (this.ProcessorAffinity != 0)
                {
                    // For example, ProcessorAffinity 6 (binary 110) becomes IntPtr(6) and allows
                    // processors 1 and 2; the mask is applied before the delegate runs, so all of
                    // the delegate's work is constrained.
                    CurrentThread.ProcessorAffinity = new IntPtr(this.ProcessorAffinity);
                }
                //Call the real thread function
                if (this.threadStart != null)
                {
                    this.threadStart();
                }
                else if (this.parameterizedThreadStart != null)
                {
                    this.parameterizedThreadStart(parameter);
                }
                else
                {
                    // Reached only if a public constructor was given a null delegate.
                    throw new InvalidOperationException();
                }
            }
            finally
            {                
                //Restore the process affinity, so the thread may run on any of its cores
                CurrentThread.ProcessorAffinity = Process.GetCurrentProcess().ProcessorAffinity;
                // Runs after the affinity has been widened back to the process mask, in the
                // finally block, so it is paired with BeginThreadAffinity even when the delegate
                // throws; the exception still propagates after this.
                Thread.EndThreadAffinity();
            }
        }
        //Get current unmanaged thread
        ProcessThread CurrentThread
        {
            get
            {
                // Takes a fresh snapshot of the process's threads on every access and finds the
                // one whose id equals the OS thread id; Single throws unless exactly one thread
                // matches.
                int id = GetCurrentThreadId();
                return Process.GetCurrentProcess().Threads.Cast<ProcessThread>().Where(
                    th => th.Id == id).Single();

                // see http://stackoverflow.com/questions/394816/how-to-get-hold-of-the-current-systemdiagnosticsprocessthread-instance
                // see http://stackoverflow.com/questions/2633628/can-i-get-id-of-the-current-managed-thread-in-c

            }

        }

        //Get current processor number
        public int GetProcessorNumber
        {
            get
            {
                // Reports the processor of the thread reading the property, not necessarily the
                // worker's, and the value can change as soon as the thread is rescheduled.
                return GetCurrentProcessorNumber();
            }
        }

    }

    /// <summary>
    /// State shared between the worker's code and the CustomThread that relays its changes. Each
    /// notifying setter compares old and new values and raises PropertyChanged only on a
    /// difference. ThreadName, DoNotRun and WaitHandle never notify. WaitHandle starts signaled, so
    /// waiters pass until SuspendThread resets it.
    /// </summary>
    public class ThreadSharedData : INotifyPropertyChanged
    {
        //Below properties doesn't need to notify client.
        public ManualResetEvent WaitHandle = new ManualResetEvent(true);
        public string ThreadName { get; set; }
        public bool DoNotRun { get; set; }

        private object _ParameterObject;
        public object ParameterObject
        {
            get
            {
                return _ParameterObject;
            }
            set
            {
                // object != compares references, so assigning a different boxed instance with an
                // equal value, such as a second boxed 5, still raises a notification.
                if (_ParameterObject != value)
                {
                    _ParameterObject = value;
                    NotifyPropertyChanged("ParameterObject");
                }
            }
        }
        private ThreadException _ThreadException;
        public ThreadException ThreadException
        {
            get
            {
                return _ThreadException;
            }
            set
            {
                if (this._ThreadException != value)
                {
                    _ThreadException = value;
                    NotifyPropertyChanged("ThreadException");
                }
            }
        }
        /// <summary>
        /// Starts as an empty string rather than null; string != compares text, so assigning the
        /// same text again raises nothing.
        /// </summary>
        private string _output = "";
        public string Output
        {
            get
            {
                return this._output;
            }
            set
            {
                if (this._output != value)
                {
                    this._output = value;
                    NotifyPropertyChanged("Output");
                }
            }
        }
        /// <summary>
        /// Starts at -1, which no processor number uses, so a first assignment of processor 0 still
        /// differs and notifies.
        /// </summary>
        private int _ProcessorNumber = -1;
        public int ProcessorNumber
        {
            get
            {
                return _ProcessorNumber;
            }
            set
            {
                if (_ProcessorNumber != value)
                {
                    _ProcessorNumber = value;
                    NotifyPropertyChanged("ProcessorNumber");
                }
            }
        }

        /// <summary>
        /// Float comparison is exact, so any change, however small, notifies; for example, going
        /// from 0.5f to 0.50001f raises an event.
        /// </summary>
        private float _Progress;
        public float Progress
        {
            get
            {
                return _Progress;
            }
            set
            {
                if (_Progress != value)
                {
                    _Progress = value;
                    NotifyPropertyChanged("Progress");
                }
            }
        }

        /// <summary>
        /// ulong, so a value below zero cannot be stored here.
        /// </summary>
        private ulong _MemoryAvailable;
        public ulong MemoryAvailable
        {
            get
            {
                return _MemoryAvailable;
            }
            set
            {
                if(_MemoryAvailable!=value)
                {
                    _MemoryAvailable = value;
                    NotifyPropertyChanged("MemoryAvailable");
                }
            }
        }

        private long _CPUUsage;
        public long CPUUsage
        {
            get
            {
                return _CPUUsage;
            }
            set
            {
                if(_CPUUsage!=value)
                {
                    _CPUUsage = value;
                    NotifyPropertyChanged("CPUUsage");
                }
            }
        }

        /// <summary>
        /// Starts at Unstarted, so assigning Unstarted before any other status raises nothing.
        /// </summary>
        private System.Threading.ThreadState _ThreadStatus = System.Threading.ThreadState.Unstarted;
        public System.Threading.ThreadState ThreadStatus
        {
            get
            {
                return _ThreadStatus;
            }
            set
            {
                if(_ThreadStatus!=value)
                {
                    _ThreadStatus = value;
                    NotifyPropertyChanged("ThreadStatus");
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Public, so callers can also raise a notification by name without changing a value;
        /// handlers run synchronously on the calling thread before this returns.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

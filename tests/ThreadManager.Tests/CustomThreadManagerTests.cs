/*
 * Exercises CustomThreadManager with MaxThreadsToRun set to 0, so queued jobs stay unstarted
 * unless a test changes that. Jobs are queued through AddThread and then found by name by the
 * suspend, resume, stop and restart commands. The manager's Forms timer takes snapshots of each
 * job's shared data and raises ProgressChanged and AvailableMemoryChanged; the test for it pumps
 * messages with PumpUntil. Dispose clears the job list so later timer ticks find nothing to start.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using ThreadManager;
using Xunit;
using ThreadState = System.Threading.ThreadState;

// Every manager's Forms timer ticks on whichever test pumps this thread's messages, so the tests
// run one at a time and each leaves its manager with nothing to start.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ThreadManager.Tests
{
    public class CustomThreadManagerTests : IDisposable
    {
        /// <summary>
        /// A limit of 0 running threads keeps every queued job in the Unstarted state.
        /// </summary>
        private readonly CustomThreadManager manager = new CustomThreadManager { MaxThreadsToRun = 0 };

        public void Dispose()
        {
            manager.CustomThreads.Clear();
        }

        private CustomThread Queue(string name, int cpusToUse = 0)
        {
            // Every job has an empty body, and the name serves both as the shared data's name and
            // as the name looked up by the manager's commands.
            return manager.AddThread(data => { }, new ThreadSharedData { ThreadName = name }, cpusToUse, ThreadPriority.Normal, false, name);
        }

        [Fact]
        public void AddThreadQueuesUnstartedJobsUnderUniqueNames()
        {
            CustomThread named = Queue("job", 2);
            CustomThread unnamed = manager.AddThread(data => { }, new ThreadSharedData());
            CustomThread secondUnnamed = manager.AddThread(data => { }, new ThreadSharedData());

            Assert.Equal(new[] { named, unnamed, secondUnnamed }, manager.CustomThreads);
            Assert.Equal("job", named.ThreadName);
            // Unnamed jobs are called thread plus their position in the list, so the second and
            // third entries become thread2 and thread3.
            Assert.Equal("thread2", unnamed.ThreadName);
            Assert.Equal("thread3", secondUnnamed.ThreadName);
            Assert.Equal(ThreadState.Unstarted, named.ManagedThread.ThreadState);
            // Using 2 CPUs gives the affinity mask 3, binary 11, meaning the first two processors.
            Assert.Equal(3, named.ProcessorAffinity);
            // Passing 0 CPUs selects every processor; on 8 processors the mask is 2^8 - 1 = 255.
            Assert.Equal((int)Math.Pow(2, Environment.ProcessorCount) - 1, unnamed.ProcessorAffinity);

            // A duplicate name throws a plain Exception and leaves the list at its previous three
            // entries.
            Exception duplicate = Assert.Throws<Exception>(() => Queue("job"));
            Assert.Equal("Thread Name job already exists in the list", duplicate.Message);
            Assert.Equal(3, manager.CustomThreads.Count);
        }

        [Fact]
        public void ManageThreadsWithPriorityKeepsJobsQueuedBehindItsGates()
        {
            // A limit of -1 lifts the thread-count gate, so only the memory gates decide what
            // happens.
            manager.MaxThreadsToRun = -1;
            // A minimum of ulong.MaxValue can never be met, so the job gets an exception recorded
            // and stays unstarted.
            manager.MinimumMemoryRequired = ulong.MaxValue;
            CustomThread lowMemory = Queue("lowMemory");
            manager.ManageThreadsWithPriority();
            Assert.Equal("Sufficient memory not available!", lowMemory.SharedData.ThreadException.Message);
            Assert.Equal(ThreadState.Unstarted, lowMemory.ManagedThread.ThreadState);

            manager.CustomThreads.Clear();
            manager.MinimumMemoryRequired = 0;
            // A maximum size of 1 is always exceeded, which triggers the second gate's exception.
            manager.MaxMemorySize = 1;
            CustomThread overSize = Queue("overSize");
            manager.ManageThreadsWithPriority();
            Assert.Equal("Memory Size exceded the Maximum size!", overSize.SharedData.ThreadException.Message);
            Assert.Equal(ThreadState.Unstarted, overSize.ManagedThread.ThreadState);

            manager.CustomThreads.Clear();
            // A maximum size of -1 turns the size gate off, and the limit of 0 threads makes the
            // job wait without any exception.
            manager.MaxMemorySize = -1;
            manager.MaxThreadsToRun = 0;
            CustomThread waiting = Queue("waiting");
            manager.ManageThreadsWithPriority();
            Assert.Null(waiting.SharedData.ThreadException);
            Assert.Equal(ThreadState.Unstarted, waiting.ManagedThread.ThreadState);
        }

        [Fact]
        public void CommandsFindJobsByName()
        {
            CustomThread job = Queue("job");
            // Suspending resets the job's wait handle, so WaitOne(0) returns false until Resume
            // sets the handle again.
            manager.SuspendThread("job");
            Assert.False(job.SharedData.WaitHandle.WaitOne(0));
            manager.ResumeThread("job");
            Assert.True(job.SharedData.WaitHandle.WaitOne(0));

            // StopThread's message has no exclamation mark, unlike the other three commands.
            Assert.Equal("Thread not found", Assert.Throws<Exception>(() => manager.StopThread("none")).Message);
            Assert.Equal("Thread not found!", Assert.Throws<Exception>(() => manager.SuspendThread("none")).Message);
            Assert.Equal("Thread not found!", Assert.Throws<Exception>(() => manager.ResumeThread("none")).Message);
            Assert.Equal("Thread not found!", Assert.Throws<Exception>(() => manager.RestartThread("none")).Message);

            // StopAllThreads also empties the list, not only the running jobs.
            manager.StopAllThreads();
            Assert.Empty(manager.CustomThreads);
        }

        [Fact]
        public void TimerReportsProgressOfQueuedJobsAndAvailableMemory()
        {
            int memoryReports = 0;
            var progress = new System.Collections.Generic.List<object>();
            manager.AvailableMemoryChanged += (name, oldValue, newValue) => memoryReports++;
            manager.ProgressChanged += (sender, e) => progress.Add(e.Value);
            CustomThread job = Queue("job");

            // The first memory report shows a timer tick has run and taken the job's first
            // snapshot.
            Assert.True(PumpUntil(() => memoryReports > 0));
            // The first tick has taken the job's snapshot; a later change is reported once.
            job.SharedData.Progress = 2.5F;
            Assert.True(PumpUntil(() => progress.Count > 0));
            // Pumping for another 300 ms shows that the unchanged progress value is not reported
            // again.
            PumpUntil(() => false, 300);

            Assert.Equal(new object[] { 2.5F }, progress);
            Assert.Equal(ThreadState.Unstarted, job.ManagedThread.ThreadState);
        }

        /// <summary>
        /// Application.DoEvents lets the Forms timer tick on this thread; the result is the final
        /// check, so running out of time returns false.
        /// </summary>
        private static bool PumpUntil(Func<bool> done, int milliseconds = 5000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return done();
        }
    }
}

/*
 * Checks that CustomThread turns changes to its ThreadSharedData into its own events only when a
 * value actually changes, and stops listening once SharedData is replaced. It also checks what a
 * ThreadException built from another exception keeps.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace ThreadManager.Tests
{
    public class CustomThreadTests
    {
        [Fact]
        public void SharedDataChangesRaiseTheJobsEventsOnlyWhenAValueChanges()
        {
            var events = new List<string>();
            var job = new CustomThread(() => { });
            ThreadSharedData data = new ThreadSharedData();
            // Handlers are attached after SharedData is set, yet they still receive the data
            // object's changes through the job.
            job.SharedData = data;
            job.OutputChanged += (s, e) => events.Add("Output=" + e.Value);
            job.ProgressChanged += (s, e) => events.Add("Progress=" + e.Value);
            job.ThreadStatusChanged += (s, e) => events.Add("Status=" + e.Value);
            job.ExceptionThrown += (s, e) => events.Add("Exception=" + ((ThreadException)e.Value).Message);

            data.Output = "a";
            // Repeating a value raises nothing, so "a" and 1 are each reported only once.
            data.Output = "a";
            data.Progress = 1F;
            data.Progress = 1F;
            // Unstarted matches the status the new data starts with, so only Stopped is reported.
            data.ThreadStatus = ThreadState.Unstarted;
            data.ThreadStatus = ThreadState.Stopped;
            data.ThreadException = new ThreadException("failed");

            Assert.Equal(new[] { "Output=a", "Progress=1", "Status=Stopped", "Exception=failed" }, events);

            // Replacing SharedData detaches the old object, so its later change to "b" raises no
            // event.
            job.SharedData = new ThreadSharedData();
            data.Output = "b";
            Assert.Equal(4, events.Count);
        }

        [Fact]
        public void ThreadExceptionFromAnotherExceptionKeepsMessageInnerAndName()
        {
            var inner = new InvalidOperationException("inner");
            // The constructor takes the message from the outer exception but stores that
            // exception's own inner exception, not the outer one, along with the name and the id.
            var wrapped = new ThreadException(new Exception("outer", inner), "job", 7);

            Assert.Equal("outer", wrapped.Message);
            Assert.Same(inner, wrapped.InnerException);
            Assert.Equal("job", wrapped.ThreadName);
            Assert.Equal(7, wrapped.ThreadID);
        }
    }
}

/*
 * Event arguments carrying one untyped Value, which handlers must cast themselves.
 */
using System;
using System.Collections.Concurrent;

namespace ThreadManager
{
    public class ThreadEventArgs : EventArgs
    {
        public object Value { get; set; }
    }

   
}

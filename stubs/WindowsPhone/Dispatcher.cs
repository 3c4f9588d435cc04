// Stand-in for the phone's UI thread dispatcher: a queue of work run on the UI thread, whose
// SynchronizationContext posts to that queue and counts the work in flight (BackgroundWorker
// comes back on the UI thread through it), so the phone stand-in can wait until the app is idle.
using System.Collections.Generic;
using System.Threading;

namespace System.Windows.Threading {
    public class Dispatcher {
        readonly object gate = new object();
        readonly Queue<Action> queue = new Queue<Action>();
        Thread thread;
        int operations;

        public bool CheckAccess() {
            return Thread.CurrentThread == thread;
        }

        public void BeginInvoke(Action a) {
            lock (gate) {
                queue.Enqueue(a);
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>Makes the calling thread the UI thread.</summary>
        internal void Attach() {
            lock (gate) {
                queue.Clear();
                operations = 0;
            }
            thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(this));
        }

        /// <summary>Runs queued work until none is queued and none is in flight.</summary>
        internal void RunUntilIdle() {
            while (true) {
                Action next;
                lock (gate) {
                    while (queue.Count == 0 && operations > 0) {
                        Monitor.Wait(gate);
                    }
                    if (queue.Count == 0) {
                        return;
                    }
                    next = queue.Dequeue();
                }
                next();
            }
        }

        internal bool IsIdle {
            get {
                lock (gate) {
                    return queue.Count == 0 && operations == 0;
                }
            }
        }

        sealed class DispatcherSynchronizationContext : SynchronizationContext {
            readonly Dispatcher dispatcher;

            public DispatcherSynchronizationContext(Dispatcher dispatcher) {
                this.dispatcher = dispatcher;
            }

            public override void Post(SendOrPostCallback d, object state) {
                dispatcher.BeginInvoke(() => d(state));
            }

            public override void OperationStarted() {
                lock (dispatcher.gate) {
                    dispatcher.operations++;
                }
            }

            public override void OperationCompleted() {
                lock (dispatcher.gate) {
                    dispatcher.operations--;
                    Monitor.PulseAll(dispatcher.gate);
                }
            }

            public override SynchronizationContext CreateCopy() {
                return this;
            }
        }
    }
}

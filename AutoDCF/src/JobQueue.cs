/*
 * Runs queued ThreadStart jobs on at most count worker threads. Enqueue adds a job and starts one
 * thread in the first free slot, if any. Each worker dequeues and runs jobs until the queue is
 * empty, then frees its slot and ends. Both locks are taken in one order, Queue.SyncRoot before
 * Threads.
 */
using System;
using System.Collections;
using System.Threading;

namespace AutoDCF {
    public class JobQueue {
        private Queue Queue = new Queue();
        private string NameFormat;
        private Thread[] Threads;

        public JobQueue(string nameFormat, int count) {
            NameFormat = nameFormat;
            Threads = new Thread[count];
        }

        public void Enqueue(ThreadStart job) {
            lock (Queue.SyncRoot) {
                Queue.Enqueue(job);
                StartThreads();
            }
        }

        /// <summary>
        /// Starts at most one thread per call. With count 2 and three quick enqueues, slots 0 and 1
        /// fill and the third job waits for a running worker; with count 0 no job ever runs.
        /// </summary>
        private void StartThreads() {
            Thread t;
            lock (Queue.SyncRoot) {
                lock (Threads) {
                    for (int i = 0; i < Threads.Length; i++) {
                        if (Threads[i] == null) {
                            t = new Thread(ThreadMain);
                            t.Name = String.Format(NameFormat, i);
                            Threads[i] = t;
                            t.Start();
                            break;
                        }
                    }
                }
            }
        }

        private void ThreadMain() {
            ThreadStart job;
            Thread thread;
            while (true) {
                lock (Queue.SyncRoot) {

                    try {
                        // The queue is found empty while SyncRoot is held, so an Enqueue cannot
                        // slip in between the failed Dequeue and the slot release and be left with
                        // no worker.
                        job = (ThreadStart)Queue.Dequeue();
                    } catch (InvalidOperationException) {
                        lock (Threads) {
                            thread = Thread.CurrentThread;
                            for (int i = 0; i < Threads.Length; i++) {
                                if (Threads[i] == thread) {
                                    Threads[i] = null;
                                    break;
                                }
                            }
                        }
                        break;
                    }
                }

                // A job's exception is reported as on the UI thread; it does not end the worker or the process.
                try {
                    job.DynamicInvoke();
                } catch (System.Reflection.TargetInvocationException e) {
                    ObvaDex.AppMessage.TrySend(null, e.InnerException);
                }
            }
        }
    }
}

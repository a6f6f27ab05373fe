/*
 * Runs a function over an array of items on a fixed pool of worker threads and returns the results
 * in item order. ExecuteConcurrently stores the items, the shared data and a fresh result array in
 * instance fields. It then wakes every worker through that worker's own manual-reset handle and
 * blocks the caller on a countdown of threadCount for at most maxTime milliseconds. Workers claim
 * items through an atomically incremented shared index, and once the index passes the end each
 * worker resets its handle and signals the countdown once. Because batch state lives in fields,
 * each instance runs one batch at a time.
 */
using Infrastructure;
using System;
using System.Threading;
using UnityEngine;

namespace RalsaNo
{
    public class ThreadTaskSystem<TaskItem, DataType, ResultType>
    {
        private int threadCount = 4;

        Func<TaskItem, DataType, ResultType> taskAction;
        Thread[] threads;
        EventWaitHandle[] waitHandles;
        CountdownEvent countdown;
        DataType data;
        TaskItem[] taskItems;
        ResultType[] taskResults;
        int taskIndex;
        int maxTime;

        object indexLock = new object();
        string threadGroupName;

        /// <summary>
        /// Counts live worker threads across all instances, since it is static.
        /// </summary>
        static int runningThreads = 0;
        /// <summary>
        /// Read by workers to tell a shutdown interrupt from a timeout interrupt.
        /// </summary>
        volatile bool stopping;

        public ThreadTaskSystem(int threadCount, int maxTime, string threadGroupName, Func<TaskItem, DataType, ResultType> taskAction)
        {
            this.threadCount = threadCount;
            this.maxTime = maxTime;
            this.threadGroupName = threadGroupName;
            this.taskAction = taskAction;
            InitThreads();
        }

        public void Stop()
        {
            Debug.Log("Aborting thread group: " + threadGroupName);
            stopping = true;
            for (int i = 0; i < threadCount; i++)
            {
                if (threads[i] != null)
                {
                    threads[i].Interrupt();
                    threads[i] = null;
                }
            }
        }

        public ResultType[] ExecuteConcurrently(TaskItem[] items, DataType data, out bool timeout)
        {
            taskItems = items;
            taskResults = new ResultType[taskItems.Length];
            this.data = data;
            // Starts at -1 so that the first Interlocked.Increment hands out index 0.
            taskIndex = -1;
            countdown.Reset(threadCount);
            for (int i = 0; i < threadCount; i++)
            {
                waitHandles[i].Set();
            }
            timeout = false;
            // On timeout each handle is reset and each thread interrupted so the workers stop
            // taking items; slots not yet filled stay at their default.
            if (!countdown.Wait(maxTime))
            {
                Utils.LogException($"ThreadTaskSystem is taking too long ({maxTime}): {threadGroupName}");
                for (int i = 0; i < threadCount; i++)
                {
                    Debug.Log($"ThreadState {i}: {threads[i].ThreadState}");
                    waitHandles[i].Reset();
                    threads[i].Interrupt();
                }
                timeout = true;
            }
            return taskResults;
        }

        private void InitThreads()
        {
            threads = new Thread[threadCount];
            waitHandles = new EventWaitHandle[threadCount];
            countdown = new CountdownEvent(threadCount);
            for (int i = 0; i < threadCount; i++)
            {
                int threadNum = i;
                waitHandles[threadNum] = new EventWaitHandle(false, EventResetMode.ManualReset);
                threads[threadNum] = new Thread(() => { DoAiThread(threadNum); });
                threads[threadNum].Name = threadGroupName + i;
                threads[threadNum].Start();
            }
        }

        void DoAiThread(int threadNum)
        {
            string threadName = Thread.CurrentThread.Name;
            int newThreadCount = Interlocked.Increment(ref runningThreads);
            Debug.Log($"Started thread: {threadName}. Total: {newThreadCount}");
            while (true)
            {
                try
                {
                    waitHandles[threadNum].WaitOne();

                    // With 3 items and 4 threads, indices 0 to 2 run the action. Each thread then
                    // draws an index of 3 or more and signals once, so the countdown of 4 reaches
                    // zero.
                    var currentIndex = Interlocked.Increment(ref taskIndex);
                    if (currentIndex >= taskItems.Length)
                    {
                        waitHandles[threadNum].Reset();
                        countdown.Signal();
                        continue;
                    }
                    var task = taskItems[currentIndex];

                    try
                    {
                        var res = taskAction(task, data);
                        // An item whose action throws is logged and its slot stays at default.
                        taskResults[currentIndex] = res;
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                    }
                }
                catch (ThreadInterruptedException e) when (!stopping)
                {
                    Debug.Log("Thread interrupted: " + threadName);
                    Debug.LogException(e);
                }
                catch (Exception e) when (e is ThreadAbortException || e is ThreadInterruptedException)
                {
                    Debug.Log("Thread aborted: " + threadName);
                    newThreadCount = Interlocked.Decrement(ref runningThreads);
                    Debug.Log($"Started ended: {threadName}. Total: {newThreadCount}");
                    break;
                }
            }
        }
    }
}

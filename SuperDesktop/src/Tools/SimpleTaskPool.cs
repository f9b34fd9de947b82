/*
 * Runs queued actions on thread-pool tasks with a cap on how many run at once. The constructor
 * starts a background thread whose loop moves queued actions onto tasks while the running count is
 * below the cap. Add enqueues under the shared lock and signals the event so the loop wakes at
 * once; otherwise the loop polls every 50 ms. Each task lowers the running count under the same
 * lock when its action ends, and exceptions thrown by actions are swallowed. Stop ends the loop,
 * so a later Add throws because the thread is no longer alive.
 */
using System.Collections.Generic;

namespace SuperDesktop.Tools;

public class SimpleTaskPool
{
    /// <summary>
    /// The cap defaults to 3, and the thread is a background thread, so it does not keep the
    /// process alive.
    /// </summary>
    public SimpleTaskPool(int maxConcurrencyCount = 3)
    {
        r_maxConcurrencyCount = maxConcurrencyCount;
        r_thread = new System.Threading.Thread(RunTaskLoop);
        r_thread.IsBackground = true;
        r_thread.Start();
    }

    private readonly System.Threading.Thread r_thread;
    private volatile bool _stopped = false;
    private readonly object r_lock = new object();
    private readonly System.Collections.Generic.Queue<System.Action> r_actions = new(); //任务队列
    private int _runningTaskCount = 0; //当前运行任务数量
    private readonly int r_maxConcurrencyCount = 3; //最大并发任务数量
    private readonly System.Threading.AutoResetEvent r_resetEvent = new System.Threading.AutoResetEvent(false); 

    //任务执行循环
    private void RunTaskLoop()
    {
        while (!_stopped)
        {
            try
            {
                // This unlocked test is only a cheap pre-check; the inner while repeats it under
                // the lock before dequeuing.
                if (r_actions.Count > 0 && _runningTaskCount < r_maxConcurrencyCount)
                {
                    lock (r_lock)
                    {
                        while (r_actions.Count > 0 && _runningTaskCount < r_maxConcurrencyCount)
                        {
                            System.Action action = r_actions.Dequeue();
                            // The count rises before Task.Run, so one pass never starts more than
                            // the cap: with a cap of 3 and 5 queued, 3 start and 2 wait for a
                            // later pass.
                            _runningTaskCount++;
                            System.Threading.Tasks.Task.Run(() =>
                            {
                                try
                                {
                                    action();
                                }
                                catch (System.Exception)
                                {
                                }
                                lock (r_lock)
                                {
                                    // Keeps the count from going below zero.
                                    if (_runningTaskCount > 0)
                                    {
                                        _runningTaskCount--;
                                    }
                                }
                            });
                        }
                    }
                }
                // A finishing task does not signal the event, so waiting actions are picked up on
                // the next wake, at most 50 ms later.
                r_resetEvent.WaitOne(50);
            }
            catch
            {
            }
        }
    }

    //添加任务到池子
    public void Add(System.Action action)
    {
        if (!r_thread.IsAlive)
        {
            throw new System.InvalidOperationException("The current task pool has been stopped.");
        }
        lock (r_lock)
        {
            r_actions.Enqueue(action);
            r_resetEvent.Set();
        }
    }

    //清空所有未运行任务
    public void Clear()
    {
        lock (r_lock)
        {
            // Only actions not yet started are dropped; running tasks carry on.
            r_actions.Clear();
        }
    }

    //关闭任务池子
    public void Stop()
    {
        // The flag is set before the event is signalled, so the woken loop sees it and exits; Join
        // comes before Dispose so the loop is no longer waiting on the event.
        _stopped = true;
        r_resetEvent.Set();
        r_thread.Join();
        r_resetEvent.Dispose();
    }
}

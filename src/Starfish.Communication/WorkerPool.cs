/*
 * Tracks running worker threads under a lock so shutdown can join or abort them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using log4net;

namespace Starfish.Communication
{
  public class WorkerPool
  {
    private readonly List<Thread> _workers = new List<Thread>();
    static readonly ILog _log = LogManager.GetLogger(typeof(WorkerPool));

    public void AddWorker(Thread thread)
    {
      lock (_workers)
      {
        _workers.Add(thread);
      }
    }

    public void RemoveWorker(Thread thread)
    {
      lock (_workers)
      {
        _workers.Remove(thread);
      }
    }

    public void WaitOrAbortAll()
    {
      List<Thread> list;
      lock (_workers)
      {
        // Copies the list so workers that remove themselves while being joined neither block on
        // the lock nor change the enumeration.
        list = new List<Thread>(_workers);
      }
      foreach (var worker in list)
      {
        // Each thread gets up to 10 seconds, so the total wait grows with the number of workers.
        if (!worker.Join(TimeSpan.FromSeconds(10)))
        {
          _log.Warn("Aborting thread...");
          try
          {
            worker.Abort();
            _log.Warn("Thread aborted.");
          }
          catch (Exception ex)
          {
            _log.Warn("Aborting thread failed.", ex);
          }
        }
      }
    }
  }
}

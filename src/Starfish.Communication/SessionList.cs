/*
 * Registry of live sessions keyed by certificate thumbprint; every operation locks the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Starfish.Common.Infrastructure;

namespace Starfish.Communication
{
  class SessionList
  {
    readonly SafeDictionary<string, Session> _sessions = new SafeDictionary<string, Session>();

    public Session this[string thumbprint]
    {
      get
      {
        lock (this)
        {
          return _sessions[thumbprint];
        }
      }
    }

    public bool Add(Session session, Action<CanSessionConnectArgs> canSessionConnect)
    {
      lock (this)
      {
        var thumbprint = session.Remote.Thumbprint;
        // A second connection with the same thumbprint throws instead of replacing the first.
        if (_sessions.ContainsKey(thumbprint))
        {
          throw new DuplicateThumbprintException(thumbprint);
        }
        var args = new CanSessionConnectArgs(session.Remote);
        // The veto callback runs inside the lock, so for other threads the duplicate check, the
        // decision and the insert are one step.
        canSessionConnect(args);
        if (!args.CanConnect)
        {
          return false;
        }

        _sessions[thumbprint] = session;
      }
      return true;
    }

    public List<SessionInfo> GetInfos()
    {
      lock (this)
      {
        // Returns a snapshot list, so callers can enumerate it after the lock is released.
        return _sessions.Values.Select(x => x.Remote).ToList();
      }
    }

    public void Remove(Session session)
    {
      lock (this)
      {
        _sessions.Remove(session.Remote.Thumbprint);
      }
    }

    public void CancelAll()
    {
      lock (this)
      {
        foreach (Session session in _sessions.Values)
        {
          session.Cancel();
        }
      }
    }
  }
}

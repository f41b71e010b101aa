/*
 * A lazily created singleton component on Main's GameObject that owns one Leaderboard per name and
 * forwards score saves and fetch requests to it. It listens to User events. A login or link marks
 * the system ready and raises SystemReadyEvent when FB reports a login. An unlink drops every
 * Leaderboard and raises ClearedAllLeaderboardsEvent. Leaderboards report back through
 * LeaderboardRefreshed, which raises RefreshedLeaderboardEvent through Loom.QueueOnMainThread.
 * Each Leaderboard is made on first use, with settings chosen by its name.
 */
using System.Collections.Generic;
using UnityEngine;
using Parse;
using MiniJSON;
using System;

namespace Lanviria
{
  public class LeaderboardSystem : MonoBehaviour
  { //---------------------------------------------------------------------//
    // Static Member Variables
    //---------------------------------------------------------------------//
    private static LeaderboardSystem m_Instance;
    
    //---------------------------------------------------------------------//
    // Private Member Variables
    //---------------------------------------------------------------------//
    private DateTime                            m_ConnectionStartDateTime;
    /// <summary>
    /// Set true by GetLeaderboards; Clear does not reset it.
    /// </summary>
    private bool                                m_IsReady;
    /// <summary>
    /// Keyed by leaderboard name. Clear empties it, so later requests build fresh Leaderboards with
    /// empty entries and no cached row.
    /// </summary>
    private Dictionary<string,Leaderboard> m_Leaderboards = new Dictionary<string, Leaderboard>();
    //---------------------------------------------------------------------//
    // Enums
    //---------------------------------------------------------------------//
    private enum State
    { None,
      AttemptingGetLeaderboards,
      GetLeaderboardsSuccess,
      GetLeaderboardsFailure,
    }

    //---------------------------------------------------------------------//
    // Public Delegates
    //---------------------------------------------------------------------//
    public delegate void LeaderboardSystemEventHandler<T>(T args_);

    //---------------------------------------------------------------------//
    // Public Events
    //---------------------------------------------------------------------//
    public static event LeaderboardSystemEventHandler<EventArgsBool>          SystemReadyEvent; 
    public static event LeaderboardSystemEventHandler<EventArgs>              ClearedAllLeaderboardsEvent; 
    public static event LeaderboardSystemEventHandler<EventArgsLeaderboard>   RefreshedLeaderboardEvent; 
    
    //---------------------------------------------------------------------//
    // Properties (Public)
    //---------------------------------------------------------------------//
    public static LeaderboardSystem instance
    {
      // The first access adds the component to Main's GameObject; later accesses return that same
      // component.
      get 
      { if(m_Instance == null)
        { GameObject main = Main.instance.gameObject;
          
          if(main != null)
          { m_Instance = main.AddComponent<LeaderboardSystem>(); }
          else
          { Helpers.LogError("No 'Main' Gob found");}
        }
        
        return m_Instance;
      }
    }
    
    public bool isReady
    { get { return m_IsReady; } }
    
    //---------------------------------------------------------------------//
    // Methods (Protected)
    //---------------------------------------------------------------------//
    protected void SafeSendEvent<T>(LeaderboardSystemEventHandler<T> event_, T args_)
    { if(event_ != null)
      { event_(args_); } 
    }
    
    //---------------------------------------------------------------------//
    // Methods (Private)
    //---------------------------------------------------------------------//
    private void OnEnable()
    { User.LoggedInEvent += HandleGetLeaderboardsEvent;
      // Login and link both lead to the same readiness check. OnDisable removes these handlers, so
      // a disabled component gets no events.
      User.LinkedWithFacebookEvent += HandleGetLeaderboardsEvent;
      User.UnlinkedWithFacebookEvent += HandleClearAllLeaderboardsEvent;
    }

    private void OnDisable()
    { User.LoggedInEvent -= HandleGetLeaderboardsEvent;
      User.LinkedWithFacebookEvent -= HandleGetLeaderboardsEvent;
      User.UnlinkedWithFacebookEvent -= HandleClearAllLeaderboardsEvent;
    }

    private void HandleGetLeaderboardsEvent(EventArgsUser args_)
    { GetLeaderboards(); }

    private void HandleClearAllLeaderboardsEvent(EventArgsUser args_)
    { Clear(); }
    
    /// <summary>
    /// Leaderboards call this from Parse task continuations as well as directly, so the event is
    /// queued through Loom rather than raised in place.
    /// </summary>
    public void LeaderboardRefreshed(Leaderboard leaderboard_)
    { Loom.QueueOnMainThread(() =>
      { SafeSendEvent<EventArgsLeaderboard>(RefreshedLeaderboardEvent, new EventArgsLeaderboard(leaderboard_));
      });
    }
    
    private void Start()
    { Debug.LogWarning("LeaderboardSystem is depricated.  Use User's CommunityLeaderboardSystem instead"); }

    /// <summary>
    /// Drops the Leaderboard objects themselves; anyone still holding one keeps an instance this
    /// system no longer tracks.
    /// </summary>
    private void Clear()
    { m_Leaderboards.Clear();
      SafeSendEvent<EventArgs>(ClearedAllLeaderboardsEvent, EventArgs.Empty);
    }

    public void RequestLeaderboardCenteredOnMe(string leaderboardName_)
    { RequestLeaderboardCenteredOnMe(leaderboardName_, false); }

    /// <summary>
    /// Fetches are skipped silently when FB is not logged in; score saves below have no such check.
    /// </summary>
    public void RequestLeaderboardCenteredOnMe(string leaderboardName_, bool forceRefresh_)
    { if(!FB.IsLoggedIn)
      { return; }

      Leaderboard leaderboard = GetOrCreateLeaderboard(leaderboardName_);
      leaderboard.RequestLeaderboardCenteredOnMe(forceRefresh_);
    }

    public void SetMyLeaderboardScore(string leaderboardName_, int score_)
    { SetMyLeaderboardScore(leaderboardName_, score_, false); }

    public void SetMyLeaderboardScore(string leaderboardName_, int score_, bool isForceSet_)
    { Leaderboard leaderboard = GetOrCreateLeaderboard(leaderboardName_);
      leaderboard.SetMyScore(score_, isForceSet_);
    }
    
    private Leaderboard GetOrCreateLeaderboard(string leaderboardName_)
    { Leaderboard leaderboard = null;

      // A name always maps to the same Leaderboard, so all callers share its cached row and
      // pending lookup.
      if(!m_Leaderboards.TryGetValue(leaderboardName_, out leaderboard))
      { int maxNumEntries = 5;
        bool isMyselfInResults = true; 

        // "journey" gets 20 slots with is_myself_in_results false; every other name gets 5 slots
        // with it true.
        if(leaderboardName_ == "journey")
        { maxNumEntries = 20; 
          isMyselfInResults = false; 
        }

        leaderboard = Leaderboard.Create(leaderboardName_, this, maxNumEntries, isMyselfInResults);
        m_Leaderboards.Add(leaderboardName_, leaderboard);
      }

      return leaderboard;
    }
    
    /// <summary>
    /// When FB is not logged in this does nothing, so isReady keeps its value and no event fires.
    /// </summary>
    private void GetLeaderboards()
    { if(FB.IsLoggedIn)
      { m_IsReady = true;
        SafeSendEvent<EventArgsBool>(SystemReadyEvent, new EventArgsBool(true));
      }
    }
  }
}

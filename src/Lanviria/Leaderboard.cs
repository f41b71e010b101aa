/*
 * Keeps one named leaderboard's client side: it posts the player's score to a Parse "leaderboards"
 * row and fetches a ranked slice of entries from the GetLeaderboardCenteredOnUser cloud function.
 * A score save runs in two steps. Step0 finds or creates the player's row and caches it in
 * m_ParseObject so later saves skip the query. Step1 writes the score unless it is no better than
 * the stored one. Fetch results are copied in place into a fixed-size entry array. The owning
 * LeaderboardSystem is told through LeaderboardRefreshed after a fetch and also when a throttled
 * request is answered from cache.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Parse;
using MiniJSON;
using System.Linq;
using System;

namespace Lanviria
{
  /// <summary>
  /// The shown code builds instances only through Create, which sizes m_Entries once from the entry
  /// limit.
  /// </summary>
  public class Leaderboard 
  { private static readonly string          TAG = typeof(Leaderboard).Name;
  
    //---------------------------------------------------------------------//
    // Private Member Variables
    //---------------------------------------------------------------------//
    private State                         m_State;
    /// <summary>
    /// Create replaces this default; the value fixes both the m_Entries length and the "limit" sent
    /// to the cloud function.
    /// </summary>
    private int                           m_MaxNumEntries = 5;
    /// <summary>
    /// Passed unchanged as the is_myself_in_results parameter of each fetch.
    /// </summary>
    private bool                          m_IsMyselfInResults = true;
    /// <summary>
    /// MinValue makes the first non-forced request fetch, because MinValue plus ten minutes is
    /// still long past. It is set only after a successful fetch with a non-null list, so after a
    /// failed fetch the next call fetches again.
    /// </summary>
    private DateTime                      m_LastRefreshDateTime = DateTime.MinValue;
    /// <summary>
    /// Read through AddMilliseconds, so the unit must stay milliseconds: 10 * 60 * 1000 = 600000.
    /// </summary>
    private float                         m_RefreshRate = 10 * 60 * 1000; // 10 min in milliseconds
    
    /// <summary>
    /// Set once in Create; gets LeaderboardRefreshed after each answered request, fresh or cached.
    /// </summary>
    private LeaderboardSystem             m_OwnerLeaderboardSystem;
    
    private string                        m_LeaderboardName;
    private DateTime                      m_LastUpdateDateTime;
    /// <summary>
    /// Allocated in Create and reused. A fetch overwrites the slots in place and flips isValid, so
    /// anyone holding the array sees new data without getting a new array.
    /// </summary>
    private LeaderboardEntry[]            m_Entries;
    /// <summary>
    /// Becomes true after the first successful fetch and is never set back to false.
    /// </summary>
    private bool                          m_IsReady;
    
    /// <summary>
    /// The player's row for this leaderboard, cached after the first lookup or creation; while it
    /// is null, every save has to go through the query in Step0.
    /// </summary>
    private ParseObject                   m_ParseObject;
    /// <summary>
    /// The params of the score lookup on its way, else null; a save made meanwhile joins them
    /// rather than starting a second lookup, which would create a second row.
    /// </summary>
    private Dictionary<string, object>    m_LookupParamsDict;
    //---------------------------------------------------------------------//
    // Enums
    //---------------------------------------------------------------------//
    private enum State
    { None,
      AttemptingRequestLeaderboardCenteredOnUser,
      RequestLeaderboardCenteredOnUserSuccess,
      RequestLeaderboardCenteredOnUserFailure,
    }

    //---------------------------------------------------------------------//
    // Properties (Public)
    //---------------------------------------------------------------------//
    public string leaderboardName
    { get { return m_LeaderboardName; } }

    /// <summary>
    /// Returns the live array, not a copy. Slots whose isValid is false are either leftovers from
    /// an earlier, longer result or were never filled.
    /// </summary>
    public LeaderboardEntry[] leaderboardEntries
    { get { return m_Entries; } }

    public bool isReady
    { get { return m_IsReady; } }

    //---------------------------------------------------------------------//
    // Methods (Public)
    //---------------------------------------------------------------------//
    public static Leaderboard Create(string name_, LeaderboardSystem ownerLeaderboardSystem_, 
                                     int maxNumEntries_, bool isMyselfInResults_)
    { Leaderboard leaderboard = new Leaderboard();

      leaderboard.m_LeaderboardName = name_;
      leaderboard.m_MaxNumEntries = maxNumEntries_;
      leaderboard.m_IsMyselfInResults = isMyselfInResults_;
      leaderboard.m_OwnerLeaderboardSystem = ownerLeaderboardSystem_;

      // Empty entries are created up front so the fetch can Populate them by index. A limit of 0
      // gives an empty array, and a negative limit throws on allocation.
      leaderboard.m_Entries = new LeaderboardEntry[leaderboard.m_MaxNumEntries];
      for(int i=0; i<leaderboard.m_MaxNumEntries; i++)
      { leaderboard.m_Entries[i] = LeaderboardEntry.Create(); }
      
      return leaderboard;
    }
    
    /// <summary>
    /// Unforced: Step1 saves the score only if it beats the stored one.
    /// </summary>
    public void SetMyScore(int score_)
    { ParseSetMyScoreStep0(score_, false); }

    /// <summary>
    /// With isForceSet_ true, Step1 writes the score even when it is lower than or equal to the
    /// stored one.
    /// </summary>
    public void SetMyScore(int score_, bool isForceSet_)
    { ParseSetMyScoreStep0(score_, isForceSet_); }
  
    //---------------------------------------------------------------------//
    // Methods (Private)
    //---------------------------------------------------------------------//
    private void ParseSetMyScoreStep0(int score_, bool isForced_)
    { 
      // The save travels as one dictionary so it can be handed to retry callbacks as a single
      // object and gain a prev_score entry on the way.
      var paramsDict = new Dictionary<string, object>();
      paramsDict["score"] = score_;
      paramsDict["is_forced"] = isForced_;

      ParseSetMyScoreStep0(paramsDict);
    }
    private void ParseSetMyScoreStep0(Dictionary<string, object> paramsDict_)
    { Helpers.Log(TAG + ": Attempting ParseSetMyScoreStep0 - getting current value for leaderboard: '" + 
                  m_LeaderboardName + "'...");
      
      // A cached row skips the query. Without one, the query must run first, and only one query
      // per leaderboard is kept in flight.
      if(m_ParseObject == null)
      {
        // While the lookup is on its way this score joins its params if forced or better, so its
        // one save ends where two saves one after the other would.
        if(m_LookupParamsDict != null)
        { if(Convert.ToBoolean(paramsDict_["is_forced"]) ||
             Convert.ToInt32(paramsDict_["score"]) > Convert.ToInt32(m_LookupParamsDict["score"]))
          { m_LookupParamsDict["score"] = paramsDict_["score"];
            // is_forced is ORed in rather than copied, so a pending forced save stays forced.
            // Example: pending 100 unforced, then 150 unforced gives score 150; then 120 unforced
            // is dropped because it is not above 150; then 80 forced gives score 80 with is_forced
            // true.
            m_LookupParamsDict["is_forced"] = Convert.ToBoolean(m_LookupParamsDict["is_forced"]) ||
                                              Convert.ToBoolean(paramsDict_["is_forced"]);
          }
          // A merged or dropped score stops here; merged values reach the server through the
          // dictionary the pending continuation already holds.
          return;
        }
        // This stores the very dictionary the continuation below captures as paramsDict_. That is
        // why later merges made through m_LookupParamsDict are seen when Step1 reads it.
        m_LookupParamsDict = paramsDict_;

        DateTime startDateTime;
        
        // Used only to log how long the query took.
        startDateTime = DateTime.UtcNow;
        
        try
        { var query = ParseObject.GetQuery("leaderboards")
            .WhereEqualTo("baas_id", Main.instance.user.baasId)
            .WhereEqualTo("leaderboard_name", m_LeaderboardName);

          // FirstAsync reports a missing row as a fault rather than a null result, so the
          // not-found case is picked out of the failure branch below.
          query.FirstAsync().ContinueWith(t => 
          {
            TimeSpan timeSpan = DateTime.UtcNow - startDateTime;
            double totalSeconds = timeSpan.TotalSeconds;
            if(t.IsFaulted || t.IsCanceled)
            { ParseException e = null;
              // Only the first inner exception is examined, and only if it is a ParseException;
              // anything else leaves e null and goes to the generic failure branch.
              if(null != t.Exception)
              { using(IEnumerator<System.Exception> enumerator = t.Exception.InnerExceptions.GetEnumerator())
                { if(enumerator.MoveNext()) 
                  { e = enumerator.Current as ParseException; }
                }
              }

              // The code's name is compared as text. Only ObjectNotFound means the player has no
              // row yet, so a new row is made instead of scheduling a retry.
              if(e != null && e.Code.ToString() == "ObjectNotFound")
              { Helpers.Log(TAG + ": ParseSetMyScoreStep0 - for leaderboard: '" + 
                            m_LeaderboardName + "' took " + totalSeconds + 
                            "s.  Parse object not found, going create a new one...");

                // Parse Object not found.  We haven't posted a score for this leaderboard yet.
                // Create the parse object
                Loom.QueueOnMainThread(() => 
                { m_LookupParamsDict = null;
                  // The new object is cached so Step1's SaveAsync inserts it and later saves
                  // update the same row. No prev_score is set, so this first save is never
                  // skipped.
                  m_ParseObject = new ParseObject("leaderboards");
                  ParseSetMyScoreStep1(paramsDict_);
                });
              }
              else
              { Loom.QueueOnMainThread(() => 
                { Helpers.Log(TAG + ": ParseSetMyScoreStep0 - for leaderboard: '" + 
                          m_LeaderboardName + "' took " + totalSeconds + 
                          "s.  Failed with error.Message: '" + ((e != null) ? e.Message : null) + 
                          "', and error.Code: " + ((e != null) ? e.Code.ToString() : null));
                  // Clearing the pending lookup lets the retry start a fresh query; m_ParseObject
                  // is still null, so the retry goes back through the lookup.
                  m_LookupParamsDict = null;
            
                  // The retry gets the same dictionary, including any scores merged into it while
                  // the query ran.
                  NetErrorSystem.instance.AddError(ParseRetrySetMyScoreStep0, paramsDict_, null);
                });
              }
            }
            else
            { Helpers.Log(TAG + ": ParseSetMyScoreStep0 - for leaderboard: '" + 
                          m_LeaderboardName + "' took " + totalSeconds +
                          "s.  Found parse object.  Going to try and save my score now!");

              // This assignment happens inside the continuation itself, before the queued callback
              // below runs.
              m_ParseObject = t.Result;
              Loom.QueueOnMainThread(() => 
              { m_LookupParamsDict = null;
                object o;
                // Step1 compares against prev_score; a row without a score leaves it unset, so the
                // save goes ahead.
                if (m_ParseObject.TryGetValue<object>("score", out o)) 
                { paramsDict_["prev_score"] = Convert.ToInt32(o); } 

                ParseSetMyScoreStep1(paramsDict_);
              });
            }
          });
        }
        catch (System.InvalidOperationException e)
        { m_LookupParamsDict = null;
          Loom.QueueOnMainThread(() => 
          { Helpers.Log(TAG + ": ParseSetMyScoreStep0 - for leaderboard: '" + 
                        m_LeaderboardName + "' Failed with e.Message: " + 
                        e.Message);
          
            // Shows an error carrying ParseRetrySetMyScoreStep0 and the same params, so a retry
            // reruns the whole Step0.
            GenericGuiErrorMessage.Create().Trigger(Helpers.LOCAL_ERROR_MSG + e.Message,
                                                    ParseRetrySetMyScoreStep0, paramsDict_,
                                                    GenericGuiErrorMessage.Style.CancelButton);
          });
        }   
      }
      else
      { object o;
        // The cached object's score is the last one assigned in Step1, which is set before its
        // save finishes. Saves made back to back therefore compare against each other.
        if (m_ParseObject.TryGetValue<object>("score", out o)) 
        { paramsDict_["prev_score"] = Convert.ToInt32(o); }

        ParseSetMyScoreStep1(paramsDict_);
      }         
    }
    /// <summary>
    /// Adapter for the retry hooks, which pass the params back as object; this casts them back to
    /// the dictionary.
    /// </summary>
    private void ParseRetrySetMyScoreStep0(object data_)
    { ParseSetMyScoreStep0((data_ as Dictionary<string, object>)); }

    private void ParseSetMyScoreStep1(Dictionary<string, object> paramsDict_)
    { Helpers.Log(TAG + ": Attempting ParseSetMyScoreStep1 - for leaderboard '" + 
                  m_LeaderboardName + "'...");
      
      int score = Convert.ToInt32(paramsDict_["score"]);
      bool isForced = Convert.ToBoolean(paramsDict_["is_forced"]);

      // Example: prev_score 200 with score 150 unforced is skipped; score 200 is also skipped
      // because ties lose; score 201, or 150 forced, is saved.
      if(!isForced && paramsDict_.ContainsKey("prev_score") &&
          score <= Convert.ToInt32(paramsDict_["prev_score"]))
      { Helpers.Log(TAG + ": ParseSetMyScoreStep1 - for leaderboard: '" + m_LeaderboardName +
                    "' skipped, as the score is worse or the same as we had before");

        return;
      }

      // The identity fields are written on every save, so a newly created row gets them and an
      // existing one stays current.
      m_ParseObject["leaderboard_name"] = m_LeaderboardName;
      m_ParseObject["baas_id"] = Main.instance.user.baasId;
      // fb_id is written only while linked, so an unlinked player's save leaves that field as it
      // was.
      if(Main.instance.user.isBaasLinkedWithFacebook)
      { m_ParseObject["fb_id"] = Main.instance.user.fbId; }
      // The score is set on the cached object before saving, so it stays there even if the save
      // fails, and the next save's prev_score is taken from it.
      m_ParseObject["score"] = score;

      DateTime startDateTime;
      
      startDateTime = DateTime.UtcNow;
      
      try
      { m_ParseObject.SaveAsync().ContinueWith(t =>
        { TimeSpan timeSpan = DateTime.UtcNow - startDateTime;
          double totalSeconds = timeSpan.TotalSeconds;

          if(t.IsFaulted || t.IsCanceled)
          { ParseException error = null;
            if(null != t.Exception)
            { using(IEnumerator<System.Exception> enumerator = t.Exception.InnerExceptions.GetEnumerator())
              { if(enumerator.MoveNext()) 
                { error = enumerator.Current as ParseException;}
              }
            }
            
            Loom.QueueOnMainThread(() => 
            { Helpers.Log(TAG + ": ParseSetMyScoreStep1 - for leaderboard: '" + 
                          m_LeaderboardName + "' " + totalSeconds + "s.  Failed with error.Message: '" + 
                          ((error != null) ? error.Message : null) + 
                          "', and error.Code: " + ((error != null) ? error.Code.ToString() : null));
            
              // The retry runs Step1 only, reusing the cached row and the prev_score already in
              // the dictionary, with no new lookup.
              NetErrorSystem.instance.AddError(ParseRetrySetMyScoreStep1, paramsDict_, null);
            });     
          }
          else
          { Helpers.Log(TAG + ": ParseSetMyScoreStep1 - for leaderboard: '" + 
                          m_LeaderboardName + "' took " + totalSeconds + "s.  SUCCESS!");
          }
        }); 
      }
      catch (System.InvalidOperationException e)
      { Loom.QueueOnMainThread(() => 
        { Helpers.Log(TAG + ": ParseSetMyScoreStep1 - for leaderboard: '" + 
                      m_LeaderboardName + "' Failed with e.Message: " + 
                      e.Message);
          
          // Same params as the failed save, so a retry repeats Step1 alone.
          GenericGuiErrorMessage.Create().Trigger(Helpers.LOCAL_ERROR_MSG + e.Message,
                                                  ParseRetrySetMyScoreStep1, paramsDict_,
                                                  GenericGuiErrorMessage.Style.CancelButton);
        });
      }

    }
    private void ParseRetrySetMyScoreStep1(object data_)
    { ParseSetMyScoreStep1((data_ as Dictionary<string, object>)); }
    
    /// <summary>
    /// Forced or stale requests start a fetch; otherwise the owner is notified at once and
    /// listeners read the cached entries.
    /// </summary>
    public void RequestLeaderboardCenteredOnMe(bool forceRefresh_)
    { 
      if(forceRefresh_)
      { ParseRequestLeaderboardCenteredOnMe(); } 
      else
      { DateTime triggerDateTime = m_LastRefreshDateTime.AddMilliseconds(m_RefreshRate);
        TimeSpan timeSpan = triggerDateTime - DateTime.UtcNow;

        // Example: last refresh 4 minutes ago puts the trigger 6 minutes ahead, so timeSpan is
        // positive and the cache is used; at 11 minutes ago timeSpan is negative and a fetch
        // starts.
        if(timeSpan <= TimeSpan.Zero)
        { ParseRequestLeaderboardCenteredOnMe(); }
        else
        { m_OwnerLeaderboardSystem.LeaderboardRefreshed(this); }
      }  
    }
    /// <summary>
    /// Calls are neither merged nor guarded here; each one starts its own cloud call. A failure is
    /// only logged, leaving the entries, isReady and the refresh time as they were, and the owner
    /// gets no notification.
    /// </summary>
    private void ParseRequestLeaderboardCenteredOnMe()
    { Helpers.Log(TAG + ": Attempting ParseRequestLeaderboardCenteredOnMe for leaderboard named: '" + 
                  m_LeaderboardName + "'...");
      
      var paramsDict = new Dictionary<string, object>();
      paramsDict["leaderboard_name"] = m_LeaderboardName;
      paramsDict["baas_id"] = Main.instance.user.baasId;
      paramsDict["fb_id"] = Main.instance.user.fbId;
      paramsDict["limit"] = m_MaxNumEntries;
      paramsDict["is_myself_in_results"] = m_IsMyselfInResults;

      paramsDict["fb_access_token"] = FB.AccessToken;

      DateTime startDateTime = DateTime.UtcNow;

      try
      { ParseCloud.CallFunctionAsync<List<object>>("GetLeaderboardCenteredOnUser", paramsDict)
          .ContinueWith(t => 
          { double totalSeconds = (DateTime.UtcNow - startDateTime).TotalSeconds;

            Helpers.Log(TAG + ": ParseRequestLeaderboardCenteredOnMe - took " + totalSeconds +
                        "s to respond");

            if(t.IsFaulted || t.IsCanceled)
            { ParseException e = null;
              if(null != t.Exception)
              { using(IEnumerator<System.Exception> enumerator = t.Exception.InnerExceptions.GetEnumerator())
                { if(enumerator.MoveNext()) 
                  { e = enumerator.Current as ParseException; }
                }
              }

              Helpers.Log(TAG + ": ParseRequestLeaderboardCenteredOnMe - took " + totalSeconds +
                          "s for leaderbaord: " + m_LeaderboardName + 
                          ".  Failed with error.Message: '" + ((e != null) ? e.Message : null) + 
                          "', and error.Code: " + ((e != null) ? e.Code.ToString() : null));
            }
            else
            { Helpers.Log(TAG + ": ParseRequestLeaderboardCenteredOnMe - took " + totalSeconds + 
                          "s for leaderbaord: " + m_LeaderboardName + ".  SUCCESS!  Result: " + 
                          Json.Serialize(t.Result));

              List<object> list = t.Result;

              // A null list is handled like no answer: nothing changes and no notification goes
              // out.
              if(list != null)
              { Helpers.Log(TAG + ": ParseRequestLeaderboardCenteredOnMe list is valid " + 
                            Json.Serialize(list));

                int i;
                // Copies at most m_MaxNumEntries items; with a limit of 20 and 25 results, only
                // the first 20 are kept.
                for(i=0; i<list.Count && i<m_MaxNumEntries; i++)
                { Dictionary<string, object> entryDict = (Dictionary<string, object>)list[i];

                  // A null item skips its slot, which keeps whatever it held before, including its
                  // isValid flag.
                  if(entryDict != null)
                  { string baasId = null;
                    object oBaasId;
                    if(entryDict.TryGetValue("baas_id", out oBaasId))
                    { baasId = oBaasId.ToString(); }

                    // -1 marks an entry that came back without a score.
                    int score = -1;
                    object oScore;
                    if(entryDict.TryGetValue("score", out oScore))
                    { score = Convert.ToInt32(oScore); }

                    Helpers.Log("Leaderboard Entry baasId: " + baasId + ", score: " + score);

                    m_Entries[i].Populate(baasId, score);
                    m_Entries[i].isValid = true;
                  }
                }

                // i carries on from where the copy stopped, so slots past the result are marked
                // invalid: a limit of 5 with 3 results leaves slots 3 and 4 invalid.
                for(; i<m_MaxNumEntries; i++)
                { m_Entries[i].isValid = false; }

                m_IsReady = true;

                // The refresh time is stamped only here, so the throttle counts from the last
                // successful fetch.
                m_LastRefreshDateTime = DateTime.UtcNow;
                // LeaderboardRefreshed queues the event itself through Loom, so calling it from
                // this continuation is how listeners hear of the new entries.
                m_OwnerLeaderboardSystem.LeaderboardRefreshed(this);
              }
            }
          });
      }
      catch (System.InvalidOperationException e)
      { Helpers.Log(TAG + ": GetLeaderboardCenteredOnUser - for leaderbaord: " + m_LeaderboardName +
                    ". Failed with e.Message: " + e.Message);
      }  
    }
    
    //---------------------------------------------------------------------//
    // Methods (Private)
    //---------------------------------------------------------------------//
    private bool ChangeState(State state_)
    {
      // Returns false and does nothing when already in the requested state, so entering Success
      // twice in a row notifies the owner only once.
      if(m_State != state_)
      { m_State = state_;
        
        switch(m_State)
        { case State.AttemptingRequestLeaderboardCenteredOnUser:
            Helpers.Log(TAG + ": '" + m_LeaderboardName + 
                        "' Changing to AttemptingRequestLeaderboardCenteredOnUser"); 
            break;

          case State.RequestLeaderboardCenteredOnUserSuccess:
            Helpers.Log(TAG + ": '" + m_LeaderboardName +
                        "' Changing to RequestLeaderboardCenteredOnUserSuccess");

            m_OwnerLeaderboardSystem.LeaderboardRefreshed(this);
            break;

          case State.RequestLeaderboardCenteredOnUserFailure:
            Helpers.Log(TAG + ": '" + m_LeaderboardName +
                        "' Changing to RequestLeaderboardCenteredOnUserFailure");
            break;
        }

        return true;
      }

      return false;
    }
  }
}

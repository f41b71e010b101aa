/*
 * Holds one leaderboard row: a player id, a score, and a validity flag the owning Leaderboard uses
 * to mark slots its last fetch did not fill. Compare gives a sort order for entries.
 */
using UnityEngine;

namespace Lanviria
{
  public class LeaderboardEntry 
  { //---------------------------------------------------------------------//
    // Private Member Variables
    //---------------------------------------------------------------------//
    private string                  m_BaasId;
    private int                     m_Score;
    private bool                    m_IsValid;
  
    //---------------------------------------------------------------------//
    // Properties (Public)
    //---------------------------------------------------------------------//
    public string baasId
    { get { return m_BaasId; } }

    public int score
    { get { return m_Score; }
      set { m_Score = value; }
    }

    public bool isValid
    { get { return m_IsValid; }
      set { m_IsValid = value; }
    }

    //---------------------------------------------------------------------//
    // Methods (Public)
    //---------------------------------------------------------------------//
    public static LeaderboardEntry Create() 
    { return new LeaderboardEntry();
    }

    public static LeaderboardEntry Create(string baasId_, int score_) 
    { LeaderboardEntry entry = new LeaderboardEntry();
      entry.Populate(baasId_, score_);
      return entry;
    }

    /// <summary>
    /// Leaves isValid untouched; callers set it separately, as the fetch does.
    /// </summary>
    public void Populate(string baasId_, int score_)
    { m_BaasId = baasId_;
      m_Score = score_;
    }

    // Compares
    public static int Compare(LeaderboardEntry a_, LeaderboardEntry b_)
    { if(a_.score < b_.score)
      { return 1; }
      else if(a_.score > b_.score)
      { return -1; }
      else
      { if(a_.baasId != b_.baasId)
        { if(a_.baasId == Main.instance.user.baasId)
          { return -1; }
          else if(b_.baasId == Main.instance.user.baasId)
          { return 1; }
        }
      }

      // Orders by score from high to low and puts the current user first on a tie. For example, a
      // 10 against b 20 returns 1, so a sorts after b; equal scores with a as the current user
      // return -1. Ties between two other players, or the same id, return 0.
      return 0;
    }
  }
}

/*
 * Two event payloads: one holds a Leaderboard and the other a CommunityLeaderboard. Each
 * constructor stores the object exactly as given, with no null check.
 */
using System;

namespace Lanviria
{
    public class EventArgsLeaderboard : EventArgs
    {
        //
        // Fields
        //
        public Leaderboard leaderboard;

        //
        // Constructors
        //
        public EventArgsLeaderboard(Leaderboard leaderboard_)
        {
            leaderboard = leaderboard_;
        }
    }

    public class EventArgsCommunityLeaderboard : EventArgs
    {
        //
        // Fields
        //
        public CommunityLeaderboard clb;

        //
        // Constructors
        //
        public EventArgsCommunityLeaderboard(CommunityLeaderboard clb_)
        {
            clb = clb_;
        }
    }
}

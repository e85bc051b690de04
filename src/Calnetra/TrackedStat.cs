/*
 * Gives each tracked player statistic an explicit integer id, grouped in bands: 1000 for
 * Highscore, 2000 to 2013 for ranking counters, 3000 to 3012 for alternative ranking stats, and
 * 4000 upward for non-competitive values. Because every member sets its own value, inserting or
 * reordering members leaves the existing ids unchanged. The leaderboard request in
 * WorldLevelController uses the string Highscore, which matches this enum's Highscore member name.
 */
using PlayFab;
using UnityEngine;
using PlayFab.ClientModels;

namespace Calnetra
{
	public enum TrackedStat
    {
        // General ranking stats
        /// <summary>
        /// Highscore, at 1000, is the stat WorldLevelController reads to decide whether a player
        /// has scored.
        /// </summary>
        Highscore                       = 1000,
        TimePlayed                      = 2000,
        BricksBroken                    = 2001,
        ExplosiveBricksBroken           = 2002,
        MultiballBricksBroken           = 2003,
        BallsReflected                  = 2004,
        GamesPlayed                     = 2005,
        LongGames                       = 2006,
        WallsHit                        = 2007,
        BallsLost                       = 2008,
        TotalScore                      = 2009,
        ChallengesCompleted             = 2010,
        CoolChallengesCompleted         = 2011,
        MildChallengesCompleted         = 2012,
        SpicyChallengesCompleted        = 2013,

        // Alt ranking stats
        LongestGame                     = 3000,
        MostSimultaneousBalls           = 3001,
        MostMultiballBricksBroken       = 3002,
        MostExplosiveBricksBroken       = 3003,
        MostBricksBroken                = 3004,
        MostChallengesCompleted         = 3005,
        MostCoolChallengesCompleted     = 3006,
        MostMildChallengesCompleted     = 3007,
        MostSpicyChallengesCompleted    = 3008,
        MostWallsHit                    = 3009,
        MostBallsLost                   = 3010,
        MostBallsReflected              = 3011,
        SecondHighScore                 = 3012, 
        
         // Non-competitive stats 
        AverageScore                    = 4000, 
        AverageScoreGameCount           = 4001, 
        /// <summary>
        /// The ids jump from 4001 to 4800 and then to 4820, leaving gaps; each value is set
        /// explicitly, so it does not follow from its position.
        /// </summary>
        AverageScoreHistorical          = 4800, 
        AverageScoreHistoricalTimeStamp = 4820,
    }
} 

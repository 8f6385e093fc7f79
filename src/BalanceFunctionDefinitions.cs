/// <summary>
/// Converts between a player's level and the reputation or safety points that level needs, using
/// per-rank tables from the global player config. Reputation levels past the end of the table are
/// extrapolated, and the inverse functions map a point total back to a level. The normalized and
/// lerp helpers turn a total into a 0–1 fraction of the way from one level's threshold to the next,
/// and back again.
/// </summary>
public static class BalanceFunctionDefinitions
{
    public static float NormalizedReputation(int currentLevel, double currentReputation)
    {
        double currentLvlReputation = ReputationFunction(currentLevel);
        double nextLvlReputation = ReputationFunction(currentLevel + 1);
        // Example: thresholds of 100 for this level and 200 for the next, with 150 reputation,
        // give (150 − 100) / (200 − 100) = 0.5.
        double value = ((double)currentReputation - currentLvlReputation) / (nextLvlReputation - currentLvlReputation);
        return (float)value;
    }

    public static double LerpReputation(int currentLevel, float percent)
    {
        double currentLvlReputation = ReputationFunction(currentLevel);
        double nextLvlReputation = ReputationFunction(currentLevel + 1);
        // Inverse of NormalizedReputation, rounded toward zero: percent 0.5 between 100 and 200
        // gives 150.
        return System.Math.Truncate(percent * (nextLvlReputation - currentLvlReputation) + currentLvlReputation);
    }


    public static double ReputationFunction(int level)
    {
        double reputation = Singleton<GlobalConfigManager>.Instance.Player.GetReputationPerRank(level);
        int repSetCount = Singleton<GlobalConfigManager>.Instance.Player.ReputationPerRank.Count;

        // The gap and the growing multiplier make each extrapolated level cost one more "gap" than
        // the one before.
        double repGap = reputation;
        int multiplier = 1;

        // Runs once for each level from the table's count up to the requested level. With 5
        // entries and level 6 it runs twice, giving base + base·1 + base·2 = 4·base, where base is
        // what GetReputationPerRank returned for level 6.
        while (level >= repSetCount)
        {
            level--;
            reputation += (repGap * multiplier);
            multiplier++;
        }
        return reputation;
    }

    public static int ReputationFunctionInverse(double reputation)
    {
        var set = Singleton<GlobalConfigManager>.Instance.Player.ReputationPerRank;
        for (int i = 0; i < set.Count; i++)
        {
            // The level is the index just before the first threshold above the total, so a total
            // below the first entry gives −1.
            if (set[i].CompareTo(reputation) > 0)
                return i - 1;
        }

        double rep = set[set.Count - 1];
        int lvl = set.Count - 1;

        double repGap = rep;
        int multiplier = 1;

       
        // Past the table, the last threshold is the gap. Example: last entry 100 at index 4 and
        // reputation 250: rep goes to 200 (lvl 5), then 400 (lvl 6), stops, and 5 is returned.
        while (rep <= reputation)
        {
            rep += (repGap * multiplier);
            multiplier++;
            lvl++;
        }
       
        return lvl - 1;
    }

    public static float NormalizedSafetyRank(int currentLevel, int currentSafetyPoints)
    {
        int currentLvlRep = SafetyRankFunction(currentLevel);
        int nextLvlRep = SafetyRankFunction(currentLevel + 1);
        return (float)(currentSafetyPoints - currentLvlRep) / (nextLvlRep - currentLvlRep);
    }

    public static int SafetyRankFunction(int level)
    {
        return Singleton<GlobalConfigManager>.Instance.Player.GetSafetyPointsPerRank(level);
    }

    public static int SafetyRankFunctionInverse(int safetyPoints)
    {
        var set = Singleton<GlobalConfigManager>.Instance.Player.SafetyPointsPerRank;
        for (int i = 0; i < set.Count; i++)
        {
            if (set[i] > safetyPoints)
            {
                return i - 1;
            }
        }
        // A total at or above every entry maps to the last rank.
        return set.Count - 1;
    }
}

using System;
using System.Collections.Generic;

namespace BeastBreaker.Shared.StatTracking
{
    /// <summary>
    /// Statistics of a run that the score screen shows.
    /// </summary>
    public enum StatId
    {
        ExperiencesDeclined,
        BeastsSlain,
        MaterialsTaken,
        CrystalsUsed
    }

    /// <summary>
    /// One named counter, as handed to the battle and score screens.
    /// </summary>
    [Serializable]
    public class StatData
    {
        public StatId id;
        public int value;
    }

    /// <summary>
    /// Named counters: each stat is registered once (starting at 0), then changed by deltas.
    /// </summary>
    public class StatTracker
    {
        private readonly Dictionary<StatId, StatData> stats = new Dictionary<StatId, StatData>();

        public IEnumerable<StatData> allStats => stats.Values;

        public void RegisterStat(StatId id)
        {
            if (!stats.ContainsKey(id)) stats[id] = new StatData { id = id };
        }

        public void ModifyStat(StatId id, int delta)
        {
            stats[id].value += delta;
        }
    }
}

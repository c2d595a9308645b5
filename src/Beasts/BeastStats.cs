using BeastBreaker.Data;
using BeastBreaker.Resources;

namespace BeastBreaker.Beasts
{
    /// <summary>
    /// The tracked beast's stats: level as given, strength and defense from the identity's base
    /// values plus its gain per level above 1, and the identity's aggro. Buffs from eaten pools
    /// raise them during the region.
    /// </summary>
    public class BeastStats
    {
        public readonly Stat level;
        public readonly Stat strength;
        public readonly Stat defense;
        public readonly Stat aggro;

        public BeastModifier strengthModifier = new BeastModifier();
        public BeastModifier weaknessModifier = new BeastModifier();

        public BeastStats(BeastIdentity identity, int level)
        {
            int levelsAboveFirst = level > 1 ? level - 1 : 0;
            this.level = new Stat(level);
            strength = new Stat(identity.baseStrength + identity.strengthPerLevel * levelsAboveFirst);
            defense  = new Stat(identity.baseDefense + identity.defensePerLevel * levelsAboveFirst);
            aggro    = new Stat(identity.aggro);
        }

        public override string ToString() =>
            $"(level {level}, strength {strength}, defense {defense}, aggro {aggro}, strength condition {strengthModifier}, weakness condition {weaknessModifier})";
    }
}

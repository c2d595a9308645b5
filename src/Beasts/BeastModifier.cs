namespace BeastBreaker.Beasts
{
    /// <summary>
    /// The condition a beast's strength or weakness is about. The region draws its conditions by
    /// the names on the left, the traits panel names their tooltips by the names on the right;
    /// each pair is one condition.
    /// </summary>
    public enum BeastConditionType
    {
        Disabled,
        Damaged,
        Attack,
        Defense,
        Indirect,
        Arena   = Damaged,
        Clues   = Attack,
        Beasts  = Defense,
        Rituals = Indirect,
    }

    /// <summary>
    /// A beast's strength or weakness (type None: the slot is not in play).
    /// </summary>
    public class BeastModifier
    {
        public enum Type
        {
            None,
            Strength,
            Weakness,
        }

        public Type type;
        public BeastConditionType conditionType;

        public override string ToString() => type == Type.None ? "none" : $"{type} {conditionType}";
    }
}

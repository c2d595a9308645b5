namespace BeastBreaker.Resources
{
    /// <summary>
    /// A beast stat: an unbounded resource. Range gives the thresholds of a small and a medium
    /// value.
    /// </summary>
    public class Stat : Resource
    {
        public static class Range
        {
            public const int small = 2;
            public const int medium = 4;
        }

        public Stat(int amount) : base(amount) { }
    }
}

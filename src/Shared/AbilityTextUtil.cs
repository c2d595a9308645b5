using BeastBreaker.Data;

namespace BeastBreaker.Shared
{
    /// <summary>
    /// Builds ability texts from data: "{uses}" in a text becomes the number of uses.
    /// </summary>
    public static class AbilityTextUtil
    {
        public static string BuildTooltipString(ConsumableData consumable, string text)
        {
            return (text ?? "").Replace("{uses}", consumable.uses.ToString());
        }
    }
}

using BeastBreaker.Data;

namespace BeastBreaker.Shared
{
    /// <summary>
    /// A companion as the player has it, wrapping its data asset.
    /// </summary>
    public class CompanionDataInstance
    {
        public CompanionData data;

        /// <summary>
        /// Tooltip with the companion's name as title (or the ability name without it), the
        /// tracking ability in the description, and an "(upgraded)" mark when asked.
        /// </summary>
        public TooltipDetail GetTooltipDetail(bool withName, bool withAbility, bool upgraded)
        {
            string title = withName ? data.displayName : data.trackingAbilityName;
            string ability = withName ? $"{data.trackingAbilityName}: {data.trackingAbilityDescription}" : data.trackingAbilityDescription;
            return new TooltipDetail
            {
                title = upgraded ? title + " (upgraded)" : title,
                description = withAbility ? ability : ""
            };
        }
    }
}

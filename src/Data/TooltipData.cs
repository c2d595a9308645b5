using System;
using UnityEngine;

namespace BeastBreaker.Data
{
    /// <summary>
    /// A tooltip's text: title and description.
    /// </summary>
    [Serializable]
    public class TooltipDetail
    {
        public string title;
        [TextArea] public string description;
    }

    /// <summary>
    /// A tooltip asset with a short name for labels (the title when no short name is set).
    /// </summary>
    public class TooltipData : ScriptableObject
    {
        public string shortName;
        public TooltipDetail details = new TooltipDetail();

        public string GetShortName() => string.IsNullOrEmpty(shortName) ? details?.title : shortName;
    }
}

/*
 * Exception that carries how a region ended in endCondition, under a fixed message.
 */
namespace BeastBreaker.Expedition
{
    public class RegionCompleteException : System.Exception
    {
        public RegionEndCondition endCondition;

        public RegionCompleteException(RegionEndCondition endCondition) : base("BeastBreaker Fight Complete")
        {
            this.endCondition = endCondition;
        }
    }
}

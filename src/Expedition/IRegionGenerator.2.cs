using System.Threading.Tasks;

namespace BeastBreaker.Expedition
{
    public interface IRegionGenerator
    {
        /// <summary>
        /// The seed is passed so each implementation can make generation repeatable.
        /// </summary>
        Task<Region> Generate(int seed);
    }
}

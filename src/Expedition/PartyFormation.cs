/*
 * Holds serialized 2D positions for a skipper and three party members.
 */
using UnityEngine;

namespace BeastBreaker.Expedition
{
    public class PartyFormation : MonoBehaviour
    {
        public Vector2 skipperPoint;
        public Vector2[] partyPoints = new Vector2[3];
    }
}

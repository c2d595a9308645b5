/*
 * Moves a marker to a given world position and turns it about Z to one of three angles (0, 60 or
 * -60 degrees), picked by which component of the cube-style direction is zero.
 */
using UnityEngine;

namespace BeastBreaker.Expedition
{
    public class RitualLocationDirectionIndicator : MonoBehaviour
    {
        public void SetData(Vector3 position, Vector3Int direction)
        {
            transform.position = position;

            // Components are tested in the order x, y, z. A direction with no zero component
            // leaves the rotation as it was.
            if (direction.x == 0)
            {
                transform.rotation = Quaternion.Euler(0, 0, 0);
            }
            else if (direction.y == 0)
            {
                transform.rotation = Quaternion.Euler(0, 0, 60); 
            }
            else if (direction.z == 0)
            {
                transform.rotation = Quaternion.Euler(0, 0, -60);
            }
        }
    }
}

// Stand-in for the DamageNumbersPro asset's DamageNumber: a popup number is not drawn, so its text
// is not kept; Spawn clones the prefab it is called on at the position, and the clone destroys
// itself once its lifetime has passed (in game time).
using UnityEngine;

namespace DamageNumbersPro
{
    public class DamageNumber : MonoBehaviour
    {
        public float lifetime = 2f;

        public DamageNumber Spawn(Vector3 position, string text)
        {
            var number = Instantiate(this, position, Quaternion.identity);
            Destroy(number.gameObject, number.lifetime);
            return number;
        }
    }
}

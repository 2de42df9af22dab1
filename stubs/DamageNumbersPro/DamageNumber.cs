// Stand-in for the DamageNumbersPro asset's DamageNumber: a popup number is not drawn; Spawn
// clones the prefab it is called on at the position, with the text it shows, and the clone
// destroys itself once its lifetime has passed (in game time).
using UnityEngine;

namespace DamageNumbersPro
{
    public class DamageNumber : MonoBehaviour
    {
        public float lifetime = 2f;
        public string leftText = "";

        public DamageNumber Spawn(Vector3 position, string text)
        {
            var number = Instantiate(this, position, Quaternion.identity);
            number.leftText = text ?? "";
            Destroy(number.gameObject, number.lifetime);
            return number;
        }
    }
}

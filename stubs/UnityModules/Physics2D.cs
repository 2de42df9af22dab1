// Stand-in for UnityEngine's 2D physics as the game queries it (Collider2D, Physics2D.OverlapCircleAll):
// no simulation runs. A collider stands at its object's position; a circle query returns the
// enabled colliders on active objects whose position lies inside the circle.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider2D : Behaviour { }

    public static class Physics2D
    {
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius)
        {
            var hits = new List<Collider2D>();
            foreach (var c in Object.FindObjectsByType<Collider2D>(FindObjectsSortMode.None))
            {
                if (!c.enabled) continue;
                Vector2 p = c.transform.position;
                if ((p - point).sqrMagnitude <= radius * radius) hits.Add(c);
            }
            return hits.ToArray();
        }
    }
}

/*
 * Moves every cloud right at cloudSpeed units per second and, once a cloud's x passes the first
 * cloud's sprite width, moves it to minus that width so the clouds keep looping.
 */
using UnityEngine;

public class CloudMove : MonoBehaviour
{
    public Transform[] clouds;
    public float cloudSpeed = 1f;

    private float cloudWidth;

    void Start()
    {
        cloudWidth = clouds[0].GetComponent<SpriteRenderer>().bounds.size.x;
    }

    void Update()
    {
        foreach (Transform cloud in clouds)
        {
            cloud.Translate(Vector3.right * cloudSpeed * Time.deltaTime);
        }

        for (int i = 0; i < clouds.Length; i++)
        {
            // Example: with a width of 10, a cloud at x 10.2 moves to x -10 and keeps its y and z.
            if (clouds[i].position.x > cloudWidth)
            {
                Vector3 newPosition = new Vector3(-cloudWidth, clouds[i].position.y, clouds[i].position.z);
                clouds[i].position = newPosition;
            }
        }
    }
}

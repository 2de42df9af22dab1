/*
 * Each frame, in edit mode too, turns each particle to face along its velocity. At most 16
 * particles are handled per frame, which is the size of the buffer.
 */
using UnityEngine;

[ExecuteAlways]
[RequireComponent(typeof(ParticleSystem))]
public sealed class ParticleRotationByDirection : MonoBehaviour
{
    private readonly ParticleSystem.Particle[] particles = new ParticleSystem.Particle[16];
    private ParticleSystem particleSystem;

    private void OnEnable()
    {
        particleSystem = GetComponent<ParticleSystem>();
    }

    private void LateUpdate()
    {
        if (!(bool)particleSystem)
        {
            particleSystem = GetComponent<ParticleSystem>();
        }

        int count = particleSystem.GetParticles(particles);
        for (int i = 0; i < count; i++)
        {
            Vector3 velocity = particles[i].velocity;
            // Atan2(x, y) gives the angle from +Y; for example, velocity (0,1) gives 0 + 180 = 180
            // degrees and velocity (1,0) gives 90 + 180 = 270.
            particles[i].rotation = Mathf.Atan2(velocity.x, velocity.y) * Mathf.Rad2Deg + 180f;
        }

        if (count > 0)
        {
            particleSystem.SetParticles(particles, count);
        }
    }
}

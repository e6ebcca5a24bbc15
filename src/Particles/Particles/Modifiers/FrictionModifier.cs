/*
 * Slows particles by scaling velocity by a constant factor on every Update, ignoring the
 * particle's age.
 */
using Microsoft.Xna.Framework;

namespace Particles.Particles.Modifiers
{
    public class FrictionModifier : Modifier
    {
        private readonly float friction;

        public FrictionModifier()
        {
            friction = 1f;
        }

        /// <summary>
        /// Coefficient 0.1 keeps 0.9 of the velocity per Update; 1 or more stops the particle.
        /// </summary>
        public FrictionModifier(float frictionCoefficient)
        {
            friction = MathHelper.Clamp(1f - frictionCoefficient, 0f, 1f);
        }

        public override void Update(Particle particle, float particleAge)
        {
            particle.Velocity *= friction;
        }
    }
}

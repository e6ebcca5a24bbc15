/*
 * Fades a particle linearly from opaque to clear: age 0.25 gives alpha 0.75.
 */
using Microsoft.Xna.Framework;

namespace Particles.Particles.Modifiers
{
    public class AlphaAgeModifier : Modifier
    {
        public override void Update(Particle particle, float particleAge)
        {
            particle.Alpha = MathHelper.Lerp(1, 0, particleAge);
        }
    }
}

namespace Particles.Particles.Modifiers
{
    /// <summary>
    /// Base for per-particle effects applied on each update.
    /// </summary>
    public abstract class Modifier
    {
        /// <summary>
        /// Update this instance
        /// </summary>
        /// <param name="particle">The particle being influenced</param>
        /// <param name="particleAge">An age of the particle in the range of [0, 1]</param>
        public abstract void Update(Particle particle, float particleAge);
    }
}

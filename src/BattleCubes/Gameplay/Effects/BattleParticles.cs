using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Particles.Particles;

namespace BattleCubes.Gameplay.Effects
{
    /// <summary>
    /// Fire particles thrown out from a firing bone, to the left or to the right.
    /// </summary>
    public class BattleParticles
    {
        public List<Particle> particles = new List<Particle>();
        GraphicsDevice graphicsDevice;

        public BattleParticles(GraphicsDevice gd)
        {
            graphicsDevice = gd;
        }

        public void AddParticle(Vector3 position, Matrix rotation, bool left)
        {
            Particle particle = new Particle(500, Game1.textures[0], graphicsDevice);
            particle.Position = position;
            particle.Velocity = Vector3.Transform(left ? Vector3.Left : Vector3.Right, rotation) * 0.2f;
            particle.Inception = (float)Game1.pubGameTime.TotalGameTime.TotalMilliseconds;
            particle.IsAlive = true;
            particles.Add(particle);
        }
    }

    /// <summary>
    /// Smoke rising from a firing bone.
    /// </summary>
    public class BattleSmoke
    {
        List<Particle> particles = new List<Particle>();
        GraphicsDevice graphicsDevice;

        public BattleSmoke(GraphicsDevice gd)
        {
            graphicsDevice = gd;
        }

        public void AddParticle(Vector3 position, Matrix rotation)
        {
            Particle particle = new Particle(1000, Game1.textures[0], graphicsDevice);
            particle.Position = position;
            particle.Velocity = Vector3.Transform(Vector3.Up, rotation) * 0.05f;
            particle.Inception = (float)Game1.pubGameTime.TotalGameTime.TotalMilliseconds;
            particle.IsAlive = true;
            particles.Add(particle);
        }
    }

    /// <summary>
    /// The arena's lights; a shot adds a light at the firing bone.
    /// </summary>
    public class Arena
    {
        List<Ray> shootingLights = new List<Ray>();

        /// <summary>
        /// Adds a light at the bone position, which inverseWorld maps out of world space, shining
        /// the way the rotation faces.
        /// </summary>
        public void addShootingLight(Matrix inverseWorld, Vector3 bonePosition, Matrix rotation)
        {
            shootingLights.Add(new Ray(Vector3.Transform(bonePosition, Matrix.Invert(inverseWorld)), Vector3.Transform(Vector3.Forward, rotation)));
        }
    }
}

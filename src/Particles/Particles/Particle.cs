using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Particles.Particles
{
    /// <summary>
    /// A textured quad that moves by Velocity on each Update and dies once its age exceeds
    /// Lifespan.
    /// </summary>
    public class Particle
    {
        readonly TextureQuad textureQuad;

        /// <summary>
        /// Starts false and Update only ever clears it, so the owner sets IsAlive and Inception
        /// when emitting.
        /// </summary>
        bool _isAlive;	    //flag to show whether a particle is alive or not

        float _inception;	//inception time (millliseconds), particle becomes alive then
        float _lifespan;	//lifespan (milliseconds), particle is dead after
        Vector3 _position;	//world position
        Vector3 _velocity;	//velocity

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="lifespan">Lifespan in milliseconds</param>
        /// <param name="texture">Texture2D on which the quad will be created</param>
        /// <param name="graphicsDevice">The graphics device required for quad creation</param>
        public Particle(int lifespan, Texture2D texture, GraphicsDevice graphicsDevice)
        {
            textureQuad = new TextureQuad(graphicsDevice, texture, texture.Width, texture.Height);
            Lifespan = lifespan;
        }

        /// <summary>
        /// Update the position of the particle in terms of velocity, and determine wether it is still alive depending on lifespan
        /// </summary>
        /// <param name="totalMilliseconds">Total milliseconds from the game time</param>
        public void Update(double totalMilliseconds)
        {
            // Velocity is added once per call, not scaled by elapsed time: 0.1 per update at 60
            // updates a second moves 6 units a second.
            Position = Position + Velocity;

            // Age is totalMilliseconds - Inception; with Inception 1000 and Lifespan 500 the
            // particle dies on the first update past 1500. It keeps moving afterwards, so callers
            // check IsAlive.
            if (Lifespan < totalMilliseconds - Inception)
                IsAlive = false;
        }

        /// <summary>
        /// Draw our particle (using it's TextureQuad) in 3D.
        /// </summary>
        /// <param name="graphicsDevice">The graphics device required for drawing</param>
        /// <param name="viewMatrix">The viewmatrix generated in our terrain content</param>
        /// <param name="projectionMatrix">The projectionmatrix generated in our terrain content</param>
        public void Draw(GraphicsDevice graphicsDevice, Matrix viewMatrix, Matrix projectionMatrix)
        {
            textureQuad.Draw(viewMatrix, projectionMatrix, Matrix.CreateTranslation(Position));
        }

        #region objectProperties

        /// <summary>
        /// Determines whether the particle is still alive. Should the age exceed the lifespan, IsAlive will be false
        /// </summary>
        public bool IsAlive
        {
            get { return _isAlive; }
            set { _isAlive = value; }
        }

        /// <summary>
        /// Inception time (millliseconds), particle becomes alive then
        /// </summary>
        public float Inception
        {
            get { return _inception; }
            set { _inception = value; }
        }

        /// <summary>
        /// Lifespan (milliseconds), particle is dead after the lifespan
        /// </summary>
        public float Lifespan
        {
            get { return _lifespan; }
            // Fixed by the constructor.
            private set { _lifespan = value; }
        }

        /// <summary>
        /// World position
        /// </summary>
        public Vector3 Position
        {
            get { return _position; }
            set { _position = value; }
        }

        /// <summary>
        /// Velocity
        /// </summary>
        public Vector3 Velocity
        {
            get { return _velocity; }
            set { _velocity = value; }
        }

        /// <summary>
        /// Alpha value to vary particles at runtime
        /// </summary>
        public float Alpha
        {
            get
            {
                // Each particle builds its own quad, so alpha is per particle.
                return textureQuad.Alpha;
            }
            set
            {
                textureQuad.Alpha = value;
            }
        }

        #endregion
    }
}

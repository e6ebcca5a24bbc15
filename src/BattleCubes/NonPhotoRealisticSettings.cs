namespace BattleCubes
{
    /// <summary>
    /// Outline settings read by the edge detect post process.
    /// </summary>
    public class NonPhotoRealisticSettings
    {
        /// <summary>
        /// Only the first preset is used, see Game1.Settings.
        /// </summary>
        public static NonPhotoRealisticSettings[] PresetSettings =
        {
            new NonPhotoRealisticSettings(1f, 1f),
        };

        /// <summary>
        /// Distance in pixels across which the normal and depth are compared.
        /// </summary>
        public float EdgeWidth;

        /// <summary>
        /// How much an edge darkens the scene, 0 none to 1 black.
        /// </summary>
        public float EdgeIntensity;

        public NonPhotoRealisticSettings(float edgeWidth, float edgeIntensity)
        {
            EdgeWidth = edgeWidth;
            EdgeIntensity = edgeIntensity;
        }
    }
}

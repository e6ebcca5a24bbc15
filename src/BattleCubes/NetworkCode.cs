namespace BattleCubes
{
    /// <summary>
    /// Names for the network session's property slots.
    /// </summary>
    public class NetworkCode
    {
        /// <summary>
        /// Slot 0 holds the build number, which searches match on; slot 1 the game mode.
        /// </summary>
        public enum SessionProperty { BuildNumber = 0, GameMode = 1 }
    }
}

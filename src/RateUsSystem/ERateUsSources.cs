namespace RateUsSystem
{
  /// <summary>
  /// Moments that may ask the player to rate the game.
  /// </summary>
  public enum ERateUsSources
  {
    ePostFTUE = 0,
    ePartner,
    eConsulting
  }
}

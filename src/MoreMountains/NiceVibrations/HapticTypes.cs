namespace MoreMountains.NiceVibrations
{
  /// <summary>
  /// The types of predefined haptics you can trigger on Android and iOS
  /// </summary>
	public enum HapticTypes { Selection, Success, Warning, Failure, LightImpact, MediumImpact, HeavyImpact }
}

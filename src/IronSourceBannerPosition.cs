/// <summary>
/// Banner placement values, with top as 1 and bottom as 2.
/// </summary>
public enum IronSourceBannerPosition {
	TOP = 1,
	BOTTOM = 2
}

namespace Geometry {

/// <summary>
/// Seven kinds, numbered 0 to 6, that tag each calibration entry.
/// </summary>
public enum PointKind {
	Default = 0,
	Alternate = 1,
	Wide = 2,
	Narrow = 3,
	Tall = 4,
	Short = 5,
	Extra = 6
}
}

namespace Codes {

/// <summary>
/// Named integer codes, mostly paired as a code and its Alt variant; several names share one value.
/// </summary>
public enum ValueCode {
	Base = 0, BaseAlt = 1,
	Second = 2, SecondAlt = 3,
	Third = 4, ThirdAlt = 5,
	Fourth = 6, FourthAlt = 7,
	Fifth = 8, FifthAlt = 9,
	Sixth = 10, SixthAlt = 11,
	Seventh = 12, SeventhAlt = 0,
	Eighth = 12, EighthAlt = 13,
	Ninth = 97, NinthAlt = 98,
	Tenth = 171
}
}

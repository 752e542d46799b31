/*
 * Builds three calibration tables whose entries the TableOps routines walk as one flat, ordered
 * sequence. Build gives each table an exact capacity, fills its Points array through a running
 * index, and returns all three. Table order, and entry order inside each table, determine every
 * entry's flat position. Reordering, inserting or removing a line therefore shifts the position of
 * every entry after it, and that changes what GetPoint, ExtractValues and InvertNormalization
 * return for a given index.
 */
using Geometry;
using Utilities;

namespace Measurement {

	/// <summary>
	/// Holds one table's entries in a fixed-size array whose length is its capacity; slots that are
	/// never filled stay null, and the TableOps walkers skip them rather than count them.
	/// </summary>
	public class SpectrumTable {
		/// <summary>
		/// Per-table factor that starts at 1.0; Build writes 1.0 explicitly to every table,
		/// matching this starting value.
		/// </summary>
		public float Scale = 1.0f;
		/// <summary>
		/// Public and reassignable; CountPoints, GetPoint, InvertNormalization and CopyValues read
		/// Points.Length with no null check, so setting this to null makes them throw, while
		/// ExtractValues skips such a table.
		/// </summary>
		public CalibrationEntry[] Points;

		/// <summary>
		/// Allocates n empty slots; a negative n makes the array allocation throw, and an n of zero
		/// gives a table that adds no positions to the flat sequence.
		/// </summary>
		public SpectrumTable (int n) {
			Points = new CalibrationEntry [n];
		}

		/// <summary>
		/// Creates new tables and new entries on every call, so a caller may change Weight values
		/// on the result, as CopyValues does on its destination, without affecting later calls.
		/// </summary>
		public static SpectrumTable[] Build () {
			// Exactly three slots; adding a fourth table block needs this length raised, or the
			// assignment after the third table++ throws IndexOutOfRangeException.
			SpectrumTable[] tables = new SpectrumTable [3];
			// table picks the slot being filled and point the next free entry in it; both
			// post-increment, so each assignment targets the current slot before moving on.
			int table = 0, point = 0;

			// First table, capacity 7: the seven assignments below use point 0 through 6 and leave
			// point at 7, equal to the length, so no slot stays null and the entries take flat
			// positions 0 through 6.
			tables[table] = new SpectrumTable (7);
			tables [table].Scale = 1.0f;
			// point is already 0 here; the reset matches the later blocks, where it must go back
			// to 0 before a new table is filled.
			point = 0;
			// Each entry takes a PointKind plus two numbers, passed in the order the
			// CalibrationEntry constructor expects, so swapping them changes the entry.
			tables[table].Points[point++] = new CalibrationEntry (PointKind.Narrow, 0.115617544503579, 0.319765746593475);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 0.0656644440366224, 0.247694626450539);
			// Kinds are mixed freely within a table; neither Build nor TableOps groups or sorts
			// entries by kind, so position alone identifies an entry.
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Wide, 114.815593075182, 34.2486343383789);
			// Two Short entries in a row at flat positions 3 and 4; they are numbered by sequence,
			// not by kind or value, so swapping the lines swaps their positions.
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 5.00213596786362, 1.45568656921387);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 5.0049091576436, 1.40942978858948);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 0.0249128280418425, 0.155859485268593);
			// Last entry of table 0, index 6 and flat position 6; GetPoint(tables, 6) returns it.
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Wide, 10673.4549509594, 4325.9326171875);
			// Moves to slot 1; without this the next assignment would replace table 0 and its
			// seven entries would be lost.
			table++;
			// Second table, capacity 6; its entries take flat positions 7 through 12, after the
			// seven of table 0.
			tables [table] = new SpectrumTable (6);
			tables [table].Scale = 1.0f;
			// This reset is required: point is 7 after table 0, index 7 is past this 6-slot array,
			// and the first assignment would throw IndexOutOfRangeException.
			point = 0;
			// Flat position 7, the first entry of table 1; GetPoint(tables, 7) reaches it only
			// after counting all seven non-null entries of table 0.
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 0.933035623254012, 0.745097279548645);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 1.01532901041985, 0.828597009181976);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 1.03694357782264, 0.950813293457031);
			// The Narrow entries follow the three Short ones in this table, at flat positions 10
			// through 12.
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 0.0351848453334965, 0.184246763586998);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 0.0375553108623397, 0.19011814892292);
			// Final entry, index 5 and flat position 12; point ends at 6, equal to the capacity,
			// so this table has no null slot either.
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 0.00489386431761179, 0.0697847753763199);
			// Moves to slot 2, the last of the three.
			table++;
			// Third table, capacity 159, which must equal the number of assignments below: 85
			// Short entries then 74 Narrow entries, 85 + 74 = 159. They take flat positions 13
			// through 171, so CountPoints on the result returns 7 + 6 + 159 = 172.
			tables [table] = new SpectrumTable (159);
			// Scale is 1.0 on all three tables, the same as the field's starting value.
			tables [table].Scale = 1.0f;
			// Reset from 6 after table 1; without it the first entry would land at index 6, and
			// the last assignments would run past index 158 and throw.
			point = 0;
			// Index 0 of this table, flat position 13; ExtractValues with bgn 13 puts this entry's
			// Weight first in its output.
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 106376704.0, 27124146308.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 109038375.0, 27802877217.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 79952059.0, 20385236609.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 91542227.0, 23339147583.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 96977648.0, 24727005348.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 22323233.0, 5692224515.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 5844401.0, 1490243339.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 17389305.0, 4434185263.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 7109699.0, 1812832611.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 23851975.0, 6082049335.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 43953528.0, 11206745392.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 82430996.0, 21018556274.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 28123653.0, 7171218347.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 19180252.0, 4890855808.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 74049283.0, 18881119911.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 19790155.0, 5046136511.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 897180.0, 228758044.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 742916.0, 189417932.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 15834230.0, 4037403644.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 40665617.0, 10368316933.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 34156585.0, 8709128341.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 2536575.0, 646803773.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 3566851.0, 909504863.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 3832654.0, 977260994.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 111199.0, 28350919.0);
			// Index 25 of this table, flat position 13 + 25 = 38.
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 25740087.0, 6563300103.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 2343877.0, 597644959.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 69301065.0, 17670354709.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 13915460.0, 3548027438.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 9635344.0, 2456969854.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 427396.0, 108981918.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 2356568.0, 600896138.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 247120.0, 63009250.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 566167.0, 144355567.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 20312168.0, 5179501804.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 679124.0, 173161648.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 4771261.0, 1216618001.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 16321.0, 4161601.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 237160.0, 60473262.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 434041.0, 110672583.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 15321420.0, 3906897382.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 473031.0, 120621385.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 1602963.0, 408747187.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 8877092.0, 2263650334.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 710447.0, 181159667.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 73697.0, 18792227.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 111946.0, 28545976.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 2305067.0, 587761099.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 1500124.0, 382477282.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 275675.0, 70292045.0);
			// Index 50 of this table, flat position 63.
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 1104473.0, 281623343.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 2523609.0, 643487531.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 1659368.0, 423117762.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 197129.0, 50264339.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 199159.0, 50784529.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 2641320.0, 673528980.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 2972224.0, 757866580.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 103796.0, 26465186.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 63501.0, 16191233.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 1228123.0, 313160447.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 17760145.0, 4528731653.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 821689.0, 209510629.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 3790827.0, 966596879.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 4516328.0, 1151593030.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 7951503.0, 2027544879.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 3469787.0, 884730413.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 186170.0, 47468270.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 751325.0, 191563745.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 175239.0, 44672229.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 1159824.0, 295733784.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 6480359.0, 1652350835.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 11396838.0, 2905968162.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 1292714.0, 329611846.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 682174.0, 173941926.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 18412958.0, 4694936512.0);
			// Index 75 of this table, flat position 88.
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 1456119.0, 371292819.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 4350035.0, 1109196697.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 4173716.0, 1064199546.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 938715.0, 239357085.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 332278.0, 84727588.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 3588615.0, 915032057.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 51046369.0, 13015284987.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 37721814.0, 9617406980.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 37095409.0, 9458928307.0);
			// Last Short entry, index 84, flat position 13 + 84 = 97.
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Short, 15441652.0, 3937265434.0);
			// The Narrow entries start here at index 85, flat position 98; unlike the Short
			// entries above, each passes the same number twice.
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 45690.0, 45690.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 56556.0, 56556.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 12361.0, 12361.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 25338.0, 25338.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 17619.0, 17619.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 831.0, 831.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 776.0, 776.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 16584.0, 16584.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 61295.0, 61295.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 70441.0, 70441.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 6182.0, 6182.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 6868.0, 6868.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 3524.0, 3524.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 146.0, 146.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 85744.0, 85744.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 4700.0, 4700.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 263070.0, 263070.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 40883.0, 40883.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 8018.0, 8018.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 1040.0, 1040.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 1217.0, 1217.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 321.0, 321.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 533.0, 533.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 27732.0, 27732.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 1030.0, 1030.0);
			// Index 110 of this table, flat position 123.
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 5257.0, 5257.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 28.0, 28.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 374.0, 374.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 669.0, 669.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 26451.0, 26451.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 1046.0, 1046.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 478.0, 478.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 9588.0, 9588.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 600.0, 600.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 94.0, 94.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 79.0, 79.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 747.0, 747.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 1124.0, 1124.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 322.0, 322.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 125.0, 125.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 3741.0, 3741.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 2254.0, 2254.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 377.0, 377.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 76.0, 76.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 4224.0, 4224.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 5018.0, 5018.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 39.0, 39.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 69.0, 69.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 783.0, 783.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 41230.0, 41230.0);
			// Index 135 of this table, flat position 148.
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 110.0, 110.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 1031.0, 1031.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 135.0, 135.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 2451.0, 2451.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 300.0, 300.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 22.0, 22.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 87.0, 87.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 14.0, 14.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 112.0, 112.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 1869.0, 1869.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 626.0, 626.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 183.0, 183.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 412.0, 412.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 864.0, 864.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 428.0, 428.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 211.0, 211.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 3033.0, 3033.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 26.0, 26.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 53.0, 53.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 172.0, 172.0);
			// Index 155 of this table, flat position 168.
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 94427.0, 94427.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 121153.0, 121153.0);
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 71969.0, 71969.0);
			// Index 158, the last slot; point ends at 159, equal to the capacity, and this entry's
			// flat position, 171, is the highest index GetPoint accepts.
			tables [table].Points [point++] = new CalibrationEntry (PointKind.Narrow, 22111.0, 22111.0);
			// All three tables come back fully filled; GetPoint on the result returns null for any
			// index of 172 or more and for any negative index.
			return tables;
		}
	}
}

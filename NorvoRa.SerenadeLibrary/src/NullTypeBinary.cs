/*
 * Paired reader and writer put a boolean flag before every string so null strings survive a round
 * trip; a stream must be written and read by the matching pair.
 */
using System.IO;

namespace NorvoRa.SerenadeLibrary
{
	public class NullTypeBinaryReader : BinaryReader
	{
		public NullTypeBinaryReader(Stream input) : base(input)
		{
		}

		public override string ReadString()
		{
			// A false flag means null, and no string data follows it.
			if (ReadBoolean())
				return (base.ReadString());
			else 
				return (null);
		}
	}

	public class NullTypeBinaryWriter : BinaryWriter
	{
		public NullTypeBinaryWriter(Stream input) : base(input)
		{
		}


		public override void Write(string value)
		{
			if (value == null)
				base.Write(false);
			else
			{
				base.Write(true);
				base.Write(value);
			}
		}
	}
}

/*
 * Keeps one process-wide cache that maps criteria strings to track collections, capped at 50
 * entries by HistoryHashtable, which drops the oldest key when a 51st is queued. TryLoad replaces
 * the cache from a binary file through a restricting type binder and keeps the current cache if
 * anything fails. Save writes the cache back, and saveRec and getRec store and fetch entries.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace NorvoRa.SerenadeLibrary  {
	public class DBCache
	{
		private static HistoryHashtable m_History;

		static DBCache()
		{
			m_History = new HistoryHashtable(50);
		}
		
		public static void TryLoad(string fileName)
		{
			try
			{
				BinaryFormatter bfmtr = new BinaryFormatter();
				// The binder lets the file name only this assembly's types and three core
				// collection classes. Any other type throws SerializationException, which the
				// catch below swallows, so m_History stays as it was.
				bfmtr.Binder = new CacheTypeBinder();
				using (Stream st = File.OpenRead(fileName))
				{
					m_History = (HistoryHashtable) bfmtr.Deserialize(st);
				}		
			}
			catch(Exception)
			{
				// It's ok if there's some problem opening up the DBCache
			}
		}

		public static void Save(string fileName)
		{
			BinaryFormatter bfmtr = new BinaryFormatter();
			using (Stream st = File.OpenWrite(fileName))
			{
				bfmtr.Serialize(st, m_History);
			}
		}

		/// <summary>
		/// Null tracks or a null or empty criteria string are ignored. An existing key is
		/// overwritten in place and keeps its old position in the eviction queue.
		/// </summary>
		public static void saveRec(string criteriaString, TrackCollection recTracks)
		{
			if (recTracks != null && criteriaString != null && criteriaString.Length > 0)
				m_History[criteriaString] =  recTracks;
		}

		public static TrackCollection getRec(string criteriaString)
		{
			TrackCollection retVal = null;
			try {
				// A missing key yields null, and HistoryHashtable also returns null for a null
				// key. The catch turns a failed cast into null.
				retVal = (TrackCollection) m_History[criteriaString];
			}
			catch (Exception)
			{}
			return retVal;
		}

		/// <summary>
		/// Only lets the cache file name types of this library and plain collections.
		/// </summary>
		private sealed class CacheTypeBinder : SerializationBinder
		{
			/// <summary>
			/// Names are matched by short assembly name, so version and culture are ignored. An
			/// own-assembly type that cannot be found falls through to the throw below.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName)
			{
				Assembly own = typeof(DBCache).Assembly;
				string shortName = new AssemblyName(assemblyName).Name;

				if (shortName == own.GetName().Name)
				{
					Type ownType = own.GetType(typeName, false);
					if (ownType != null)
						return ownType;
				}
				else if (shortName == typeof(object).Assembly.GetName().Name &&
					(typeName == "System.Collections.Hashtable" ||
					 typeName == "System.Collections.Queue" ||
					 typeName == "System.Collections.ArrayList"))
				{
					return typeof(object).Assembly.GetType(typeName, true);
				}

				throw new SerializationException("Type not allowed in cache: " + typeName);
			}
		}
	}
}

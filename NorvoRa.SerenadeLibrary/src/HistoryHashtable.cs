using System;
using System.Collections;

namespace NorvoRa.SerenadeLibrary
{
	/// <summary>
	/// Summary description for HistoryHashtable.
	/// </summary>
	[Serializable]
	public class HistoryHashtable
	{
		private Queue		m_Queue;
		private Hashtable	m_HashTable;
		private int			m_Size;

		public HistoryHashtable(int size)
		{
			m_Queue = new Queue();
			m_HashTable = new Hashtable();
			m_Size = size;
		}

		/// <summary>
		/// The add method.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="value">The value.</param>
		public void Add(object key, object value)
		{
			m_HashTable.Add(key, value);
			m_Queue.Enqueue(key);
			if (m_Queue.Count > m_Size)
				RemoveOne();
		}

		/// <summary>
		/// Remembers the key (again), as the newest.
		/// </summary>
		public void Add(object key)
		{
			this[key] = key;
		}

		public bool AlreadyUsed(object key)
		{
			return m_HashTable.ContainsKey(key);
		}

		public void Clear()
		{
			m_Queue.Clear();
			m_HashTable.Clear();
		}

		public object this[object key]
		{
			get
			{
				if (key != null && m_HashTable.Count > 0)
				{
					return m_HashTable[key];
				}
				return null;
			}
			set
			{
				if (key != null && value != null)
				{
					try
					{
						m_HashTable[key] = value;

						if (!m_Queue.Contains(key))
						{
							m_Queue.Enqueue(key);
							if (m_Queue.Count > m_Size)
								RemoveOne();
						}
					}
					catch (Exception)
					{
					}
				}
			}
		}

		/// <summary>
		/// Gets the number of <see cref="T:System.Collections.ICollection" /> elements actually contained in the <see cref="T:System.Collections.ICollection"></see>.
		/// </summary>
		/// <value></value>
		/// <returns>The number of elements actually contained in the <see cref="T:System.Collections.ICollection"></see>.</returns>
		public int Count
		{
			get
			{
				return m_Queue.Count;
			}
		}

		/// <summary>
		/// Performs the necessary functions for correctly removing
		/// an object from the queue and HashTable.
		/// </summary>
		private void RemoveOne()
		{
			object key = m_Queue.Dequeue();
			m_HashTable.Remove(key);
		}
	}
}

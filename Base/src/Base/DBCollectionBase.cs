using System;
using System.Data.SqlServerCe;
using System.Collections.Generic;

namespace Base
{
	public class DBCollectionBase<T> : System.Collections.Generic.IEnumerable<T>  where T : Base.DBItemBase, new()
	{
		#region Attributes

		/// <summary>The name of the table of the underlying database.</summary>
		protected string mTableName;

		/// <summary>A reference to a global critical section guard for this collection.</summary>
		protected object collectionSync = new object();
		
		#endregion Attributes

		#region Constructors

		/// <summary>
		/// Standard constructor
		/// </summary>
		/// <param name="inTableName">The name of the table of the underlying database.</param>
		
		public DBCollectionBase(string inTableName)
		{
			mTableName = inTableName;
		}

		#endregion Constructors

		#region Properties

		/// <summary>
		/// Get a count of the items managed by this collection.
		/// </summary>
		public int Count
		{
			get
			{
				SqlCeConnection conn = null;
				int ret = 0;

				try
				{
					conn = DB.Get().GetConnection();

					SqlCeCommand myCommand = new SqlCeCommand(
						@"SELECT COUNT(*) 
                                                  FROM " + mTableName, conn);
					ret = (int)myCommand.ExecuteScalar();
				}
				catch (SqlCeException e)
				{
					throw new DBException(e);
				}

				return ret;
			}
		}

		#endregion Properties

		#region Collection Modification

		/// <summary>DBCollectionChanged event delegate declaration.</summary>
		public delegate void DBCollectionChangedEvent(DBCollectionBase<T> sender, DBCollectionChangedEventArgs e);

		/// <summary>EventArgs for our generic database collection changed events.</summary>
		public class DBCollectionChangedEventArgs
		{
			/// <summary>Why has this event been raised?</summary>
			public EDBCollectionChangedReason mReason;

			/// <summary>Information on which collection element has been added/modified/removed etc.</summary>
			public T mItemChanged;

			/// <summary>Usual constructor.</summary>
			public DBCollectionChangedEventArgs(EDBCollectionChangedReason inReason, T inItemChanged)
			{
				mReason = inReason;
				mItemChanged = inItemChanged;
			}
		}

		/// <summary>Invoked on every modification of collection.</summary>
		public event DBCollectionChangedEvent DBCollectionChanged;

		/// <summary>Thread-safe OnDBCollectionChanged event handler. </summary>
		protected void OnDBCollectionChanged(object sender, DBCollectionChangedEventArgs e)
		{
			if ((Sysout.MF != null) && (Sysout.MF.InvokeRequired))
			{
				OnDBCollectionChangedCallback d = new OnDBCollectionChangedCallback(OnDBCollectionChanged);
				Sysout.MF.Invoke(d, new object[] { this, e });
			}
			else
			{
				if (DBCollectionChanged != null)
				{
					DBCollectionChanged(this, e);
				}
			}
		}

		/// <summary>Delegate declaration for cross-thread access of OnDBCollectionChanged.</summary>
		private delegate void OnDBCollectionChangedCallback(DBCollectionBase<T> sender, DBCollectionChangedEventArgs e);

		/// <summary>Utility function for raising an addition event.</summary>
		protected void RaiseItemAdded(DBCollectionBase<T> inChangedCollection, T inItemChanged)
		{
			DBCollectionChangedEventArgs ea = new DBCollectionChangedEventArgs(EDBCollectionChangedReason.eAdded, inItemChanged);
			OnDBCollectionChanged(inChangedCollection, ea);
		}

		/// <summary>Utility function for raising a deletion event.</summary>
		protected void RaiseItemDeleted(DBCollectionBase<T> inChangedCollection, T inItemChanged)
		{
			DBCollectionChangedEventArgs ea = new DBCollectionChangedEventArgs(EDBCollectionChangedReason.eDeleted, inItemChanged);
			OnDBCollectionChanged(inChangedCollection, ea);
		}

		/// <summary>Utility function for raising a change event.</summary>
		protected void RaiseItemModified(DBCollectionBase<T> inChangedCollection, T inItemChanged)
		{
			DBCollectionChangedEventArgs ea = new DBCollectionChangedEventArgs(EDBCollectionChangedReason.eModified, inItemChanged);
			OnDBCollectionChanged(inChangedCollection, ea);
		}

		#endregion Collection Modification

		/// <summary>
		/// Indexer into collection (not performance-optimized).
		/// </summary>
		/// <param name="idx">Index.</param>
		/// <returns>The found object.</returns>
		public T this[long idx]
		{
			get
			{
				IEnumerator<T> e;
				lock (collectionSync)
				{
					e = this.GetEnumerator();
					for (int i = 0; i <= idx; i++)
					{
						e.MoveNext();
					}
				}
				return e.Current;
			}
		}

		/// <summary>
		/// Filtered collection by Key queries.
		/// </summary>
		/// <param name="inKey">The key of the queried item.</param>
		/// <returns>The found collection.</returns>
		public T FindItemByKey(long inKey)
		{
			try
			{
				T o = DBItemFactory<T>.CreateItemFromKey(inKey);
				return o;
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Filtered collection by Name queries.
		/// </summary>
		/// <param name="inName">The name of the queried item.</param>
		/// <returns>The found collection.</returns>
		public T FindItemByName(string inName)
		{
			SqlCeConnection conn = null;

			T ret = null;

			try
			{
				conn = DB.Get().GetConnection();

				SqlCeCommand myCommand = new SqlCeCommand(
					@"SELECT ID FROM " + mTableName + @" WHERE Name=@name", conn);
				myCommand.Parameters.Add("@name", inName);
				SqlCeDataReader r = myCommand.ExecuteReader();
				if (r.Read())
				{
					ret = DBItemFactory<T>.CreateItemFromKey((long)r[0]);
				}
			}
			catch (SqlCeException e)
			{
				throw new DBException(e);
			}
			return ret;
		}

		/// <summary>
		/// Filtered collection by similar name queries. Returns only one item.
		/// </summary>
		/// <param name="inName">The name of the queried item.</param>
		/// <returns>The found collection.</returns>
		public T FindItemBySimilarName(string inName)
		{
			SqlCeConnection conn = null;

			T ret = null;

			try
			{
				conn = DB.Get().GetConnection();

				SqlCeCommand myCommand = new SqlCeCommand(
					@"SELECT ID FROM " + mTableName + @" WHERE Name LIKE @name ORDER BY DateModified DESC", conn);
				myCommand.Parameters.Add("@name", inName);
				SqlCeDataReader r = myCommand.ExecuteReader();
				if (r.Read())
				{
					ret = DBItemFactory<T>.CreateItemFromKey((long)r[0]);
				}
			}
			catch (SqlCeException e)
			{
				throw new DBException(e);
			}
			return ret;
		}

		/// <summary>
		/// Adds a "suitable" new item and stores it in the database.
		/// </summary>
		public T Add()
		{
			T item = new T();
			lock (collectionSync)
			{
				item.CommitModifications();
			}
			RaiseItemAdded(this, item);
			return item;
		}

		/// <summary>
		/// Adds a given item and stores it in the database.
		/// </summary>
		public virtual void Add(T inNewItem)
		{
			lock (collectionSync)
			{
				inNewItem.CommitModifications();
			}
			RaiseItemAdded(this, inNewItem);
		}

		/// <summary>
		/// Deletes an item from the database (unloads it from memory).
		/// </summary>
		public void Delete(T inVictimItem)
		{
			lock (collectionSync)
			{
				SqlCeConnection conn = null;

				try
				{
					conn = DB.Get().GetConnection();

					SqlCeCommand myCommand = new SqlCeCommand(
						@"DELETE FROM " + mTableName + @" WHERE ID=@id", conn);
					myCommand.Parameters.Add("@id", inVictimItem.Key);
					myCommand.ExecuteNonQuery();
				}
				catch (SqlCeException e)
				{
					throw new DBException(e);
				}
			}
			RaiseItemDeleted(this, inVictimItem);
		}

		/// <summary>
		/// Sets the creation and modification date of an item (useful for corrections during import).
		/// </summary>
		public void SetDateCreatedAndModified(T inVictimItem, DateTime inCreation, DateTime inModification)
		{
			// check if master record exists
			SqlCeConnection conn = null;

			try
			{
				conn = DB.Get().GetConnection();
				SqlCeCommand myCommand = new SqlCeCommand(
					@"SELECT COUNT(*) FROM " + mTableName + @" WHERE ID=@id", conn);
				myCommand.Parameters.Add("@id", inVictimItem.Key);
				if ((int)myCommand.ExecuteScalar() == 0)
				{
					throw new DBException();
				}

				myCommand = new SqlCeCommand(
					@"UPDATE " + mTableName + @" SET DateCreated=@created, DateModified=@modified
                    WHERE ID=@id", conn);
				myCommand.Parameters.Add("@id", inVictimItem.Key);
				myCommand.Parameters.Add("@created", inCreation);
				myCommand.Parameters.Add("@modified", inModification);
				myCommand.ExecuteNonQuery();

				myCommand = new SqlCeCommand(
					@"SELECT DateCreated, DateModified FROM " + mTableName + @" WHERE ID=@id", conn);
				myCommand.Parameters.Add("@id", inVictimItem.Key);

				SqlCeDataReader r = myCommand.ExecuteReader();

				r.Read();
				inVictimItem.DateCreated = (DateTime)r[0];
				inVictimItem.DateModified = (DateTime)r[1];
			}
			catch (SqlCeException e)
			{
				throw new DBException(e);
			}
		}

		/// <summary>
		/// Commits modifications an item to the database.
		/// </summary>
		public virtual void CommitModifications(T inItem)
		{
			if (inItem != null)
			{
				inItem.CommitModifications();
				RaiseItemModified(this, inItem);
			}
		}

		#region IEnumerable Members

		/// <summary>
		/// Standard enumerator.
		/// </summary>
		/// <returns>An enumerator over all items of the table.</returns>
		public System.Collections.Generic.IEnumerator<T> GetEnumerator()
		{
			SqlCeConnection conn = null;
			List<T> ret = new List<T>();

			lock (collectionSync)
			{
				try
				{
					conn = DB.Get().GetConnection();

					SqlCeCommand myCommand = new SqlCeCommand(
						@"SELECT ID FROM " + mTableName, conn);
					SqlCeDataReader r = myCommand.ExecuteReader();
					while (r.Read())
					{
						ret.Add(DBItemFactory<T>.CreateItemFromKey((long)r[0]));
					}
				}
				catch (SqlCeException e)
				{
					throw new DBException(e);
				}
			}

			return ret.GetEnumerator();

		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion IEnumerable Members

	}
}

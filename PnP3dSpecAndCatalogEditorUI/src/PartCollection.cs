using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PnP3dContentMgd;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
	/// <summary>
	/// Part Collection Class
	/// </summary>
	public class PartCollection : ICollection<Part>, IEnumerable<Part>
	{
		/// <summary>
		/// Parent family whose repository, part type and family GUID were used to load the parts.
		/// </summary>
		private PartFamily m_owner = null;
		private ArrayList m_Parts = null;

		/// <summary>
		/// Construct a PartCollection instance, initializing the collection with all parts residing in the
		/// specified repository that belongs to the specified owner. All parts in this repository that are
		/// members of the same owner will comprise the entire collection.
		/// </summary>
		/// <param name="owner">A reference to the object that will own the PartCollection being initialized </param>
		internal PartCollection(PartFamily owner)
		{
			m_owner = owner;

			m_Parts = new ArrayList();
			// Loads every part of the owner's type and family GUID; the query results are disposed
			// once all parts are read.
			PartQueryResults results = owner.Repository.SelectPartsByFamilyGuid(owner.PartType, owner.PartFamilyGUID);
			using (results)
			{
				Part nextPart = null;

				// NextPart returns null when the results are exhausted, which ends the loop.
				while ((nextPart = results.NextPart()) != null)
				{
					m_Parts.Add(nextPart);
				}
			}
		}

		/// <summary>
		/// Provides access to the total number of Part instances that the PartCollection contains.
		/// </summary>
		public virtual int Count
		{
			get
			{
				return m_Parts.Count;
			}
		}

		/// <summary>
		/// Adds the specified Part instance to the PartCollection. Attempts to add duplicate Parts or a Null value will cause an exception to be thrown.
		/// </summary>
		public virtual void Add(Part item)
		{
			if (item == null)
			{
				throw new NullReferenceException();
			}
			// Duplicates are detected by PartGuid, not by reference, so a different Part object
			// with the same GUID is rejected.
			if (Contains(item))
			{
				throw new PartRepositoryException(ErrorStatus.DuplicateKey);
			}
			m_Parts.Add(item);
		}

		/// <summary>
		/// Same null and duplicate checks as Add, but the part goes to index 0, so it becomes the
		/// part that PartFamily reads type, preview and drawing from.
		/// </summary>
		public void InsertToHead(Part item)
		{
			if (item == null)
			{
				throw new NullReferenceException();
			}
			if (Contains(item))
			{
				throw new PartRepositoryException(ErrorStatus.DuplicateKey);
			}
			m_Parts.Insert(0, item);
		}


		/// <summary>
		/// Provides read-only or writable access to the PartCollection instance
		/// </summary>
		public virtual bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Tests for the existence of a specified Part instance in the PartCollection.
		/// </summary>
		public virtual bool Contains(Part item)
		{
			if (item == null)
			{
				throw new NullReferenceException();
			}
			foreach (Part p in m_Parts)
			{
				// This comparison is case-sensitive, while the string indexer below ignores case,
				// so the two lookups can disagree for GUIDs that differ only in case.
				if (p.PartGuid == item.PartGuid)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Case-sensitive GUID lookup; a null GUID matches nothing unless a part has a null
		/// PartGuid.
		/// </summary>
		public bool Contains(string partGuid)
		{
			foreach (Part p in m_Parts)
			{
				if (p.PartGuid == partGuid)
					return true;
			}
			return false;
		}

		/// <summary>
		/// True only if every GUID is present; an empty list returns true.
		/// </summary>
		public bool Contains(List<string> partGuidlist)
		{
			foreach (string guid in partGuidlist)
			{
				if (!Contains(guid))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Missing GUIDs produce null entries rather than being skipped, so the result has one
		/// entry per input GUID, in input order.
		/// </summary>
		internal List<Part> GetPartList(List<string> partGuidlist)
		{
			List<Part> retlist = new List<Part>();
			foreach (string guid in partGuidlist)
			{
				retlist.Add(this[guid]);
			}
			return retlist;
		}

		/// <summary>
		/// Removes all Part instances that currently belong to the PartCollection instance.
		/// </summary>
		public virtual void Clear()
		{
			m_Parts.Clear();
		}

		/// <summary>
		/// Attempts to remove the specified Part instance from the PartCollection.
		/// </summary>
		/// <returns>true if the Part was removed from the collection, or false if the Part did not exist to be removed.</returns>
		public virtual bool Remove(Part item)
		{
			// Contains matches by GUID, but ArrayList.Remove uses Equals, so a different instance
			// with the same GUID can report true here while nothing is removed.
			if (Contains(item))
			{
				m_Parts.Remove(item);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Attempts to remove the Part from the collection with the specified partGuid.
		/// </summary>
		/// <returns>true if the Part was removed from the collection, or false if the Part did not exist to be removed.</returns>
		public virtual bool Remove(string partGuid)
		{
			// Looks up case-insensitively, then removes the stored instance itself, so the removal
			// is by the actual element.
			Part part = this[partGuid];
			if (part == null)
			{
				return false;
			}
			return Remove(part);
		}

		/// <summary>
		/// Exposes the enumerator, which supports a simple iteration over the collection of owned Part instances.
		/// </summary>
		public virtual IEnumerator<Part> GetEnumerator()
		{
			return new PartEnumerator(this);
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Returns the Part at the given index within the collection.
		/// </summary>
		public virtual Part this[int index]
		{
			get
			{
				if (index < 0 || index >= m_Parts.Count)
				{
					throw new IndexOutOfRangeException();
				}
				return (Part)m_Parts[index];
			}
		}

		/// <summary>
		/// Returns a Part whose PartGuid matches the partGuid parameter. If no matching Part exists, a Null value is returned.
		/// </summary>
		public virtual Part this[string partGuid]
		{
			get
			{
				foreach (Part p in m_Parts)
				{
					// Case-insensitive match; for example, "ABC" and "abc" find the same part.
					if (String.Compare(p.PartGuid, partGuid, true) == 0)
						return p;
				}
				return null;
			}
		}

		public virtual void CopyTo(Part[] arr, int startAt)
		{
			if (arr == null)
			{
				throw new ArgumentNullException();
			}
			if (startAt < 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			// Requires room for every element; for example, 3 parts starting at index 2 need an
			// array length of at least 5. An empty collection still throws when startAt equals the
			// array length.
			if (arr.Rank != 1 || startAt >= arr.Length || Count + startAt > arr.Length)
			{
				throw new ArgumentException();
			}
			for (int i = 0; i < Count; i++)
			{
				arr[startAt + i] = this[i];
			}
		}

		public PartFamily Owner
		{
			get { return m_owner; }
		}
	}
}

/*
 * Represents one part family of a catalog. The constructor loads every part with the family GUID
 * and part type from the catalog's parts repository into a PartCollection, and keeps a
 * repository-built sibling of the first part. Later reads derive facts from that first part: the
 * family type from its geometry domain and, for block-based families, the preview image and
 * drawing paths, which are resolved through the content manager's generic adapter and cached in
 * fields. The two bulk update methods write one property to every loaded part inside a single
 * database edit session.
 */
using System.IO;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PnP3dContentMgd;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
	public class PartFamily
	{
		private string m_partFamilyID = null;
		private FamilyType m_FamilyType = FamilyType.eNone;
		private string m_partType = null;
		private bool m_newCreated = false;
		private string m_FamilyPreviewImagePath = null;
		private string m_FamilyDWGPath = null;

		private CatalogFileObject m_catalogFile = null;
		private PartsRepository.PartsRepository m_repository = null;
		private PartCollection m_partcoll = null;
		private Part m_siblingPart = null;

		internal PartFamily(CatalogFileObject catalogFile, string partType, string PartFamilyGUID)
		{
			m_catalogFile = catalogFile;
			m_repository = m_catalogFile.PartsRepository;
			m_partFamilyID = PartFamilyGUID;
			m_partType = partType;
			// Must come after the fields above are set, because the PartCollection constructor
			// queries owner.Repository with owner.PartType and owner.PartFamilyGUID.
			m_partcoll = new PartCollection(this);

			// An empty family leaves SiblingPart null; otherwise the repository builds the sibling
			// from the first loaded part.
			if (m_partcoll.Count > 0)
				m_siblingPart = m_repository.NewPart(m_partcoll[0], string.Empty, true);
			m_FamilyType = FamilyType.eNone;
		}

		public CatalogFileObject CatalogFile
		{
			get { return m_catalogFile; }
		}

		public PartsRepository.PartsRepository Repository
		{
			get { return m_repository; }
		}

		/// <summary>
		/// Return the part family type by its part's geometry domain.
		/// </summary>
		public FamilyType PartFamilyType
		{
			get
			{
				// Computed lazily from the first part: domain "BLK" gives eBlockBased and "P3D"
				// gives eP3dParametric. Any other domain, or an empty family, leaves eNone, so the
				// check runs again on the next read.
				if (FamilyType.eNone == m_FamilyType && m_partcoll.Count > 0)
				{
					string contentDomain = m_partcoll[0].Geometry.Domain;
					if (contentDomain == "BLK")
						m_FamilyType = FamilyType.eBlockBased;
					else if (contentDomain == "P3D")
						m_FamilyType = FamilyType.eP3dParametric;
				}
				return m_FamilyType;
			}
		}

		public bool IsPipe
		{
			get
			{
				// The comparison is case-insensitive, so "pipe" or "PIPE" also count as a pipe
				// family.
				if (string.Compare(m_partType, "Pipe", true) == 0)
				{
					return true;
				}
				return false;
			}
		}

		public string BlockFamilyPreviewImagePath
		{
			get
			{
				// The lookup runs only for block-based families that were loaded rather than newly
				// created, that have parts, and that have no cached path yet.
				if (FamilyType.eBlockBased == PartFamilyType && !IsNewCreated && null == m_FamilyPreviewImagePath && m_partcoll.Count > 0)
				{
					Part part = m_partcoll[0];
					string geometryDomain = part.Geometry.Domain;
					if (!string.IsNullOrEmpty(geometryDomain) && "BLK" == geometryDomain)
					{
						PnP3dContentManager contentManager = PnP3dContentManager.getContentManager();
						if (null != contentManager)
						{
							PnP3dContentAdapter contentAdapter = contentManager.findAdapterByContentDomain(geometryDomain);
							if (null != contentAdapter)
							{
								PnP3dGenericAdapter genericAdapter = contentAdapter as PnP3dGenericAdapter;
								if (null != genericAdapter)
								{
									m_FamilyPreviewImagePath = genericAdapter.getPreviewImagePath(part);
								}
							}
						}
					}
				}
				// no preview
				if (string.IsNullOrEmpty(m_FamilyPreviewImagePath) || false == System.IO.File.Exists(m_FamilyPreviewImagePath))
					m_FamilyPreviewImagePath = null;

				// An empty path, or one whose file is missing, is reset to null; this also clears
				// the cache, so the next read repeats the adapter lookup.
				return m_FamilyPreviewImagePath;
			}
		}

		public string BlockFamilyDWGPath
		{
			get
			{
				// Uses the same lazy lookup and caching as BlockFamilyPreviewImagePath, but asks
				// the generic adapter for the content drawing path.
				if (FamilyType.eBlockBased == PartFamilyType
					&& !IsNewCreated
					&& null == m_FamilyDWGPath
					&& m_partcoll.Count > 0)
				{
					Part part = m_partcoll[0];
					string geometryDomain = part.Geometry.Domain;
					if (!string.IsNullOrEmpty(geometryDomain) && "BLK" == geometryDomain)
					{
						PnP3dContentManager contentManager = PnP3dContentManager.getContentManager();
						if (null != contentManager)
						{
							PnP3dContentAdapter contentAdapter = contentManager.findAdapterByContentDomain(geometryDomain);
							if (null != contentAdapter)
							{
								PnP3dGenericAdapter genericAdapter = contentAdapter as PnP3dGenericAdapter;
								if (null != genericAdapter)
								{
									m_FamilyDWGPath = genericAdapter.getContentDWGPath(part);
								}
							}
						}
					}
				}
				// no drawing
				if (string.IsNullOrEmpty(m_FamilyDWGPath) || false == System.IO.File.Exists(m_FamilyDWGPath))
					m_FamilyDWGPath = null;

				return m_FamilyDWGPath;
			}
		}

		public bool IsNewCreated
		{
			get { return m_newCreated; }
			set { m_newCreated = value; }
		}

		public string PartType
		{
			get { return m_partType; }
		}

		public string PartFamilyGUID
		{
			get { return m_partFamilyID; }
		}

		public int Count
		{
			get { return m_partcoll.Count; }
		}

		/// <summary>
		/// The collection's string indexer matches GUIDs case-insensitively and returns null when
		/// nothing matches, so an unknown GUID yields null. Only an exception from the lookup
		/// becomes a NotFound PartRepositoryException.
		/// </summary>
		public Part this[string partGuid]
		{
			get
			{
				try
				{
					return m_partcoll[partGuid];
				}
				catch
				{
					throw new PartRepositoryException(ErrorStatus.NotFound);
				}
			}
		}

		public PartCollection Parts
		{
			get { return m_partcoll; }
		}

		/// <summary>
		/// Return the sibling part of this part family.
		/// </summary>
		public Part SiblingPart
		{
			get
			{
				return m_siblingPart;
			}
		}

		/// <summary>
		/// All writes happen inside one BeginEdits/EndEdits pair. The first exception from any part
		/// stops the loop, calls CancelEdits and is reported as false instead of being rethrown.
		/// </summary>
		public bool UpdatePartRegularPropertyForWholeFamily(string propertyName, object propertyValue)
		{
			m_repository.Database.BeginEdits();
			bool retValue = true;
			try
			{
				foreach (Part part in m_partcoll)
				{
					part[propertyName] = propertyValue;
				}
				m_repository.Database.EndEdits();
			}
			catch (System.Exception)
			{
				retValue = false;
				m_repository.Database.CancelEdits();
			}
			return retValue;
		}

		/// <summary>
		/// portIndex must be valid for every part in the family; a part with fewer ports throws,
		/// which cancels the edit and returns false.
		/// </summary>
		public bool UpdatePortPropertyForWholeFamily(int portIndex, string propertyName, object propertyValue)
		{
			m_repository.Database.BeginEdits();
			bool retValue = true;
			try
			{
				foreach (Part part in m_partcoll)
				{
					part.Ports[portIndex][propertyName] = propertyValue;
				}
				m_repository.Database.EndEdits();
			}
			catch (System.Exception)
			{
				retValue = false;
				m_repository.Database.CancelEdits();
			}
			return retValue;
		}
	}
}

/*
 * Keeps one block-info object in a string-keyed dictionary under the HelperUtils.BlockInfo key.
 * SetBlockInfo stores or replaces it, and GetBlockInfo reads it back, giving null until a value
 * has been set.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PnP3dContentMgd;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
	public class BlockCollection
	{
		public void SetBlockInfo(Object value)
		{
			// A second call overwrites the stored value; without this key test Dictionary.Add
			// would throw on the duplicate key.
			if (m_Blocks.ContainsKey(HelperUtils.BlockInfo))
			{
				m_Blocks[HelperUtils.BlockInfo] = value;
			}
			else
			{
				m_Blocks.Add(HelperUtils.BlockInfo, value);
			}
		}

		public Object GetBlockInfo()
		{
			if (m_Blocks.ContainsKey(HelperUtils.BlockInfo))
			{
				return m_Blocks[HelperUtils.BlockInfo];
			}
			return null;
		}

		private Dictionary<string, Object> m_Blocks = new Dictionary<string, Object>();
	}
}

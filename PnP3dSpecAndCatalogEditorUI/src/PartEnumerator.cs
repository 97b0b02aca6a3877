/*
 * Walks a PartCollection by index, reading Count on every step, so MoveNext must be called before
 * the first Current.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Autodesk.ZenlaTro.PartsRepository;

using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
  //an enumerator over the parts held in a PartCollection
  class PartEnumerator : IEnumerator<Part>
  {
    private PartCollection m_coll;

    /// <summary>
    /// A value of -1 means before the first part, and Count or more means past the end.
    /// </summary>
    private int m_pos;

    internal PartEnumerator(PartCollection coll)
    {
      m_coll = coll;
      m_pos = -1;
    }

    /// <summary>
    /// IDisposable interface
    /// </summary>
    public virtual void Dispose()
    {

    }

    //IEnumerator<Part>
    public virtual Part Current
    {
      get
      {
        // Throws before the first MoveNext, or once MoveNext has returned false.
        if (m_pos < 0 || m_pos >= m_coll.Count)
        {
          throw new System.InvalidOperationException();
        }

        return m_coll[m_pos];
      }
    }

    public virtual bool MoveNext()
    {
      // Advances even past the end, so later calls also return false.
      m_pos++;

      if (m_pos >= m_coll.Count)
      {
        return false;
      }

      return true;
    }

    public virtual void Reset()
    {
      // Restores the start state so the same collection can be walked again.
      m_pos = -1;
    }


    //IEnumerator
    object IEnumerator.Current
    {
      get
      {
        return this.Current;
      }
    }    

  }
}

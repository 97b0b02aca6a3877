/*
 * Shows a catalog list in a dialog and previews the actual geometry image of the first part
 * selected in it. The constructor builds a CatalogListView over the shared SnCManager and
 * registers a handler with the manager. Each module selection change then maps the selected rows
 * to parts through the repository and loads that part's image. SetDataContext fills the list and
 * previews its first row. Closing the window saves the list's user settings and removes the
 * handler again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using System.Drawing;
using Autodesk.ZenlaTro.PartsRepository;
using System.Collections;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;

using System.Collections.Generic;
using System.Windows.Input;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Interaction logic for ExpandGroup.xaml
    /// </summary>
    public partial class ExpandGroup : Window
    {
        private CatalogListView m_CLV = null;
        private SnCManager m_sncManager = null;
        private PartsRepository.PartsRepository m_repository = null;

        public ExpandGroup(ref SnCManager sncManager, PartsRepository.PartsRepository repository)
        {
            InitializeComponent();
            m_sncManager = sncManager;
            m_repository = repository;

            ExtraInitializeComponent(ref sncManager);
        }
        private void Form_Loaded(object Sender, EventArgs args)
        {
            Helper.DisableMaxmizeAndMinimizBox(this);
        }
        private void ExtraInitializeComponent(ref SnCManager sncManager)
        {
            this.Icon = Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.loadIcon(Autodesk.ZenlaTro.PnPAcExeBrandRes.Resourses.SEAppIco);
            m_CLV = new CatalogListView(ref sncManager, CatalogListView.ParentType.eCatalogEditor_ExpandGroupDialogType);
       
            sncManager.AddHandler(SizeRange_SelectionChanged);

            this.UserControlGrid.Children.Add(m_CLV);

        }


        /// <summary>
        /// The manager raises several event types; only moduleSelectionChanged refreshes the
        /// preview, by asking the list for its current selection.
        /// </summary>
        private void SizeRange_SelectionChanged(object sender, SpecAndCatalog_EventArgs e)
        {
            object temp = e.Data;
            if (e.EventType == SnCEventType.moduleSelectionChanged)
            {
                ArrayList selectedList = m_CLV.GetSelectedList();
                SetPreviewDisplayImage(selectedList);
            }
        }

       /// <summary>
       /// An empty selection, or one that maps to no parts, leaves the current image unchanged;
       /// with several parts only the first one is shown.
       /// </summary>
       private void SetPreviewDisplayImage(ArrayList selectedList)
       {

           if (selectedList.Count > 0)
           {
               List<Part> partsList = Helper.GetSelectedParts(selectedList, m_repository);
               Part part = null;

               if (partsList.Count > 0)
               {
                   part = partsList[0];
                   SetPreviewDisplayImage(part);
               }
           }
       }

        /// <summary>
        /// The image changes only when the helper reports success and supplies an actual geometry
        /// bitmap; the parametric image it may also return is not used.
        /// </summary>
        private void SetPreviewDisplayImage(PartsRepository.Part part)
        {
            Bitmap parametricGeometry = null;
            Bitmap actualGeometry = null;

            if (Helper.GetPartGeomertyImage(part, ref parametricGeometry, ref actualGeometry) && actualGeometry != null)
                this.SizeRangeImage.Source = Autodesk.ZenlaTro.PnP3dCustomControlLibrary.HelperUtils.loadBitmap(actualGeometry);
        }

   
        #region Event handling
        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            InvokeHelp();
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1) InvokeHelp();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            m_CLV.SaveUserSettings();
            // Pairs with the AddHandler call in ExtraInitializeComponent so the manager no longer
            // holds this window's handler once the window closes.
            m_sncManager.RemoveHandler(SizeRange_SelectionChanged);
        }

  
        #endregion

        private void InvokeHelp() 
        {
            HelpHookup.InvokeHelp("ExpandGroupDialog");
        }

        public void SetDataContext(CatalogListViewData CLVD)
        {

            // The first row is wrapped in a one-item list so the same row-to-part path used for
            // selection changes also gives the initial preview.
            m_CLV.SetDataContext(CLVD,true);
            if (CLVD.CatalogPartRows.Count > 0)
            {
                ArrayList tempArray = new ArrayList();
                tempArray.Add(CLVD.CatalogPartRows[0]);
                SetPreviewDisplayImage(tempArray);
            }
        }
    }
}

/*
 * Builds the visual content of one combo box entry for a part category: a docked row with an icon
 * on the left and a label after it. The constructor passes the raw name to ExternalIntitialize,
 * which picks the icon and label text by matching that name, then stores the raw name in Tag. The
 * "all" entry is recognised by comparing against the localized IDS_ALL, and every other name goes
 * through a fixed switch of lowercase names.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Data.Common;

using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.Windows.Themes;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Combo box entry that shows a category icon and a localized label.
    /// </summary>
    public class PartCategoryComboBoxItem : ComboBoxItem
    {
        #region Properties

        /// <summary>
        /// Plain auto property: assigning it after construction does not rebuild the icon, label or
        /// Tag, which come only from the constructor argument.
        /// </summary>
        public string CategoryName { get; set; }

        #endregion

        #region Constructors
        /// <summary>
        /// A null categoryName does not match IDS_ALL, so it reaches the ToLower call in the switch
        /// and throws a NullReferenceException before CategoryName is set.
        /// </summary>
        public PartCategoryComboBoxItem(string categoryName)
        {
            // Content is built before CategoryName is assigned, so ExternalIntitialize must use
            // its parameter, not the property.
            ExternalIntitialize(categoryName);
            CategoryName = categoryName;
        }

        /// <summary>
        /// The parameter shadows the property of the same name, so every CategoryName in this
        /// method is the argument.
        /// </summary>
        private void ExternalIntitialize(string CategoryName)
        {
            // Holds the label text; each branch below assigns it before the TextBlock reads it.
            string Ext = "";
            
            DockPanel dp = new DockPanel();
            dp.HorizontalAlignment = HorizontalAlignment.Stretch;
            dp.VerticalAlignment = VerticalAlignment.Center;
            // With LastChildFill on, the last child added, the TextBlock, takes the remaining
            // width even though it is also docked left.
            dp.LastChildFill = true;
            
            Image image = new System.Windows.Controls.Image();

            // The "all" entry is matched case-insensitively against the localized IDS_ALL. It gets
            // a zero-size image, so the label has no icon in front of it.
            if (string.Compare(Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_ALL, CategoryName, true) == 0)
            {
                image.Width = 0;
                image.Height = 0;
                Ext = Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_ALL;
            }
            else
            {
                // Each indexer call below is given the same resource path for both arguments.
                ThemedImageSource img = new ThemedImageSource();
                // Lowercases with the current culture. "pipe" and "pipes" both map to the pipe
                // icon and label.
                switch (CategoryName.ToLower())
                {
                    case "miscellaneous":
                        image.Source = (ImageSource)(img["PnP3dCustomControlLibrary;Component/Resources/Miscellaneous_light.tif", "PnP3dCustomControlLibrary;Component/Resources/Miscellaneous_light.tif"]);
                        Ext = ComponentEditorHelperRes.CEH_COMP_MISCELLANEOUS;
                        break;
                    case "fittings":
                        image.Source = (ImageSource)(img["PnP3dCustomControlLibrary;Component/Resources/Fittings_light.tif", "PnP3dCustomControlLibrary;Component/Resources/Fittings_light.tif"]);
                        Ext = ComponentEditorHelperRes.CEH_COMP_FITTINGS;
                        break;
                    // Only the singular "olet" matches here; "olets" falls through to the default
                    // fittings entry.
                    case "olet":
                        image.Source = (ImageSource)(img["PnP3dCustomControlLibrary;Component/Resources/Olets_light.tif", "PnP3dCustomControlLibrary;Component/Resources/Olets_light.tif"]);
                        Ext = ComponentEditorHelperRes.CEH_COMP_OLET;
                        break;
                    case "fasteners":
                        image.Source = (ImageSource)(img["PnP3dCustomControlLibrary;Component/Resources/Fasteners_light.tif", "PnP3dCustomControlLibrary;Component/Resources/Fasteners_light.tif"]);
                        Ext = ComponentEditorHelperRes.CEH_COMP_FASTENERS;
                        break;
                    case "flanges":
                        image.Source = (ImageSource)(img["PnP3dCustomControlLibrary;Component/Resources/Flanges_light.tif", "PnP3dCustomControlLibrary;Component/Resources/Flanges_light.tif"]);
                        Ext = ComponentEditorHelperRes.CEH_COMP_FLANGES;
                        break;
                    case "pipe":
                    case "pipes":
                        image.Source = (ImageSource)(img["PnP3dCustomControlLibrary;Component/Resources/Pipe_light.tif", "PnP3dCustomControlLibrary;Component/Resources/Pipe_light.tif"]);
                        Ext = ComponentEditorHelperRes.CEH_COMP_PIPE;
                        break;
                    // For example, "Valves" lowercases to "valves" and gets the valves icon with
                    // the CEH_COMP_VAVLES label, while the singular "valve" has no case and shows
                    // as fittings.
                    case "valves":
                        image.Source = (ImageSource)(img["PnP3dCustomControlLibrary;Component/Resources/Valves_light.tif", "PnP3dCustomControlLibrary;Component/Resources/Valves_light.tif"]);
                        Ext = ComponentEditorHelperRes.CEH_COMP_VAVLES;
                        break;
                    // Plural only, like valves and instruments: "actuator" would fall to the
                    // default branch.
                    case "actuators":
                        image.Source = (ImageSource)(img["PnP3dCustomControlLibrary;Component/Resources/Actuators_light.tif", "PnP3dCustomControlLibrary;Component/Resources/Actuators_light.tif"]);
                        Ext = ComponentEditorHelperRes.CEH_COMP_ACTUACTORS;
                        break;
                    case "instruments":
                        image.Source = (ImageSource)(img["PnP3dCustomControlLibrary;Component/Resources/Instruments_light.tif", "PnP3dCustomControlLibrary;Component/Resources/Instruments_light.tif"]);
                        Ext = ComponentEditorHelperRes.CEH_COMP_INSTRUMENTS;
                        break;
                    // Any unknown category shows the fittings icon and label, so it looks
                    // identical to the fittings entry.
                    default:
                        image.Source = (ImageSource)(img["PnP3dCustomControlLibrary;Component/Resources/Fittings_light.tif", "PnP3dCustomControlLibrary;Component/Resources/Fittings_light.tif"]);
                        Ext = ComponentEditorHelperRes.CEH_COMP_FITTINGS;
                        break;
                }
            }
            // Children are laid out in the order added, so the image is added before the label to
            // appear to its left.
            DockPanel.SetDock(image, Dock.Left);
            dp.Children.Add(image);

            TextBlock tb = new TextBlock();
            tb.Text = Ext;
            // Matches the zero-size image: the "all" label gets no gap because there is no icon
            // before it.
            if (string.Compare(Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_ALL, CategoryName, true) != 0)
            {               
                tb.Margin = new Thickness(5,0,0,0);
            }
            DockPanel.SetDock(tb, Dock.Left);
            dp.Children.Add(tb);
             
            // The panel replaces any content, so the item shows only this icon and label row.
            this.Content = dp;
            // Tag keeps the raw, unlocalized name passed in, not the displayed label.
            Tag = CategoryName;
            // A vertical margin of 2 on each side spaces entries apart in the drop-down list.
            Margin = new Thickness(0, 2, 0, 2);
        }

        #endregion
    }
}

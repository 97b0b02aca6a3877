/*
 * Page-setup dialog whose margin and check-box properties read and write the controls directly.
 * Each margin box's TextChanged handler validates the text and, when it is valid, moves the
 * matching side of a preview rectangle by ten units per entered unit. Invalid text is selected so
 * the next keystroke replaces it. Apply and Cancel set DialogResult, which tells the caller
 * whether to read the properties back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
//PPDS DLLs
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnPAcExeBrandRes;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Interaction logic for PageSetup.xaml
    /// </summary>
    public partial class PageSetup : Window
    {
        
        #region Properties

        /// <summary>
        /// Reading never fails: text that does not parse, or is negative, gives 0 (see
        /// ConvertToDouble). Writing uses the current culture's number format.
        /// </summary>
        public double LeftMargin
        {
            get { return ConvertToDouble(LeftMarginText.Text); }
            set { LeftMarginText.Text = value.ToString(); }
        }

        private enum MarginSide
        {
            eLeft,
            eRight,
            eTop,
            eBottom
        };
        public double TopMargin
        {
            get { return ConvertToDouble(TopMarginText.Text); }
            set { TopMarginText.Text = value.ToString(); }
        }

        public double RightMargin
        {
            get { return ConvertToDouble(RightMarginText.Text); }
            set { RightMarginText.Text = value.ToString(); }
        }

        public double BottomMargin
        {
            get { return ConvertToDouble(BottomMarginText.Text); }
            set { BottomMarginText.Text = value.ToString(); }
        }

        public bool ShowColumnHeaders
        {
            get { return (bool)ShowColumnHeadersCheck.IsChecked; }
            set { ShowColumnHeadersCheck.IsChecked = value; }
        }

        public bool ShowFileDetails
        {
            get { return (bool)ShowFileDetailsCheck.IsChecked; }
            set { ShowFileDetailsCheck.IsChecked = value; }
        }
        #endregion

        #region Constructors
        public PageSetup()
        {
            InitializeComponent();
            this.Icon = HelperUtils.loadIcon(Resourses.SEAppIco);
        }
        #endregion

        #region Event Handlers

        private void TopMarginText_TextChanged(object sender, RoutedEventArgs e)
        {
            // On rejected text the whole box is selected; the box keeps its text and the preview
            // keeps its last margin.
            if (!HandleMarginTextChanged(TopMarginText.Text, MarginSide.eTop))
                (sender as TextBox).SelectAll();
        }

        private void BottomMarginText_TextChanged(object sender, RoutedEventArgs e)
        {
            if (!HandleMarginTextChanged(BottomMarginText.Text, MarginSide.eBottom))
                (sender as TextBox).SelectAll();
        }

        //Left/Right fields redraw

        private void LeftMarginText_TextChanged(object sender, RoutedEventArgs e)
        {
            if (!HandleMarginTextChanged(LeftMarginText.Text, MarginSide.eLeft))
                (sender as TextBox).SelectAll();
        }

        private void RightMarginText_TextChanged(object sender, RoutedEventArgs e)
        {
            if (!HandleMarginTextChanged(RightMarginText.Text, MarginSide.eRight))
                (sender as TextBox).SelectAll();
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            // True tells the caller that the margin and check-box properties hold the user's
            // choices.
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Accepts margins from 0 to 3 inclusive. A lone "." counts as 0, so the user can start
        /// typing ".5". Text that double.Parse rejects, such as an empty box or letters, returns
        /// false. For example, "1.5" on eLeft sets the preview's left margin to 15, while "3.2"
        /// returns false without touching the preview.
        /// </summary>
        private bool HandleMarginTextChanged(string Text, MarginSide MS)
        {
            double d = -1;
            if (Text == ".") { d = 0; }
            else
            {
                try { d = double.Parse(Text); }
                catch (Exception) { return false; }
            }
            if (d < 0 || d > 3)
                return false;
            // The null check lets validation run and return its result even when the preview
            // rectangle does not exist yet.
            if (PrintRectangle != null)
            {
                // Thickness is a struct, so a copy is changed and assigned back. Setting
                // PrintRectangle.Margin.Left directly would not compile.
                Thickness T = PrintRectangle.Margin;
                switch (MS)
                {
                    case MarginSide.eLeft: T.Left = d * 10; break;
                    case MarginSide.eTop: T.Top = d * 10; break;
                    case MarginSide.eRight: T.Right = d * 10; break;
                    case MarginSide.eBottom: T.Bottom = d * 10; break;
                }

                PrintRectangle.Margin = T;
            }
            return true;
        }
        #endregion

        #region Conversions
        /// <summary>
        /// Lenient parse for the property getters. "", "abc" and "-2" all give 0, and "2.5" gives
        /// 2.5. Unlike HandleMarginTextChanged, it sets no upper bound.
        /// </summary>
        private double ConvertToDouble(string Text)
        {
            double d = -1;
            try { d = double.Parse(Text); }
            catch (Exception) { d = 0; }
            finally
            {
                if (d < 0) d = 0;
            }
            return d;
        }
        #endregion
    }
}

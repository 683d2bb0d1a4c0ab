/*
 * Window that hosts the note editor's browser and exposes the note object that the note view model
 * left in App.JsObjects, along with fresh main and language-resource objects. Because the note
 * entry is read here, the view model must be constructed first. Right-clicking opens the developer
 * tools when App.ShowDevTools is on.
 */
using CefSharp;
using CefSharp.Wpf;
using FenvaRen.DA.Screens.BookView.JSObjects;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FenvaRen.DA.Screens.BookView
{
    /// <summary>
    /// Interaction logic for NoteView.xaml
    /// </summary>
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    public partial class NoteView : Window
    {
        public NoteView()
        {
            InitializeComponent();
            browser.RegisterJsObject("note", App.JsObjects["note"], true);
            browser.RegisterJsObject("main", new MainObject(), true);
            browser.RegisterJsObject("languageResources", new LanguageResourcesObject(), true);
        }

        private void Browser_OnMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (App.ShowDevTools)
            {
                browser.ShowDevTools();
            }
        }
    }
}

using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CDA.Domain.Models;
using MobileHR.Controls;
using MobileHR.Utils;
using MobileHR.Services;
using MobileHR.Data;
using MobileHR.Data.Providers;
using static MobileHR.Data.Providers.Settings;

namespace MobileHR
{
    public partial class DocumentGroupScreen : PatientBaseScreen
    {
        /// <summary>
        /// Wired to each row's TapGestureRecognizer, since the ListView has SelectionMode None. The
        /// sender is the tapped ListItem itself.
        /// </summary>
        private void Handle_ItemSelected(object sender, EventArgs e)
        {
            var listItem = (ListItem)sender;
            // Rows whose SourceItem is not a DocumentToc are ignored.
            if (listItem.SourceItem is DocumentToc document)
                OpenScreenDoc(document);
        }

        /// <summary>
        /// async void: only FileNotFoundException is caught here; any other exception from OpenPDF
        /// escapes this handler.
        /// </summary>
        async void OpenScreenDoc(DocumentToc document)
        {
            LoadingContainer.IsVisible = true;
            try
            {
                LoadingContainer.IsVisible = false;
                await AppData.DataAccess.OpenPDF(document.Title, document.Path);
                LoadingContainer.IsVisible = false;
            }
            catch (FileNotFoundException exf)
            {
                // A missing file shows its message in the loading container instead of opening.
                LoadingContainer.Content.BrocodeMessage(exf.Message);
                LoadingContainer.IsVisible = false;
            }
        }
    }
}

/*
 * Shows the entries of a zip archive whose source is either a message attachment or a document.
 * Each constructor stores only its own source and builds the title from it. CreateElementList then
 * hands whichever source is set to the ZipList.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Microsoft.AppCenter.Analytics;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Controls;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Lists;

namespace ZENREREX.Mobile.Containers
{
    public class ZipContainer : ElementListContainer<ZipList>
    {
        #region Private Fields

        MessageAttachment attachment;
        DocumentBase document;

        #endregion

        #region Constructors

        public ZipContainer(MessageAttachment attachment)
        {
            Analytics.TrackEvent(nameof(ZipContainer), new Dictionary<string, string>
            {
                ["attachment"] = attachment != null ? attachment.Guid.ToString() : "null"
            });

            this.attachment = attachment;
            // The title is the attachment's file name, passed through Text.Trim.
            this.Title = Text.Trim(attachment.FileName);
        }

        public ZipContainer(DocumentBase document)
        {
            Analytics.TrackEvent(nameof(ZipContainer), new Dictionary<string, string>
            {
                ["document"] = document != null ? document.Guid.ToString() : "null"
            });

            this.document = document;
            // The title joins description and file type with a dot. Example: "Report" and "zip"
            // give "Report.zip".
            this.Title = Text.Trim(document.Description) + "." + Text.Trim(document.FileType);
        }

        #endregion

        #region Public Properties

        public MessageAttachment Attachment => attachment;

        public DocumentBase Document => document;

        #endregion

        #region Protected Methods

        protected override ZipList CreateElementList()
        {
            // Only the attachment constructor sets attachment, so a null here means the screen was
            // built from a document.
            if (attachment != null)
            {
                return new ZipList(attachment);
            }
            else
            {
                return new ZipList(document);
            }
        }

        #endregion
    }
}

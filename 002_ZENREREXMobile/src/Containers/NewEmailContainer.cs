using System.Collections.Generic;
using ZENREREX.Mobile.Lists;
using System.IO;
using static ZENREREX.Mobile.Containers.EditEmailContainer;
#if __ANDROID_29__
using AndroidX.AppCompat.App;

#else
using Android.Support.V7.App;
#endif

namespace ZENREREX.Mobile.Containers
{
    public class NewEmailContainer : EditEmailContainer
    {
        public NewEmailContainer()
            : this(null, null, null, null)
        { }

        public NewEmailContainer(List<Recipient> recipients)
            : this(recipients, null, null, null)
        { }

        public NewEmailContainer(List<Recipient> recipients, string subject)
            : this(recipients, subject, null, null)
        { }

        public NewEmailContainer(string subject)
            : this(null, subject, null, null)
        { }

        public NewEmailContainer(string subject, string text)
            : this(null, subject, text, null)
        { }

        public NewEmailContainer(List<Recipient> recipients, string subject, string text)
            : this(recipients, subject, text, null)
        { }

        public NewEmailContainer(List<Recipient> recipients, string subject, string text, List<MessageAttachment> attachments)
            : this(recipients, null, subject, text, attachments)
        { }

        public NewEmailContainer(List<Recipient> recipients, List<Recipient> ccRecipients, string subject, string text, List<MessageAttachment> attachments)
            : base(null, Kinds.New)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("NewEmailContainer");

            this.recipients = recipients;
            this.ccRecipients = ccRecipients;
            this.subject = subject;
            this.text = text;
            this.attachments = attachments;
        }

        private List<Recipient> recipients;
        private List<Recipient> ccRecipients;
        private string subject;
        private string text;
        private List<MessageAttachment> attachments;

        protected override EditEmailGroupedList CreateElementList()
        {
            return new NewEmailGroupedList(recipients, ccRecipients, subject, text, attachments);
        }

        public override void Closed()
        {
            base.Closed();

            if (attachments != null)
            {
                foreach (MessageAttachment attachment in attachments)
                {
                    if (attachment.TempFileName != null && File.Exists(attachment.TempFileName))
                    {
                        try { File.Delete(attachment.TempFileName); }
                        catch { }
                    }
                }
                attachments = null;
            }
        }
    }
}

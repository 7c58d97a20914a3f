/*
 * Holds the data shared by document records and exposes it to saving, reminders, appointments,
 * tasks and projects through explicit interface members, so those members are reachable only
 * through the interface. The ISavable members build a file name from Description and FileType, and
 * a download address from the current server and session. Show, ShowProperties and Edit open
 * nothing themselves: they raise static events, so one registered handler serves every document,
 * and nothing happens when no handler is registered. SendByEmail, Move and Delete wrap this
 * document in a one-item Documents collection and reuse its batch logic.
 */
using System;
using System.Runtime.Serialization;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using System.Threading.Tasks;

namespace ZENREREX.Mobile
{
	public class DocumentBase : ObjectWithImageBase, ISavable, IReminderLinkedObject, IAppointmentLinkedObject, ITaskLinkedObject, IProjectLinkedObject
  {
    [IgnoreDifference]
    public Guid? CategoryGuid { get; set; }
    public DateTime? DateTime { get; set; }
    public string Description { get; set; }
    public string FileType { get; set; }
    [IgnoreDifference]
    public long? Size { get; set; }
    [IgnoreDifference]
    public bool? NotAvailable { get; set; }
    [IgnoreDifference]
    public bool? CanMove { get; set; }
    [IgnoreDifference]
    public bool? CanModify { get; set; }
    [IgnoreDifference]
    public bool? CanDelete { get; set; }

    [IgnoreDataMember]
    string ISavable.FileName
    {
      // Example: Description "Report" with FileType "pdf" gives "Report.pdf". With an empty
      // FileType, both the dot and the extension are dropped.
      get
      {
        string type = Text.Trim(FileType);
        if (type.Length > 0) return Text.Trim(Description) + "." + type;

        return Text.Trim(Description);
      }
    }

    /// <summary>
    /// A per-instance choice, set through ISavable and not serialized; Url reads it to decide which
    /// address to return.
    /// </summary>
    [IgnoreDataMember] private bool openInOriginalFormat;
    [IgnoreDataMember]
    bool ISavable.OpenInOriginalFormat
    {
      get
      {
        return openInOriginalFormat;
      }
      set
      {
        openInOriginalFormat = value;
      }
    }

    [IgnoreDataMember]
    string ISavable.Url
    {
      // When the flag is set, this returns UrlInOriginalFormat, which adds OriginalFormat=true;
      // otherwise it returns the same DocumentData address without it. The session id is
      // URL-encoded before it is appended.
      get
      {
        if (openInOriginalFormat)
        {
          return ((ISavable)this).UrlInOriginalFormat;
        }
        else
        {
          return Client.Server + "/DocumentData?SessionId=" + Network.UrlEncode(Client.SessionId) + "&Guid=" + Guid.ToString();
        }
      }
    }

    [IgnoreDataMember]
    string ISavable.UrlInOriginalFormat
    {
      get
      {
        return Client.Server + "/DocumentData?SessionId=" + Network.UrlEncode(Client.SessionId) + "&Guid=" + Guid.ToString() + "&OriginalFormat=true";
      }
    }

    [IgnoreDataMember]
    ReminderLinkedObjectTypes IReminderLinkedObject.Type
    {
      get { return ReminderLinkedObjectTypes.Document; }
    }

    /// <summary>
    /// Each linked-object interface reports the Document type and this object's Guid, and returns
    /// Guid.Empty when the Guid is null.
    /// </summary>
    [IgnoreDataMember]
    Guid IReminderLinkedObject.Guid
    {
      get { return Guid ?? System.Guid.Empty; }
    }

    [IgnoreDataMember]
    AppointmentLinkedObjectTypes IAppointmentLinkedObject.Type
    {
      get { return AppointmentLinkedObjectTypes.Document; }
    }

    [IgnoreDataMember]
    Guid IAppointmentLinkedObject.Guid
    {
      get { return Guid ?? System.Guid.Empty; }
    }

    [IgnoreDataMember]
    TaskLinkedObjectTypes ITaskLinkedObject.Type
    {
      get { return TaskLinkedObjectTypes.Document; }
    }

    [IgnoreDataMember]
    Guid ITaskLinkedObject.Guid
    {
      get { return Guid ?? System.Guid.Empty; }
    }

    [IgnoreDataMember]
    ProjectLinkedObjectTypes IProjectLinkedObject.Type
    {
      get { return ProjectLinkedObjectTypes.Document; }
    }

    [IgnoreDataMember]
    Guid IProjectLinkedObject.Guid
    {
      get { return Guid ?? System.Guid.Empty; }
    }

    /// <summary>
    /// A static event, so the handler registered for it serves all documents; it receives the
    /// element the document is shown for, which may be null.
    /// </summary>
    public delegate Task ShowDocumentEventHandler(DocumentBase document, IElement showForElement);
    public static event ShowDocumentEventHandler ShowDocument;
    public async Task Show()
    {
      await Show((IElement)null);
    }

    public async Task Show(IElement showForElement)
    {
      // An unavailable document shows a message dialog and returns before the event is raised.
      if (NotAvailable.GetValueOrDefault())
      {
        await MessageDialog.Show(Localization.GetString(null, "Document.OpenDocument"),
            Localization.GetString(null, "Document.DocumentNotAvailable"));
        return;
      }

      if (ShowDocument != null)
        await ShowDocument(this, showForElement);
    }

    public delegate Task ShowDocumentPropertiesEventHandler(DocumentBase document, IElement showForElement);
    public static event ShowDocumentPropertiesEventHandler ShowDocumentProperties;
    public async Task ShowProperties()
    {
      await ShowProperties(null);
    }

    public async Task ShowProperties(IElement showForElement)
    {
      if (ShowDocumentProperties != null)
        await ShowDocumentProperties(this, showForElement);
    }

    public delegate Task EditDocumentEventHandler(DocumentBase document);
    public static event EditDocumentEventHandler EditDocument;
    public async Task Edit()
    {
      if (EditDocument != null)
        await EditDocument(this);
    }

    /// <summary>
    /// Sending, moving and deleting build a one-item Documents batch, so a single document goes
    /// through the same code as many, and the batch result is returned unchanged.
    /// </summary>
    public async Task SendByEmail()
    {
      var documents = new Documents();
      documents.Add(this);
      await documents.SendByEmail();
    }

    public async Task<bool> Move(Guid category)
    {
      var documents = new Documents();
      documents.Add(this);

      return await documents.Move(category);
    }

    public async Task<bool> Delete()
    {
      var documents = new Documents();
      documents.Add(this);

      return await documents.Delete();
    }

    public override string ToString()
    {
      return Text.Trim(Description);
    }
  }
}

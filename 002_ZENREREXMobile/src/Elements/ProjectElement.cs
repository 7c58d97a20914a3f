using ZENREREX.Mobile;
using System.Threading.Tasks;
using _Android = Android;
using System;

namespace ZENREREX.Mobile.Elements
{
  /// <summary>
  /// Project element
  /// </summary>
  public class ProjectElement : ObjectBaseElement, Core.UI.IElementWithOptions, Core.UI.IDeletableElement
  {
    #region Constructors

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="project">Project object</param>
    public ProjectElement(ProjectBase project) : base(project)
    {
      // When projects are switched off as a feature, the row still shows but cannot be opened.
      if (!Features.ShowProjects)
      {
        Clickable = false;
      }
    }

    #endregion
    #region Properties

    /// <summary>
    /// Project object
    /// </summary>
    public ProjectBase Project
    {
      get
      {
        return ObjectBase as ProjectBase;
      }
      set
      {
        ObjectBase = value;
      }
    }

    #endregion
    #region Methods

    /// <summary>
    /// Overrides the base method and populates the element before it is displayed.
    /// </summary>
    public override void BeforePopulate()
    {
      // Projects have no due-date colouring, so the background is left as the base sets it.
      ProjectBase project;

      project = Project;

      Image = project.Image;

      Text = project.ToString();

      // Show the date only if it is set and not too old.
      if (project.Date != null)
      {
        // Years up to 1900 are treated as placeholder dates. For example, a 1900 date leaves the
        // label empty.
        if (((DateTime)project.Date).Year > 1900)
        {
          RightText = Mobile.Global.DateToString((DateTime)project.Date);
        }
        else
        {
          RightText = "";
        }
      }
      else
      {
        RightText = "";
      }

      // Call base method
      base.BeforePopulate();
    }

    /// <summary>
    /// OnClicked event. Opens the Project Viewer.
    /// </summary>
    /// <param name="e">Event arguments</param>
    public override async Task OnClicked(Core.UI.ClickedEventArgs e)
    {
      // The base handler runs first; if it marks the event handled, the viewer is not opened.
      await base.OnClicked(e);
      if (e.Handled)
      {
        return;
      }
      e.Handled = true;

      // Show project viewer
      await Project.Show(this);
    }

    #endregion

    #region IElementWithOptions

    /// <summary>
    /// Returns the options for the element.
    /// </summary>
    Core.UI.OptionsMenu.Options Core.UI.IElementWithOptions.Options
    {
      get
      {
        return Project.GetOptions(null, false, true);
      }
    }

    #endregion
    #region IDeletable

    /// <summary>
    /// Indicates whether the element can be deleted.
    /// </summary>
    public bool CanDelete
    {
      get
      {
        // The feature switch takes priority; after that, a null CanDelete on the project counts as
        // not deletable.
        if (!Features.DeleteProjects)
          return false;

        return Project.CanDelete.GetValueOrDefault();
      }
    }

    /// <summary>
    /// This method initiates the deletation process.
    /// </summary>
    public async Task<bool> Delete()
    {
      bool deleted;

      deleted = await Project.Delete();
      return deleted;
    }

    #endregion
  }
}

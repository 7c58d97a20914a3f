/*
 * Declares what every screen container in the mobile app offers: a settable title, awaitable show,
 * modal, popup-or-modal and close operations, and the hosting FragmentActivity. List screens add
 * an element list, selection start and end, and an options menu.
 */
using System.Threading.Tasks;
using ZENREREX.Core.UI;

namespace ZENREREX.Mobile.Containers
{
    public interface IContainer
    {
        #region Public Properties

        string Title { get; set; }

        #endregion

        #region Public Methods

        Task Show();

        Task ShowModal();

        Task ShowInPopupOrModal();

        Task Close();

        Android.Support.V4.App.FragmentActivity Activity { get; }

        #endregion
    }

    public interface IElementListContainer : IContainer
    {
        #region Public Properties

        ElementList ElementList { get; }

        #endregion

        #region Public Methods

        void BeginSelection();

        void EndSelection();

        Core.UI.OptionsMenu.Options GetOptions();

        #endregion
    }
}

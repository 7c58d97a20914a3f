/*
 * Hosts a stack of Container fragments in a modal activity opened over MainActivity. OnCreate
 * takes the top of MainActivity.Instance.modalContainers as the root container, places it in a
 * single FrameLayout and makes this activity App.CurrentActivity; OnDestroy hands that role back.
 * SetContainer replaces the whole stack, PushContainer adds one with a slide animation and
 * CloseCurrentContainer pops one. Each of them drives the containers' lifecycle calls
 * (WillBeOpened, HasBeenOpened, Shown, WillBeClosed, Hidden, Closed, Dispose) and refreshes the
 * toolbar through UpdateNavigation. Fragment transactions wait on
 * safeToPerformFragmentTransactions, which is cleared when state is saved and set again in
 * OnPostResume. On tablets a global layout listener pads the frame so content stays above the
 * on-screen keyboard.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Support.V7.Widget.Helper;
using Android.Support.V4.View;
using Android.Support.V4.App;
using Android.Views.InputMethods;
using Android.Support.Design.Widget;

using ZENREREX.Mobile.Containers;
using ZENREREX.Core.UI;
using ZENREREX.Core;
using ZENREREX.Mobile;
using Android.App;
using Android.Content.PM;
using Android.Graphics;

using Plugin.Media;
using Plugin.Permissions;

namespace ZENREREX.Mobile
{
    [Activity(Label = "ModalContainerActivity", Theme = "@style/ZENREREX.App.ThemeModal", ConfigurationChanges = (Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize),
        WindowSoftInputMode = SoftInput.AdjustResize)]
    public class ModalContainerActivity : AppCompatActivity, ViewTreeObserver.IOnGlobalLayoutListener
    {
        /// <summary>
        /// The activity that was current before this one; OnDestroy restores it only if this
        /// activity is still current.
        /// </summary>
        private Activity previousActivity;
        /// <summary>
        /// Id given to the FrameLayout; every fragment transaction here adds containers into this
        /// view.
        /// </summary>
        private int idFragmentContainer = 1;
        /// <summary>
        /// The top is the visible container; entries below it are containers hidden by later
        /// pushes.
        /// </summary>
        private Stack<Container> stack = new Stack<Container>();
        private FrameLayout frameLayout;
        /// <summary>
        /// The root container: the one taken in OnCreate or set by SetContainer. Pushed containers
        /// never replace it, and SetResult tears it down.
        /// </summary>
        private Container container;

        internal bool safeToPerformFragmentTransactions = false;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            RequestWindowFeature(WindowFeatures.IndeterminateProgress);
            // FLAG_SECURE keeps the window out of screenshots and the recent-apps preview.
            Window.SetFlags(WindowManagerFlags.Secure, WindowManagerFlags.Secure);

            // Must come before the container is opened, so that code run by the container sees
            // this activity as current.
            previousActivity = App.CurrentActivity;
            App.CurrentActivity = this;

            if (Global.UseTabletMode)
            {
                RequestedOrientation = ScreenOrientation.SensorLandscape;
            }

            frameLayout = new FrameLayout(this);
            frameLayout.Id = idFragmentContainer;
            SetContentView(frameLayout, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));

            if (Device.IsTablet)
            {
                // On tablets the window is sized to 90% of the screen width and 85% of its height;
                // a 1280x800 screen gives 1152x680.
                Window.SetLayout((int)((int)Device.Screen.WidthInCurrentOrientation * 0.9f),
                                    (int)((int)Device.Screen.HeightInCurrentOrientation * 0.85f));
            }

            // A null bundle means a fresh start, so transactions are allowed at once; after
            // recreation from saved state they wait for OnPostResume.
            if (bundle == null)
            {
                safeToPerformFragmentTransactions = true;
            }

            // Peek, not Pop: the container stays in MainActivity's queue, and OnPostResume checks
            // whether it belongs to this activity.
            container = MainActivity.Instance.modalContainers.Peek();
            stack.Push(container);

            container.WillBeOpened();

            var fragmentTx = SupportFragmentManager.BeginTransaction();
            fragmentTx.Add(idFragmentContainer, container);            
            fragmentTx.Show(container);
            fragmentTx.Commit();

            // UpdateNavigation does nothing while the container's view is not created yet, so the
            // toolbar may only be set by a later call.
            UpdateNavigation();

            // Touches outside the smaller tablet window do not finish the activity.
            SetFinishOnTouchOutside(false);
        }

        void ViewTreeObserver.IOnGlobalLayoutListener.OnGlobalLayout()
        {
            if (!Device.IsTablet)
                return;

            var rootView = Window.DecorView; // this is the top level container (LinearLayout, FrameLayout, RelativeLayout, etc - the view that fills the entire screen.)
            var r = new Rect();
            rootView.GetWindowVisibleDisplayFrame(r);

            int screenHeight = rootView.Context.Resources.DisplayMetrics.HeightPixels;
            // A non-zero value means something, normally the keyboard, covers the bottom of the
            // screen; a 1600 px screen whose visible frame ends at 1000 gives 600.
            int keypadHeight = screenHeight - r.Bottom;

            if (keypadHeight != 0)
            {
                // keyboard is opened
                int[] loc = new int[2];
                frameLayout.GetLocationOnScreen(loc);

                // Recomputed as the part of the frame below the visible area. A frame 1000 px high
                // at y=300 with the visible bottom at 1000 gives 1000 - (1000 - 300) = 300 px of
                // padding.
                keypadHeight = frameLayout.Height - (r.Bottom - loc[1]);

                // Padding is set only when it changes, because SetPadding triggers a new layout
                // pass and so another call to this listener.
                if (frameLayout.PaddingBottom != keypadHeight)
                {
                    frameLayout.SetPadding(0, 0, 0, keypadHeight);
                }
            }
            else
            {
                int[] rootViewLocation = new int[2];
                rootView.GetLocationOnScreen(rootViewLocation);

                int[] frameLayoutLocation = new int[2];
                frameLayout.GetLocationOnScreen(frameLayoutLocation);

                // Keyboard closed: remove any padding added earlier.
                if (frameLayout.PaddingBottom != 0)
                {
                    frameLayout.SetPadding(0, 0, 0, 0);
                }
            }
        }

        /// <summary>
        /// The visible container, or null when the stack is empty.
        /// </summary>
        internal Container CurrentContainer
        {
            get
            {
                if (stack.Count > 0)
                {
                    return stack.Peek();
                }
                return null;
            }
        }
        
        internal void UpdateNavigation()
        {
            // Navigation

            Container container = CurrentContainer;

            if (container != null)
            {
                // The Toolbar belongs to the container's view, so nothing is changed until that
                // view exists.
                if (!container.viewCreated)
                    return;

                SetSupportActionBar(container.Toolbar);
            }
            else
            {
                SetSupportActionBar(null);
            }

            if (SupportActionBar != null)
            {
                SupportActionBar.Title = container.Title;

                // A LoginContainer gets no up button. Other containers get a back arrow when a
                // container lies below them and a close icon when they are the root; a stack of 2
                // shows the back arrow.
                if (!(container is LoginContainer))
                {
                    if (stack.Count > 1)
                    {
                        SupportActionBar.SetHomeAsUpIndicator(Resource.Drawable.back);
                    }
                    else
                    {
                        SupportActionBar.SetHomeAsUpIndicator(Resource.Drawable.close);
                    }
                    SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                    SupportActionBar.SetHomeButtonEnabled(true);
                }
                else
                {
                    SupportActionBar.SetDisplayHomeAsUpEnabled(false);
                    SupportActionBar.SetHomeButtonEnabled(false);
                }
            }
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // Committing fragment transactions after state is saved throws, so the flag stays off
            // until OnPostResume sets it again.
            safeToPerformFragmentTransactions = false;
        }

        protected override void OnResume()
        {
            base.OnResume();

            if (container != null)
            {
                // The 100 ms delay lets the fragment settle. The inner check repeats because
                // SetResult may clear the container in the meantime.
                App.RunOnUIThreadDelayed(() =>
                {
                    if (container != null)
                    {
                        container.HasBeenOpened();
                        container.Shown();
                        InvalidateOptionsMenu();
                    }
                }, 100);
            }
        }

        protected override void OnPostResume()
        {
            base.OnPostResume();

            // From here fragment transactions can be committed, which also lets calls retrying in
            // DoSetContainer go through.
            safeToPerformFragmentTransactions = true;

            if (MainActivity.Instance.modalContainers.Count > 0)
            {
                Container modalContainer = MainActivity.Instance.modalContainers.Peek();
                // MainActivity is notified only when the modal container at the head of its queue
                // was opened in this activity.
                if (modalContainer.Activity == this)
                {
                    MainActivity.Instance.PerformPostResumed();
                }
            }
        }

        protected override void OnDestroy()
        {
            bool wasCurrentActivity;

            // Checked before base.OnDestroy. Another activity may have become current since, and
            // that one must not be overwritten.
            if (App.CurrentActivity == this)
            {
                wasCurrentActivity = true;
            }
            else
            {
                wasCurrentActivity = false;
            }
            
            base.OnDestroy();
            
            if (wasCurrentActivity)
            {
                App.CurrentActivity = previousActivity;
            }

            previousActivity = null;
        }

        public override void OnBackPressed()
        {
            // With more than one container, back pops the top one; with only the root, the
            // activity closes unless the root refuses through CanClose.
            if (stack.Count > 1)
            {
                CloseCurrentContainer();
            } 
            else
            {
                if (stack.Count > 0)
                {
                    Container container = stack.Peek();
                    if (!container.CanClose)
                        return;
                }

                base.OnBackPressed();
                // The overridden SetResult also tears down the root container.
                SetResult(Android.App.Result.Canceled);
            }
        }

        public override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            // Paired with the removal in OnDetachedFromWindow, so the listener lives only while
            // the window is attached.
            Window.DecorView.ViewTreeObserver.AddOnGlobalLayoutListener(this);
        }

        public override void OnDetachedFromWindow()
        {
            Window.DecorView.ViewTreeObserver.RemoveOnGlobalLayoutListener(this);
            base.OnDetachedFromWindow();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Home is the up button that UpdateNavigation shows as back or close.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
                return true;
            }
            else
            {
                return base.OnOptionsItemSelected(item);
            }
        }

        /// <summary>
        /// These hide the base methods with new rather than override them, so only calls made
        /// through this class's type run the teardown.
        /// </summary>
        new public void SetResult(Android.App.Result resultCode)
        {
            SetResult(resultCode, null);
        }

        new public void SetResult(Android.App.Result resultCode, Intent data)
        {
            // The teardown is queued on the UI thread, while the result is set on the base
            // activity right away.
            App.RunOnUIThread(() =>
            {
                if (container != null)
                {
                    container.WillBeClosed();
                    container.Hidden();
                    container.Closed();
                    container.Dispose();
                    // Clearing the field makes later SetResult calls and OnResume's delayed
                    // callback skip the root container.
                    container = null;
                }
            });

            base.SetResult(resultCode, data);
        }

        public async Task SetContainer(Container container)
        {
            // Replaces the whole stack without animation.
            await DoSetContainer(container, false, false);
        }

        public async Task PushContainer(Container container)
        {
            // Puts the container on top of the stack with a slide-in animation.
            await DoSetContainer(container, true, true);
        }

        internal async Task DoSetContainer(Container container, bool push, bool useAnimation)
        {
            // Until transactions are safe, the call is retried every 100 ms. The caller's task
            // completes without waiting for the retry.
            if (!safeToPerformFragmentTransactions)
            {
                // If Activity isn't safe for fragment transactions yet, execute this just a bit later.
                App.RunOnUIThreadDelayed(async () =>
                {
                    await DoSetContainer(container, push, useAnimation);
                }, 100);
                return;
            }

            container.isDetail = false;
            container.isModal = false;
            // Only an animated push slides in; a replacement appears without animation.
            if (push && useAnimation)
            {
                container.AnimationDirection = Container.AnimationDirections.Pushing;
            }
            else
            {
                container.AnimationDirection = Container.AnimationDirections.None;
            }

            container.WillBeOpened();

            App.RunOnUIThread(() =>
            {
                var fragmentTransaction = SupportFragmentManager.BeginTransaction();
                Container currentContainer = null;
                Container[] currentContainers = null;
                if (stack.Count > 0)
                {
                    currentContainer = stack.Peek();
                    // Replacement needs every stacked container to allow closing; if any one
                    // refuses, the whole change is dropped before anything is committed.
                    if (!push)
                    {
                        currentContainers = stack.ToArray();
                        foreach (Container c in currentContainers)
                        {
                            if (!c.CanClose)
                                return;
                        }
                        // The stack is emptied before the new container is pushed, so afterwards
                        // it holds only the new root.
                        stack.Clear();
                        foreach (Container c in currentContainers)
                        {
                            c.WillBeClosed();
                        }
                    }
                }

                if (push && useAnimation)
                {
                    fragmentTransaction.SetCustomAnimations(Resource.Animator.slide_in_right, Resource.Animator.slide_out_left);
                }
                fragmentTransaction.Add(idFragmentContainer, container);
                if (currentContainer != null)
                {
                    if (push)
                    {
                        // A push only hides the previous container, keeping its fragment so a
                        // later pop can show it again.
                        fragmentTransaction.Hide(currentContainer);
                    }
                    else
                    {
                        foreach (Container c in currentContainers)
                        {
                            fragmentTransaction.Remove(c);
                        }
                    }
                }

                this.stack.Push(container);
                // Only a replacement changes the root container that SetResult tears down.
                if (!push)
                    this.container = container;
                fragmentTransaction.Show(container);

                if (push && useAnimation)
                {
                    // For an animated push, the lifecycle calls wait until the slide-in animation
                    // has ended.
                    container.AnimationEnded += delegate (object sender, EventArgs args)
                    {
                        if (currentContainer != null)
                        {
                            currentContainer.Hidden();
                            if (!push)
                            {
                                App.RunOnUIThreadDelayed(() =>
                                {
                                    foreach (Container c in currentContainers)
                                    {
                                        c.Closed();
                                        c.Dispose();
                                    }
                                }, Resources.GetInteger(Android.Resource.Integer.ConfigMediumAnimTime) + 100);
                            }
                        }
                        container.HasBeenOpened();
                        container.Shown();
                    };
                }

                fragmentTransaction.Commit();

                UpdateNavigation();

                // Without animation, the lifecycle calls run right after the commit.
                if (!push || !useAnimation)
                {
                    if (currentContainer != null)
                    {
                        currentContainer.Hidden();
                        if (!push)
                        {
                            // Closed and Dispose wait for the medium animation time plus 100 ms,
                            // so the removed fragments can finish leaving the screen first.
                            App.RunOnUIThreadDelayed(() =>
                            {
                                foreach (Container c in currentContainers)
                                {
                                    c.Closed();
                                    c.Dispose();
                                }
                            }, Resources.GetInteger(Android.Resource.Integer.ConfigMediumAnimTime) + 100);
                        }
                    }
                    container.HasBeenOpened();
                    container.Shown();
                }
            });
        }

        public async Task<bool> CloseContainer(Container container)
        {
            // Only the top container can be closed this way, and never the root. True means the
            // close was scheduled; it runs about 100 ms later and can still be refused through
            // CanClose.
            if (stack.Count > 1 && stack.Peek() == container)
            {
                await CloseCurrentContainer();
                return true;
            }

            return false;            
        }

        public async Task CloseCurrentContainer()
        {
            // The whole close runs about 100 ms later on the UI thread, so the returned task
            // completes before the pop happens.
            App.RunOnUIThreadDelayed(() =>
            {
                if (stack.Count > 1)
                {
                    Container container = stack.Peek();
                    if (!container.CanClose)
                        return;

                    // A LoginContainer is removed without the slide-out animation.
                    bool animated = !(container is LoginContainer);
                    stack.Pop();
                    container.WillBeClosed();

                    var fragmentTransaction = SupportFragmentManager.BeginTransaction();

                    if (animated)
                    {
                        fragmentTransaction.SetCustomAnimations(Resource.Animator.slide_in_left, Resource.Animator.slide_out_right);
                    }
                    var oldContainer = container;
                    fragmentTransaction.Remove(oldContainer);
                    // This assigns the lambda's local variable, not the field: it now refers to
                    // the container revealed by the pop.
                    container = stack.Peek();
                    fragmentTransaction.Show(container);
                    
                    if (animated)
                    {
                        oldContainer.AnimationDirection = Container.AnimationDirections.Popping;
                    }
                    else
                    {
                        oldContainer.AnimationDirection = Container.AnimationDirections.None;
                    }

                    fragmentTransaction.Commit();

                    UpdateNavigation();

                    oldContainer.Hidden();
                    container.Shown();

                    // Disposal waits out the slide-out animation, as in DoSetContainer.
                    App.RunOnUIThreadDelayed(() =>
                    {
                        oldContainer.Closed();
                        oldContainer.Dispose();
                    }, Resources.GetInteger(Android.Resource.Integer.ConfigMediumAnimTime) + 100);
                }
            }, 100);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // Forwarded so that permission requests pending in the Plugin.Permissions library
            // receive their results.
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}

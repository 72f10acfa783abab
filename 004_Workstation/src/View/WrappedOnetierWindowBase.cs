/*
 * Hosts a Windows Forms editor form inside a WPF window and keeps the two in step. The constructor
 * builds a DockPanel holding a WindowsFormsHost. The form in EditorForm becomes a borderless,
 * docked child of that host, either when the property is set or when the host loads. Once the
 * window has loaded, the form's SizeChanged and LocationChanged events drive the window when
 * IsFormSizable is on: a resize resizes and re-centres the window, and a move moves it. Closing
 * either side closes the other, and each side detaches its handler first so neither close triggers
 * itself again.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Workstation.View.Interfaces;
using System.Windows;
using System.Windows.Controls;
using Workstation.Utils;
using System.Windows.Interactivity;
using Workstation.View.AttachedProperties;
using Workstation.View.Extensions;
using System.Windows.Forms.Integration;

namespace Workstation.View
{
    public class WrappedOnetierWindowBase : WorkStationWindowBase, IEditorWindow
    {
        public WrappedOnetierWindowBase()
        {
            // Handlers run in the order they are added. CloseOnetierForm closes the form and
            // clears EditorForm before the next handler detaches and disposes the host.
            Closed += CloseOnetierForm;
            Closed += (s, e) =>
            {
                if(_winFormHost != null)
                {
                    _winFormHost.Child = null;
                    _winFormHost.Dispose();
                }
            };
            Loaded += (s, e) => OnWindowLoaded();

            // The place for the form: a DockPanel whose last child, the host, fills it. A form set
            // before the host is loaded is put in it then.
            WindowsFormsHost host = new WindowsFormsHost();
            host.Loaded += ReloadEditorForm;
            Content = new DockPanel { Children = { host } };
        }

        /// <summary>
        /// Registered under the name OnetierEditorForm, which XAML and bindings use. EditorForm is
        /// only the CLR wrapper and bindings bypass it, so reactions to a change belong in
        /// EditorFormChanged.
        /// </summary>
        public static readonly DependencyProperty DatasetEditorFormProperty = DependencyProperty.Register("OnetierEditorForm",
            typeof(Form), typeof(WrappedOnetierWindowBase), new PropertyMetadata(null, EditorFormChanged));

        /// <summary>
        /// When false, the form's size and location events are ignored and the window does not
        /// follow the form.
        /// </summary>
        public static readonly DependencyProperty IsFormSizableProperty = DependencyProperty.Register("IsFormSizable",
            typeof(bool), typeof(WrappedOnetierWindowBase), new PropertyMetadata(false));

        /// <summary>
        /// Selects ResizeToFitScaledForm, which treats the form size as WPF units. Otherwise
        /// ResizeToFitForm is used, which converts the size from pixels first.
        /// </summary>
        public static readonly DependencyProperty IsScaleAwareProperty = DependencyProperty.Register("IsScaleAware",
            typeof(bool), typeof(WrappedOnetierWindowBase), new PropertyMetadata(false));

        private const int BAR_HEIGHT = 36;
        private bool _isWindowLoaded = false;

        public Form EditorForm
        {
            get { return (Form)GetValue(DatasetEditorFormProperty); }
            set { SetValue(DatasetEditorFormProperty, value); }
        }

        public bool IsFormSizable
        {
            get { return (bool)GetValue(IsFormSizableProperty); }
            set { SetValue(IsFormSizableProperty, value); }
        }

        public bool IsScaleAware
        {
            get { return (bool)GetValue(IsScaleAwareProperty); }
            set { SetValue(IsScaleAwareProperty, value); }
        }

        /// <summary>
        /// Acts only on a non-null form; setting null leaves the host's current child in place.
        /// ReloadEditorForm reads EditorForm, which already holds the new value, so the form passed
        /// as its sender is not used. After that, any desktop editor attached to the window is
        /// shown.
        /// </summary>
        private static void EditorFormChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = d as WrappedOnetierWindowBase;
            if (e.NewValue != null)
            {
                window.ReloadEditorForm(e.NewValue, null);
                
                var frame = DesktopEditorAttached.GetDesktopEditor(window);
                frame?.ShowForm();
            }
        }

        /// <summary>
        /// Runs from both EditorFormChanged and the host's Loaded event, so it must be safe to
        /// repeat: each step re-applies a setting, and the Closed handler is removed before being
        /// added so it is never subscribed twice. A Form must have TopLevel set to false before it
        /// can be placed inside the host as a child control.
        /// </summary>
        protected virtual void ReloadEditorForm(object sender, RoutedEventArgs e)
        {
            if (EditorForm != null)
            {
                EditorForm.TopLevel = false;
                EditorForm.Dock = DockStyle.Fill;
                EditorForm.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                EditorForm.FormBorderStyle = FormBorderStyle.None;
                SetWinFormHostChild(EditorForm);

                EditorForm.Closed -= CloseEditorWindow;
                EditorForm.Closed += CloseEditorWindow;

                if (_isWindowLoaded)
                {
                    AttachFormResizeEvent();
                }
            }
        }

        /// <summary>
        /// Measures how much of the window lies outside the form's container. Example: an 800 by
        /// 600 window with a 796 by 560 container gives a width padding of 4 and a height padding
        /// of 600 - 36 - 560 = 4. If no container is found, the default of 2 stays.
        /// </summary>
        private void OnWindowLoaded()
        {
            if(_FormHostContainer != null)
            {
                _widthPadding = ActualWidth - _FormHostContainer.ActualWidth;
                _heightPadding = ActualHeight - BAR_HEIGHT - _FormHostContainer.ActualHeight;
            }
            // Wires the form events here because ReloadEditorForm skips that step until
            // _isWindowLoaded is set on the next line.
            AttachFormResizeEvent();
            _isWindowLoaded = true;
        }

        private void AttachFormResizeEvent()
        {
            if (EditorForm != null)
            {
                EditorForm.SizeChanged -= EditorFormSizeChanged;
                EditorForm.SizeChanged += EditorFormSizeChanged;

                EditorForm.LocationChanged -= EditorFormLocationChanged;
                EditorForm.LocationChanged += EditorFormLocationChanged;
            }
        }

        private void SetWinFormHostChild(System.Windows.Forms.Control child)
        {
            if(_WinFormHost != null)
            {
                _WinFormHost.Child = child;
            }
        }

        private WindowsFormsHost _winFormHost;
        /// <summary>
        /// Found by searching this window's descendants. A failed search stores null, so the next
        /// read searches again.
        /// </summary>
        private WindowsFormsHost _WinFormHost
        {
            get
            {
                return _winFormHost ?? (_winFormHost = this.GetDescendant<WindowsFormsHost>());
            }
        }

        private DockPanel _formHostContainer;
        private DockPanel _FormHostContainer
        {
            get
            {
                return _formHostContainer ?? (_formHostContainer = _WinFormHost?.GetAncestor<DockPanel>());
            }
        }

        private double _widthPadding = 2;
        private double _heightPadding = 2;
        /// <summary>
        /// The host size is worked out from the window: Width minus the width padding, and the base
        /// class's ContentHeight minus the height padding.
        /// </summary>
        private double _formHostWidth
        {
            get
            {
                return Width - _widthPadding;
            }
        }
        private double _formHostHeight
        {
            get
            {
                return ContentHeight - _heightPadding;
            }
        }
        private bool _isResizingToFitForm = false;
        /// <summary>
        /// Differences of 0.1 units or less count as no change. For example, a host width of 600
        /// against a form width of 600.05 differs by only 0.05, so the window is left as it is.
        /// </summary>
        private const double SIZE_CHANGE_PRECISION = 0.1;
        /// <summary>
        /// The flag blocks re-entry, because resizing the window can resize the docked form and
        /// raise SizeChanged again. The handler also does nothing while the base class's
        /// _resizeInProcess is true.
        /// </summary>
        private void EditorFormSizeChanged(object sender, EventArgs e)
        {
            if (IsFormSizable && !_isResizingToFitForm && !_resizeInProcess)
            {
                _isResizingToFitForm = true;
                if (_WinFormHost != null)
                {
                    var winForm = sender as System.Windows.Forms.Form;
                    if (IsScaleAware)
                        ResizeToFitScaledForm(winForm);
                    else
                        ResizeToFitForm(winForm);
                }
                _isResizingToFitForm = false;
            }
        }

        /// <summary>
        /// While the window is maximized, its size stays fixed and the form is set back to the host
        /// size, converted to pixels.
        /// </summary>
        private void ResizeToFitForm(System.Windows.Forms.Form form)
        {
            if (WindowState != WindowState.Maximized)
            {
                // Form size is in device pixels and is converted to WPF units before comparing
                // with the host's width.
                var newHostSize = DPIHelpers.TransformFromPixels(this, form.Size);
                bool widthChanged, heightChanged;
                CheckSizeChanged(newHostSize, out widthChanged, out heightChanged);

                if (widthChanged || heightChanged)
                {
                    // SizeChanged is detached while the window resizes, so the host's re-layout of
                    // the form does not call back in. For the same span the container stops
                    // stretching the host and the form is hidden; all three are restored
                    // afterwards.
                    form.SizeChanged -= EditorFormSizeChanged;
                    _FormHostContainer.LastChildFill = false;
                    form.Visible = false;
                    ResizeAndCenterWindow(newHostSize, widthChanged, heightChanged);

                    _FormHostContainer.LastChildFill = true;
                    form.Visible = true;
                    form.SizeChanged += EditorFormSizeChanged;
                }
            }
            else
            {
                form.Size = DPIHelpers.TransformToPixels(this, GetHostContainerSize());
            }
        }

        private void CheckSizeChanged(Size newSize, out bool widthChanged, out bool heightChanged)
        {
            widthChanged = Math.Abs(_formHostWidth - newSize.Width) > SIZE_CHANGE_PRECISION;
            heightChanged = Math.Abs(_formHostHeight - newSize.Height) > SIZE_CHANGE_PRECISION;
        }

        private void ResizeToFitScaledForm(System.Windows.Forms.Form form)
        {
            if (WindowState != WindowState.Maximized)
            {
                // The form size is used as WPF units with no pixel conversion. After the window is
                // fitted, the form is set to the host size converted to pixels.
                var newHostSize = new Size(form.Size.Width, form.Size.Height);
                bool widthChanged, heightChanged;
                CheckSizeChanged(newHostSize, out widthChanged, out heightChanged);

                if (widthChanged || heightChanged)
                {
                    form.SizeChanged -= EditorFormSizeChanged;
                    ResizeAndCenterWindow(newHostSize, widthChanged, heightChanged);
                    form.Size = DPIHelpers.TransformToPixels(this, GetHostContainerSize());
                    form.SizeChanged += EditorFormSizeChanged;
                }
            }
            else
            {
                form.Size = GetHostContainerDrawingSize();
            }
        }

        /// <summary>
        /// Keeps the window's centre in place by moving the edge by half the size change. Shrinking
        /// a 600-wide host to 500 gives widthDiff = 50, so Left grows by 50. Growing it to 700
        /// moves Left back by 50, but never below 0. The edge does not move when half the change is
        /// 0.1 or less.
        /// </summary>
        private void ResizeAndCenterWindow(Size newHostSize, bool widthChanged, bool heightChanged)
        {
            if (widthChanged)
            {
                var widthDiff = 0.5 * (_formHostWidth - newHostSize.Width);
                if (Math.Abs(widthDiff) > SIZE_CHANGE_PRECISION)
                    Left = Math.Max(0, Left + widthDiff);
                Width = newHostSize.Width + _widthPadding;
            }
            if (heightChanged)
            {
                var heightDiff = 0.5 * (_formHostHeight - newHostSize.Height);
                if (Math.Abs(heightDiff) > SIZE_CHANGE_PRECISION)
                    Top = Math.Max(0, Top + heightDiff);
                ContentHeight = newHostSize.Height + _heightPadding;
            }
        }

        private System.Drawing.Size GetDrawingSize(Size size)
        {
            return new System.Drawing.Size((int)size.Width, (int)size.Height);
        }

        private System.Drawing.Size GetHostContainerDrawingSize()
        {
            return GetDrawingSize(GetHostContainerSize());
        }

        private Size GetHostContainerSize()
        {
            return new Size(_formHostWidth, _formHostHeight);
        }

        private bool _isChangingLocationByForm = false;
        /// <summary>
        /// When the form moves inside the host, the window takes the form's coordinates and the
        /// form is put back at 0,0. The handler is detached during that reset so the reset does not
        /// trigger it again.
        /// </summary>
        private void EditorFormLocationChanged(object sender, EventArgs e)
        {
            if (IsFormSizable && !_isChangingLocationByForm)
            {
                _isChangingLocationByForm = true;
                if (_WinFormHost != null)
                {
                    var winForm = sender as System.Windows.Forms.Form;
                    winForm.LocationChanged -= EditorFormLocationChanged;
                    Left = winForm.Location.X;
                    Top = winForm.Location.Y;
                    winForm.Location = new System.Drawing.Point(0, 0);
                    winForm.LocationChanged += EditorFormLocationChanged;
                }
                _isChangingLocationByForm = false;
            }
        }
        
        /// <summary>
        /// Runs when the window closes. Detaching CloseEditorWindow first keeps the form's Closed
        /// event from closing this window again. After that EditorForm is cleared, and the change
        /// callback ignores null.
        /// </summary>
        private void CloseOnetierForm(object sender, EventArgs e)
        {
            if (EditorForm != null)
            {
                EditorForm.Closed -= CloseEditorWindow;
                EditorForm.Close();
                EditorForm = null;
            }
        }

        /// <summary>
        /// Runs when the form closes on its own. CloseOnetierForm is detached so the window's close
        /// does not close the form again; the other Closed handler still disposes the host.
        /// </summary>
        private void CloseEditorWindow(object sender, EventArgs e)
        {
            Closed -= CloseOnetierForm;
            Close();
        }

        #region Interface Implement

        /// <summary>
        /// Explicit implementations that forward to DependencyObject, so code holding an
        /// IEditorWindow can read and set this window's dependency properties.
        /// </summary>
        object IEditorWindow.GetValue(DependencyProperty dp)
        {
            return GetValue(dp);
        }

        void IEditorWindow.SetValue(DependencyProperty dp, object value)
        {
            SetValue(dp, value);
        }

        #endregion
    }
}

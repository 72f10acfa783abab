/*
 * Shows a name that can be edited in place. Setting IsRenaming to true saves the current keyboard
 * focus, copies OriginalText into EditingText and focuses the edit box, either at once or on the
 * first Loaded event. It also hooks the window's Activated event so that the box regains focus.
 * Setting IsRenaming back to false unhooks that window and returns focus to the saved element. The
 * default Done and Cancel commands end renaming; Done publishes EditingText into RenamedText only
 * when it is non-empty and differs from OriginalText, while Cancel clears both. The two focus
 * fields are set in the true branch and are taken and cleared in the false branch.
 */
using System.Windows;
using GalaSoft.MvvmLight.Command;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;

namespace Workstation.View.Widgets
{
    /// <summary>
    /// Interaction logic for RenameTextBlock.xaml
    /// </summary>
    public partial class RenameTextBlock : UserControl
    {
        /// <summary>
        /// Element that had keyboard focus when renaming began; null while not renaming, or when
        /// nothing had focus at that moment.
        /// </summary>
        private IInputElement _previouslyFocusedElement;

        /// <summary>
        /// Window whose activation re-focuses the edit box while renaming.
        /// </summary>
        private Window _activationWindow;

        #region Dependency Properties

        /// <summary>
        /// Defaults to false. WPF calls IsRenameChanged only when the value actually changes, so
        /// each true is preceded by a false and the Activated handler is added at most once per
        /// rename.
        /// </summary>
        public static readonly DependencyProperty IsRenamingProperty = DependencyProperty.Register("IsRenaming",
                                                                                                        typeof(bool),
                                                                                                        typeof(RenameTextBlock),
                                                                                                        new PropertyMetadata(false, new PropertyChangedCallback(IsRenameChanged)));

        /// <summary>
        /// Name shown before editing; it seeds EditingText each time renaming starts.
        /// </summary>
        public static readonly DependencyProperty OriginalTextProperty = DependencyProperty.Register("OriginalText",
                                                                                                         typeof(string),
                                                                                                         typeof(RenameTextBlock));

        /// <summary>
        /// Working text of the edit; DoneRename empties it after a real rename and CancelRename
        /// sets it to null.
        /// </summary>
        public static readonly DependencyProperty EditingTextProperty = DependencyProperty.Register("EditingText",
                                                                                                         typeof(string),
                                                                                                         typeof(RenameTextBlock));

        /// <summary>
        /// Output of a rename: DoneRename writes it only when the edit differs from OriginalText,
        /// and CancelRename sets it to null.
        /// </summary>
        public static readonly DependencyProperty RenamedTextProperty = DependencyProperty.Register("RenamedText",
                                                                                                         typeof(string),
                                                                                                         typeof(RenameTextBlock));

        /// <summary>
        /// No default in metadata; the constructor assigns DefaultCancelCommand, and a binding or
        /// local value set later replaces it.
        /// </summary>
        public static readonly DependencyProperty CancelRenameCommandProperty = DependencyProperty.Register("CancelRenameCommand",
                                                                                                                typeof(ICommand),
                                                                                                                typeof(RenameTextBlock));

        public static readonly DependencyProperty DoneRenameCommandProperty = DependencyProperty.Register("DoneRenameCommand",
                                                                                                               typeof(ICommand),
                                                                                                               typeof(RenameTextBlock));

        /// <summary>
        /// Text layout properties follow with their defaults: Wrap, WordEllipsis, Left, LineHeight
        /// 13, MaxLineHeight 48 and MaxLength 250.
        /// </summary>
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping",
                                                                                                         typeof(TextWrapping),
                                                                                                         typeof(RenameTextBlock),
                                                                                                         new PropertyMetadata(TextWrapping.Wrap));

        public static readonly DependencyProperty TextTrimmingProperty = DependencyProperty.Register("TextTrimming",
                                                                                                         typeof(TextTrimming),
                                                                                                         typeof(RenameTextBlock),
                                                                                                         new PropertyMetadata(TextTrimming.WordEllipsis));

        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register("TextAlignment",
                                                                                                         typeof(TextAlignment),
                                                                                                         typeof(RenameTextBlock),
                                                                                                         new PropertyMetadata(TextAlignment.Left));

        public static readonly DependencyProperty LineHeightProperty = DependencyProperty.Register("LineHeight",
                                                                                                       typeof(double),
                                                                                                       typeof(RenameTextBlock),
                                                                                                       new PropertyMetadata(13.0));

        public static readonly DependencyProperty MaxLineHeightProperty = DependencyProperty.Register("MaxLineHeight",
                                                                                                           typeof(double),
                                                                                                           typeof(RenameTextBlock),
                                                                                                           new PropertyMetadata(48.0));

        public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register("MaxLength",
                                                                                                          typeof(int),
                                                                                                          typeof(RenameTextBlock),
                                                                                                          new PropertyMetadata(250));

        public bool IsRenaming
        {
            get { return (bool)GetValue(IsRenamingProperty); }
            set { SetValue(IsRenamingProperty, value); }
        }

        /// <summary>
        /// Runs on every change of IsRenaming: true starts a rename session and false ends it. The
        /// bool check skips any other value.
        /// </summary>
        private static void IsRenameChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static, so the instance comes from sender.
            RenameTextBlock owner = sender as RenameTextBlock;
            
            if (e.NewValue is bool)
            {
                // Start of renaming. Focus is captured before the edit box takes it; otherwise the
                // box itself would be saved and later restored.
                if ((bool)e.NewValue)
                {
                    // Record last focused element
                    owner._previouslyFocusedElement = Keyboard.FocusedElement;

                    //If already rendered when IsRename was changed,
                    //then, directly
                    if (owner.IsLoaded) FocusToRenameTextBox(owner);

                    else owner.Loaded += new RoutedEventHandler(UserControl_Loaded);
                    var window = Window.GetWindow(owner);
                    // A control not yet in a window gets no activation handler, so focus is then
                    // only restored by the Loaded path. The window is kept, so the handler can be
                    // unhooked even after the control has left it.
                    owner._activationWindow = window;
                    if (window != null) window.Activated += owner.Focus_WhileContainer_Activated;
                }
                else
                {
                    // Exchange reads and clears the stored window in one step. The handler is
                    // therefore removed from the same window it was added to, and the field no
                    // longer holds that window.
                    var window = Interlocked.Exchange(ref owner._activationWindow, null);
                    if (window != null) window.Activated -= owner.Focus_WhileContainer_Activated;

                    // Restore focus
                    var previousFocus = Interlocked.Exchange(ref owner._previouslyFocusedElement, null);
                    // Null when nothing had keyboard focus at the start; in that case focus is
                    // left where it is.
                    if (previousFocus != null)
                        Keyboard.Focus(previousFocus);
                }
            }
        }

        /// <summary>
        /// Passes startEdit false, so reactivating the window refocuses the box without resetting
        /// EditingText or selecting all of it.
        /// </summary>
        private void Focus_WhileContainer_Activated(object sender, System.EventArgs e) { FocusToRenameTextBox(this, false); }

        /// <summary>
        /// Runs once, for a control that was not yet loaded when renaming began. Removing a new
        /// delegate works because delegates for the same static method compare equal.
        /// </summary>
        private static void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            RenameTextBlock userControl = sender as RenameTextBlock;

            // If renaming ended before Loaded fired, FocusToRenameTextBox does nothing.
            FocusToRenameTextBox(userControl);

            //Once IsRenamed has been fired, unreg the event handler
            userControl.Loaded -= new RoutedEventHandler(UserControl_Loaded);
        }

        /// <summary>
        /// Does nothing once IsRenaming is false, for example when renaming ended before Loaded or
        /// activation. The start paths pass startEdit as true, and window activation passes false.
        /// </summary>
        private static void FocusToRenameTextBox(RenameTextBlock userControl, bool startEdit = true)
        {
            if (userControl.IsRenaming)
            {
                // When renaming starts, the edit starts from the original name; when the window is
                // activated again, what the user has typed stays.
                if (startEdit) userControl.EditingText = userControl.OriginalText;

                TextBox renameTextBox = userControl.RenameTextBox;

                // The box is made visible before focusing, since a hidden or collapsed element
                // cannot take keyboard focus.
                renameTextBox.Visibility = Visibility.Visible;
                // Selecting all means the first keystroke replaces the entire name.
                if (startEdit) renameTextBox.SelectAll();
                // Focus() and Keyboard.Focus are both called, so the box gets both logical focus
                // and keyboard focus.
                renameTextBox.Focus();
                Keyboard.Focus(renameTextBox);
            }
        }

        public string OriginalText
        {
            get { return (string)GetValue(OriginalTextProperty); }
            set { SetValue(OriginalTextProperty, value); }
        }

        public string EditingText
        {
            get { return (string)GetValue(EditingTextProperty); }
            set { SetValue(EditingTextProperty, value); }
        }

        public string RenamedText
        {
            get { return (string)GetValue(RenamedTextProperty); }
            set { SetValue(RenamedTextProperty, value); }
        }

        public ICommand CancelRenameCommand
        {
            get { return (ICommand)GetValue(CancelRenameCommandProperty); }
            set { SetValue(CancelRenameCommandProperty, value); }
        }

        public ICommand DoneRenameCommand
        {
            get { return (ICommand)GetValue(DoneRenameCommandProperty); }
            set { SetValue(DoneRenameCommandProperty, value); }
        }

        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }

        public TextTrimming TextTrimming
        {
            get { return (TextTrimming)GetValue(TextTrimmingProperty); }
            set { SetValue(TextTrimmingProperty, value); }
        }

        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }

        public double LineHeight
        {
            get { return (double)GetValue(LineHeightProperty); }
            set { SetValue(LineHeightProperty, value); }
        }

        public double MaxLineHeight
        {
            get { return (double)GetValue(MaxLineHeightProperty); }
            set { SetValue(MaxLineHeightProperty, value); }
        }

        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        #endregion Dependency Properties

        #region Construction

        public RenameTextBlock()
        {
            InitializeComponent();

            //The DefaultCancelCommand and DefaultDoneCommand are assigned to new command variables
            //so that when these user controls are changed locally and the User Control's properties
            //CancelRenameCommand and DoneRenameCommand are bound to a different command, then it
            //shoudn't interfere in the default commands
            CancelRenameCommand = DefaultCancelCommand;
            DoneRenameCommand = DefaultDoneCommand;
        }

        #endregion Construction

        #region Default Commands

        /// <summary>
        /// Created on first read and cached, so every read returns the same command; the
        /// constructor binds it to CancelRenameCommand.
        /// </summary>
        public RelayCommand DefaultCancelCommand
        {
            get
            {
                return _defaultCancelCommand ?? (_defaultCancelCommand = new RelayCommand(() => { CancelRename(); }));
            }
        }

        RelayCommand _defaultCancelCommand;

        /// <summary>
        /// Cached like DefaultCancelCommand; executing it calls DoneRename.
        /// </summary>
        public RelayCommand DefaultDoneCommand
        {
            get
            {
                return _defaultDoneCommand ?? (_defaultDoneCommand = new RelayCommand(() => { DoneRename(); }));
            }
        }

        RelayCommand _defaultDoneCommand;

        #endregion Default Commands

        #region Private Methods

        /// <summary>
        /// Publishes the edit only when it is non-empty and differs from OriginalText, then ends
        /// renaming in every case. With OriginalText "Report", an EditingText of "Report2" sets
        /// RenamedText to "Report2" and empties EditingText, while "Report" or an empty edit leaves
        /// RenamedText unchanged.
        /// </summary>
        void DoneRename()
        {
            //only if text has actually changed
            if (!string.IsNullOrEmpty(EditingText) && !EditingText.Equals(OriginalText))
            {
                RenamedText = EditingText;
                EditingText = string.Empty;
            }

            // Setting false runs the closing branch of IsRenameChanged, which unhooks the window
            // handler and restores the saved focus.
            if (IsRenaming) IsRenaming = false;
        }

        /// <summary>
        /// Abandons the edit: EditingText and RenamedText both end as null whatever was typed, and
        /// setting IsRenaming to false runs the same closing branch as DoneRename.
        /// </summary>
        void CancelRename()
        {
            EditingText = null;
            IsRenaming = false;
            RenamedText = null;
        }

		#endregion Private Methods
	}
}

namespace Workstation_Integration
{
  /// <summary>
  /// Menu commands the host can look up through IDossierEditor.GetMenuItem. Members are numbered in
  /// declaration order, so inserting one in the middle shifts every later value; add new members at
  /// the end if any numeric value is stored or passed across a boundary.
  /// </summary>
  public enum DesktopMenus
  {
    #region File menu
    /// <summary>
    /// Create new dashboard and open it in Desktop
    /// </summary>
    NewDashboard,
    /// <summary>
    /// Open one of your existing dashboards
    /// </summary>
    OpenDashboard,
    /// <summary>
    /// Import a .json file that you previously downloaded to make a copy of
    /// an existing dashboard you've edited in Desktop
    /// </summary>
    ImportDashboard,
    /// <summary>
    /// Manage your datasets and create new ones
    /// </summary>
    AddData,
    /// <summary>
    /// Import one of your previously saved visualizations that you'd like 
    /// to include in your current dashboard
    /// </summary>
    ImportVisualization,
    /// <summary>
    /// Download this dashboard as a JSON file to import it at later time
    /// </summary>
    SaveDashboard,
    /// <summary>
    /// Download this dashboard with a new name as a JSON file to import it at later time
    /// </summary>
    SaveDashboardAs,

    /// <summary>
    /// A prompt triggered by save or save as action
    /// </summary>
    SaveDashboardPromptOption,

    /// <summary>
    /// Export a copy of your dashboard for print or distribution
    /// </summary>
    Export,
    /// <summary>
    /// Specific export targets, which sit alongside the general Export entry.
    /// </summary>
    ExportToPDF,
    ExportToImage,
    DashboardProperties,
    Preferences,
    Exit,

    /// <summary>
    /// Add dataset in right panel when existing dataset in current dossier
    /// </summary>
    AddDatasets,

    /// <summary>
    /// Opens the browser for all objects, in addition to the dataset entries.
    /// </summary>
    BrowseAllObjects,

    /// <summary>
    /// Download and Upload move a dashboard file, while Save and SaveAs download it as JSON.
    /// </summary>
    DownloadDashboard,
    UploadDashboard,
    #endregion

    #region View Menu
    /// <summary>
    /// View menu panel toggles; each entry's Checked state reflects whether its panel is visible.
    /// </summary>
    TocPanel,
    DatasetPanel,
    EditorPanel,
    PropertiesPanel,
    FilterPanel,
    VisualizationGallery,
    LayersPanel,
    SwitchPresentationMode,
    #endregion

    #region Formatting menu
    /// <summary>
    /// Theme and palette entries. Their existing spelling must be kept, because renaming breaks
    /// callers that use them by name.
    /// </summary>
    DefaultTheme ,
    LightTheme ,
    DarkTheme ,
    CustomThemes ,
    BuildInPalettes,
    CustomPalettes,
    CustomColorPalette ,
    NewCustomPalette,
    FormatObject,
    DashboardFormatting,
    #endregion

    #region Help Menu
    /// <summary>
    /// Help menu entries; they do not change the dashboard.
    /// </summary>
    OnlineHelp,
    GettingStarted,
    QuickTips,
    DiscussionForum,
    Feedback,
    QuickStartGuide,
    UserGuide,
    AboutDesktop,
    CheckUpdates,
    #endregion

    #region Edit menu
    Undo,
    Redo,
    Cut,
    Copy,
    Paste,
    Delete,
    SelectAll,
    Find,
    Pause,
    #endregion

    #region Page view
    /// <summary>
    /// Page view entries of a dossier; they are disabled in presentation mode.
    /// </summary>
    Zoom,
    Fit,
    ActualSize,
    NextPage,
    PreviousPage,
    SinglePage,
    ContinuousPage,
    Outline,
    Thumbnail,
    #endregion

    #region Theme lists
    /// <summary>
    /// Parents of the theme entries built from the palettes and from the themes used before.
    /// </summary>
    ThemesFromPallete,
    ThemesFromHistory,
    #endregion
  }

    /// <summary>
    /// Host-neutral view of a single menu item, so callers can read and drive menus without
    /// depending on the underlying menu control.
    /// </summary>
    public interface IDesktopMenu
    {
      bool Enabled { get; set; }
      bool Visible { get; set; }
      bool Checked { get; set; }
      string Text { get; set; }
      void PerformClick();
      /// <summary>
      /// Read-only colour of the item, given as an RGB string.
      /// </summary>
      string ColorRGB { get; }
    }
    
}

namespace TabWeaver
{
    /// <summary>
    /// A form shown in the task pane; TaskPaneHostControl reads its title and back-button choice
    /// and tells it when it is shown or covered.
    /// </summary>
    internal interface ITaskPanePage
    {
        string PaneTitle { get; }

        bool ShowBackButton { get; }

        void OnNavigatedTo();

        void OnNavigatedFrom();
    }
}

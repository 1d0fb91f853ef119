/*
 * Defines the library-loading states and the delegate used to report them.
 */
namespace WPPlayer
{
    public enum LoadingLibraryStates { Loading, Update, Ready };
        
    public delegate void LoadingLibraryEventHandler(object sender, LoadingLibraryEventArgs e);
}

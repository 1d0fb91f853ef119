/*
 * Event data that carries one LoadingLibraryStates value, fixed at construction and exposed
 * read-only through State.
 */
using System;

namespace WPPlayer
{
    public class LoadingLibraryEventArgs : EventArgs
    {
        private LoadingLibraryStates _state;

        public LoadingLibraryEventArgs(LoadingLibraryStates state)
        {
            this._state = state;
        }

        public LoadingLibraryStates State
        {
            get
            {
                return this._state;
            }
        }
    }
}

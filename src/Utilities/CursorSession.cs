/*
 * Swaps a window's cursor for the length of a using block: the constructor saves the current
 * cursor and applies the new one, and Dispose restores the saved one only once, with later calls
 * doing nothing.
 */
using System;
using System.Windows;
using System.Windows.Input;



namespace ZALRIVIO.Utilities
{
    public class CursorSession : IDisposable
    {
        private Boolean _disposed;
        private Cursor _previousCursor;
        private Window _window;

        public CursorSession(Window window, Cursor cursor)
        {
            _window = window;
            _previousCursor = window.Cursor;
            window.Cursor = cursor;
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                _window.Cursor = _previousCursor;
                _disposed = true;
            }
        }

    }
}

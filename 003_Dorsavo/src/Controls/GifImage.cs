using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;

namespace Dorsavo.Controls
{
    /// <summary>
    /// Groups the request, the destination stream, the response stream and the read buffer of one
    /// web load.
    /// </summary>
    internal class WebReadState
    {
        public WebRequest webRequest;
        public MemoryStream memoryStream;
        public Stream readStream;
        public byte[] buffer;
    }

    public class GifImageExceptionRoutedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Not set by the constructor; it stays null until whoever raises the event assigns it.
        /// </summary>
        public Exception ErrorException;
        public GifImageExceptionRoutedEventArgs(RoutedEvent routedEvent, object obj)
            : base(routedEvent, obj)
        { }
    }
}

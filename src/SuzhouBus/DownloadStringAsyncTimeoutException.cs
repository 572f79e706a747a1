/*
 * Exception type that adds only a message constructor to Exception.
 */
using System;

namespace SuzhouBus
{
    public class DownloadStringAsyncTimeoutException : Exception
    {
        public DownloadStringAsyncTimeoutException(String msg) : base(msg)
        {
        }

    }
}

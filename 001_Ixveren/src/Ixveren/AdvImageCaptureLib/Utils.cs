using System;

namespace Ixveren.AdvImageCaptureLib
{
    internal static class Utils
    {
        /// <summary>
        /// Disposes each object given; null entries are skipped.
        /// </summary>
        internal static void Dispose(params IDisposable[] objects)
        {
            foreach (IDisposable o in objects)
                if (o != null)
                    o.Dispose();
        }
    }
}

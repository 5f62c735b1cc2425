// Image loader the cover views call: fetches the URL in the background, caches it, shows it on the UI thread.
using System.Collections.Generic;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;

namespace UrlImageViewHelper
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Decoded bitmaps by URL, shared by all views; entries are never removed. Locking on this
        /// dictionary also guards requested.
        /// </summary>
        static readonly Dictionary<string, Bitmap> cache = new Dictionary<string, Bitmap>();
        /// <summary>
        /// The latest URL asked for each view; the table holds its views weakly, so it keeps no
        /// view alive.
        /// </summary>
        static readonly ConditionalWeakTable<ImageView, string> requested = new ConditionalWeakTable<ImageView, string>();

        public static void SetUrlDrawable(this ImageView imageView, string url)
        {
            lock (cache)
            {
                // Add throws on a key already present, so a view's earlier URL is removed first.
                requested.Remove(imageView);
                requested.Add(imageView, url);
            }
            ThreadPool.QueueUserWorkItem(o =>
            {
                Bitmap bitmap;
                lock (cache)
                    cache.TryGetValue(url, out bitmap);
                if (bitmap == null)
                {
                    try
                    {
                        byte[] data;
                        using (WebClient client = new WebClient())
                            data = client.DownloadData(url);
                        bitmap = BitmapFactory.DecodeByteArray(data, 0, data.Length);
                    }
                    catch (System.Exception)
                    {
                        // On a failed download or decode nothing is cached and the view keeps what
                        // it shows; a later call tries again.
                        return;
                    }
                    if (bitmap == null)
                        return;
                    lock (cache)
                        cache[url] = bitmap;
                }
                imageView.Post(() =>
                {
                    string last;
                    lock (cache)
                        if (!requested.TryGetValue(imageView, out last) || last != url)
                            return;
                    imageView.SetImageDrawable(new BitmapDrawable(bitmap));
                });
            });
        }

        public static void SetUrlDrawableSmall(this ImageView imageView, string url)
        {
            SetUrlDrawable(imageView, url);
        }
    }
}

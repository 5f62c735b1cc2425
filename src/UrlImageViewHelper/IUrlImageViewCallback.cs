/*
 * Reports the drawable loaded for an image view's url and whether it came from the cache.
 */
using Android.Graphics.Drawables;
using Android.Widget;

namespace UrlImageViewHelper
{
    public interface IUrlImageViewCallback
    {
        void OnLoaded(ImageView imageView, Drawable loadedDrawable, string url, bool loadedFromCache);
    }
}

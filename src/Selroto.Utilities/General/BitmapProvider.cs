namespace Selroto.Utilities.General
{
    /// <summary>
    /// The bitmap is untyped so that each UI platform can pass its own image type.
    /// </summary>
    public delegate void BitmapReturnedDelegate(string resourceId, object bitmap);

    /// <summary>
    /// Provide async access to a Bitmap, used if loading from disk
    /// </summary>
    public interface IBitmapProvider
    {
        void GetBitmapAsync(string resourceId, BitmapReturnedDelegate callback, bool forceLoading);
    }
}

namespace PCB_Client
{
    public enum ThumbnailOptions
    {
        None = 0x00,
        BiggerSizeOk = 0x01,
        InMemoryOnly = 0x02,
        IconOnly = 0x04,
        ThumbnailOnly = 0x08,
        InCacheOnly = 0x10,
        /*
BIGGERSIZEOK - The specified size is a maximum, and a smaller image can be returned.
INMEMORYONLY - The retrieved thumbnail should not be added to the cache on the disk.
ICONONLY - Retrieves only the icon, never the thumbnail.
THUMBNAILONLY - Retrieves a thumbnail.An icon is not returned.
INCACHEONLY - Fail if the thumbnail is not found in the Shell's cache.
 */
    }
}

using System;
using System.Collections.Specialized;

namespace HomeMedia_DatabaseManager.Movie_Files.Grabber
{
    /// <summary>
    /// The addresses of the images found: full size in NormalCovers and, at the same index, the
    /// small version in ThumbCovers.
    /// </summary>
    [Serializable]
    public class CoverResult
    {
        public StringCollection NormalCovers { get; private set; }
        public StringCollection ThumbCovers { get; private set; }

        public CoverResult()
        {
            NormalCovers = new StringCollection();
            ThumbCovers = new StringCollection();
        }
    }
}

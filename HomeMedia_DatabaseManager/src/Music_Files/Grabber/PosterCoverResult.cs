/*
 * Holds the results of a poster or cover lookup as two string collections, one for thumbnail
 * images and one for normal-size images.
 */
using System.Collections.Specialized;

namespace HomeMedia_DatabaseManager.Music_Files.Grabber
{
    /// <summary>
    /// Class containing the result for a poster/cover
    /// </summary>
    public class PosterCoverResult
    {
        #region Properties
        /// <summary>
        /// The setters are private, so callers add to these collections rather than replace them,
        /// and the constructor creates both.
        /// </summary>
        public StringCollection ThumbImages { get; private set; }
        public StringCollection NormalImages { get; private set; }

        #endregion

        #region Constructors
        public PosterCoverResult()
        {
            ThumbImages = new StringCollection();
            NormalImages = new StringCollection();
        }
        #endregion
    }
}

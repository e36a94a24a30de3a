using System.Collections.Generic;

namespace HomeMedia_DatabaseManager.Movie_Files.Grabber
{
    /// <summary>
    /// A movie grabber: TMDBGrabber, or a script in the grabber folder whose class has these
    /// methods (CS-Script aligns it to this interface). Results cross from the script, so they
    /// are serializable.
    /// </summary>
    public interface IGrabber
    {
        /// <summary>
        /// The culture name of the grabbed information, e.g. "en".
        /// </summary>
        string GetLanguage();

        /// <summary>
        /// The name shown in the grabber list.
        /// </summary>
        string GetName();

        /// <summary>
        /// The movies found for the title; empty when nothing is found. A single hit comes with
        /// all its information.
        /// </summary>
        List<MovieResult> FindMovie(string title);

        /// <summary>
        /// All information of the movie of that id (MovieResult.Id); IsSet is false when there
        /// is none.
        /// </summary>
        MovieResult GetMovieInfo(string id);

        CoverResult FindCovers(string title);

        CoverResult FindBackdrops(string title);
    }
}

// Grabber script: English information from The Movie Database, through the built-in TMDb
// grabber, so it reaches the site at the TMDB_URL and TMDB_API_KEY settings.
// A grabber script is one public class with the methods of IGrabber (it need not name the
// interface); the file name, without ".cs", is the name the GRABBER setting stores.
using System.Collections.Generic;
using HomeMedia_DatabaseManager.Movie_Files.Grabber;

public class EnglishTMDbGrabber
{
    private readonly TMDBGrabber _tmdb = new TMDBGrabber("en");

    public string GetLanguage()
    {
        return "en";
    }

    public string GetName()
    {
        return "The Movie Database (English)";
    }

    public List<MovieResult> FindMovie(string title)
    {
        return _tmdb.FindMovie(title);
    }

    public MovieResult GetMovieInfo(string id)
    {
        return _tmdb.GetMovieInfo(id);
    }

    public CoverResult FindCovers(string title)
    {
        return _tmdb.FindCovers(title);
    }

    public CoverResult FindBackdrops(string title)
    {
        return _tmdb.FindBackdrops(title);
    }
}

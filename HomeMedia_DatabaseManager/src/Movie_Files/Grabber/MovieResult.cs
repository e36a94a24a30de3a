/*
 * Holds the details gathered for one movie: text fields, a numeric rating, year and runtime, genre
 * names, image paths, a certification and lists of people for director and cast. The Serializable
 * attribute lets .NET serializers persist or copy instances as plain data.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
namespace HomeMedia_DatabaseManager.Movie_Files.Grabber
{
    [Serializable]
    public class MovieResult
    {
        #region Properties
        public string Id { get; set; }
        public string Title { get; set; }
        public string Tagline { get; set; }
        public string Plot { get; set; }
        public double Rating { get; set; }
        public int Year { get; set; }
        public int Runtime { get; set; }
        public StringCollection Genres { get; set; }
        public string CoverPath { get; set; }
        public string BackdropPath { get; set; }
        public string Certification { get; set; }
        /// <summary>
        /// Director is a list, so one movie can carry several directors.
        /// </summary>
        public List<PersonResult> Director { get; set; }
        public List<PersonResult> Cast { get; set; }
        public bool IsSet { get; set; }
        #endregion
    }
}

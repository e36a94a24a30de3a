using System;

namespace HomeMedia_DatabaseManager.Movie_Files.Grabber
{
    /// <summary>
    /// A director or actor of a MovieResult.
    /// </summary>
    [Serializable]
    public class PersonResult
    {
        public string Name { get; set; }

        public PersonResult()
        {
        }

        public PersonResult(string name)
        {
            Name = name;
        }
    }
}

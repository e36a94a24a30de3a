using System;

namespace HomeMedia_Main.Movie_Files.DatabaseObjects
{
    /// <summary>
    /// A video file of a movie. Equal by Path, ignoring case (Windows paths); a file not yet
    /// stored has Id -1.
    /// </summary>
    public class File
    {
        public int Id { get; set; }

        public string Path { get; set; }

        public File(int id, string path)
        {
            Id = id;
            Path = path;
        }

        public override bool Equals(object obj)
        {
            var other = obj as File;
            return other != null && string.Equals(Path, other.Path, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return (Path ?? string.Empty).ToLowerInvariant().GetHashCode();
        }

        public override string ToString()
        {
            return Path;
        }
    }
}
